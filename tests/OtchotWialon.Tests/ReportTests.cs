/*
 * Unit checks of the report parsers on XML built inside the test: OtchotWialon.Filial loads a file
 * through Start, WialonReport.Filial parses a string, Oblast sums branches, and Points holds a
 * stop with its coordinates and times. The north sample has four units over ten days and the south
 * sample two units over twenty, so every expected figure can be recomputed by hand. No server is
 * involved, so this class does not derive from ServiceTest.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LogisticsPoints;
using WialonReport;
using Xunit;

namespace OtchotWialon.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// A branch report in the layout of the server's export: per unit its name, vehicle type,
        /// hours on line, hours in motion and number of active days.
        /// </summary>
        private static string Xml(string name, string from, string to, params object[][] units)
        {
            // Invariant formatting writes 20.0 as "20" with no decimal comma; each unit's count of
            // active days becomes that many empty nested rows, and its vehicle type goes only into
            // the second table.
            return string.Format(CultureInfo.InvariantCulture,
                "<report><stats><c txt='{0}'/><c txt='{1}'/><c txt='{2}'/></stats><tables><table>{3}</table><table>{4}</table></tables></report>",
                name, from, to,
                string.Concat(units.Select((u, i) => string.Format(CultureInfo.InvariantCulture,
                    "<row><c txt='{0}'/><c txt='{1}'/><c txt='{2}'/><c txt='{3}'/><rows>{4}</rows></row>",
                    i + 1, u[0], u[2], u[3], string.Concat(Enumerable.Repeat("<row/>", (int)u[4]))))),
                string.Concat(units.Select(u => string.Format("<row><c txt='{0}'/><c txt='{1}'/></row>", u[0], u[1]))));
        }

        // Ten days, four units: two trucks, a shop van and one that never went out.
        private static readonly string north = Xml("Север", "2026-11-01 00:00:00", "2026-11-10 23:59:59",
            new object[] { "A", "ГРУЗОВОЙ", 20.0, 10.0, 5 }, new object[] { "B", "ГРУЗОВОЙ", 10.0, 5.0, 3 },
            new object[] { "C", "АВТОМАГАЗИН", 30.0, 20.0, 4 }, new object[] { "D", "ГРУЗОВОЙ", 0.0, 0.0, 0 });
        /// <summary>
        /// 4 units; active days 5 + 3 + 4 = 12; unit-days 4 × 10 = 40; 12 / 40 = 0.3; and 12 over
        /// the three units that went out, 12 / 30 = 0.4.
        /// </summary>
        private static readonly object[] northData = { "Север", 4, 1, 25.0, 12, 40, 0.3, 0.4 };
        private static readonly object[] northData1 = { "Север", 3, 2, 30.0, 15.0, 0.5, 15.0, 1.5, 7.5, 0.75 };
        // Twenty days, two trucks.
        private static readonly string south = Xml("Юг", "2026-11-11 00:00:00", "2026-11-30 23:59:59",
            new object[] { "E", "ГРУЗОВОЙ", 40.0, 30.0, 10 }, new object[] { "F", "ЛЕГКОВОЙ", 20.0, 10.0, 6 });

        private static OtchotWialon.Filial Load(string xml)
        {
            // Start reads from a path, so the XML goes through a temporary file, which is deleted
            // in finally even when parsing throws.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            try
            {
                OtchotWialon.Filial branch = new OtchotWialon.Filial();
                branch.Start(file);
                return branch;
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OtchotWialon_branch_figures_leave_shop_vans_out_of_the_times()
        {
            OtchotWialon.Filial branch = Load(north);
            Assert.Equal(northData, branch.Data);
            Assert.Equal(northData1, branch.Data1);
            // Day is the length of the report period, ten days here.
            Assert.Equal(10, branch.Day);
        }

        [Fact]
        public void WialonReport_branch_figures_leave_shop_vans_out_of_the_times()
        {
            WialonReport.Filial branch = new WialonReport.Filial(north);
            Assert.Equal(northData, branch.Data);
            Assert.Equal(northData1, branch.Data1);
        }

        [Fact]
        public void OtchotWialon_sum_takes_the_period_of_the_first_branch_that_has_one()
        {
            // Starts from an empty Filial, which has no period, so the sum takes its period from
            // north and keeps ten days even though south covers twenty.
            OtchotWialon.Filial total = new OtchotWialon.Filial() + Load(north) + Load(south);
            total.Name = "Итого";
            Assert.Equal(10, total.Day);
            Assert.Equal(new DateTime(2026, 11, 1).ToShortDateString(), total.Sdate);
            Assert.Equal(new DateTime(2026, 11, 10).ToShortDateString(), total.Edate);
            // 6 units and 28 active days; unit-days use the ten-day period, so 6 × 10 = 60, 28 /
            // 60 ≈ 0.47 and 28 / 50 = 0.56.
            Assert.Equal(new object[] { "Итого", 6, 1, 17.0, 28, 60, 0.47, 0.56 }, total.Data);
        }

        [Fact]
        public void Oblast_sums_its_branches_under_the_region_name()
        {
            Oblast region = new Oblast(new[] { north, south }, "Область");
            Assert.Equal("Область", region.Name);
            Assert.Equal(new[] { northData, northData1 }, new[] { region.Filials[0].Data, region.Filials[0].Data1 });
            // South: 10 + 6 = 16 active days and 2 × 20 = 40 unit-days, so 16 / 40 = 0.4 in both
            // places, since no unit stayed idle.
            Assert.Equal(new object[] { "Юг", 2, 0, 0.0, 16, 40, 0.4, 0.4 }, region.Filials[1].Data);
            Assert.Equal(new object[] { "Область", 6, 1, 17.0, 28, 60, 0.47, 0.56 }, region.Fil.Data);
            Assert.Equal(new object[] { "Область", 5, 4, 90.0, 55.0, 0.61, 22.5, 2.25, 13.75, 1.38 }, region.Fil.Data1);
        }

        [Fact]
        public void A_report_that_does_not_parse_throws()
        {
            string broken = "<report><stats/></report>";
            // Assert.Throws requires exactly System.Exception, so a derived exception type would
            // fail both checks.
            Assert.Throws<Exception>(() => Load(broken));
            Assert.Throws<Exception>(() => new WialonReport.Filial(broken));
        }

        [Fact]
        public void Points_are_built_from_coordinates_text_or_strings()
        {
            DateTime time = new DateTime(2026, 11, 2, 9, 0, 0);
            Points fromText = new Points("Склад", time, "55.75, 37.61", "01:00:00");
            // From text, both coordinates come out of one comma-separated string; radius 300 and
            // offset 10 are expected, with TimeOfs ten minutes after the given time.
            Assert.Equal(new object[] { 55.75, 37.61, 300, 10, time.AddMinutes(10) }, new object[] { fromText.Sh, fromText.Dl, fromText.Radius, fromText.Offset, fromText.TimeOfs });
            Points fromStrings = new Points("Магазин", time, "09:15", "15", "55.1", "37.2", "200");
            // The expected start is the DateTime argument, not the "09:15" text, and the end is 15
            // minutes later; the coordinates stay strings, while the radius is a number.
            Assert.Equal(new object[] { "Магазин", time.ToShortTimeString(), time.AddMinutes(15).ToShortTimeString(), 15, "55.1", "37.2", 200 }, fromStrings.Data());
        }

        [Fact]
        public void Points_parse_coordinates_under_any_culture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU uses a decimal comma, so passing here shows that neither the parse nor the
            // text in Data() follows the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                Points point = new Points("Склад", DateTime.Today, "55.75, 37.61", "");
                Assert.Equal(new[] { 55.75, 37.61 }, new[] { point.Sh, point.Dl });
                Assert.Equal("55.75", point.Data()[4]);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests on
                // this thread under ru-RU.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Points_offset_time_follows_whichever_of_time_and_offset_is_set_last()
        {
            DateTime time = new DateTime(2026, 11, 2, 9, 0, 0);
            Points point = new Points();
            point.Time = time;
            point.Offset = 30;
            Assert.Equal(time.AddMinutes(30), point.TimeOfs);
            point.Time = time.AddHours(2);
            // Moving Time after Offset was set shifts TimeOfs by the same two hours.
            Assert.Equal(time.AddHours(2).AddMinutes(30), point.TimeOfs);
        }

        [Fact]
        public void Points_without_a_second_coordinate_throw()
        {
            // With a single value there is no second part, and the IndexOutOfRangeException
            // escapes unchanged.
            Assert.Throws<IndexOutOfRangeException>(() => new Points("Склад", DateTime.Today, "55.75", ""));
        }
    }
}
