/*
 * Checks the three clients, OtchotWialon.WialonClass, LogisticsPoints.WialonClass and
 * WialonVes.WialonClass, against the server that ServiceTest starts for each test. The tests cover
 * connecting, listing groups and templates, running reports, recovering from a dropped connection
 * and revoking tokens. Report bytes are parsed with Filial through a temporary file, so the
 * figures can be compared as numbers. The last tests drive the LogisticsPoints.Reports form
 * through its private fields to check how it widens and orders the requested period.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace OtchotWialon.Tests
{
    public class ServiceTests : ServiceTest
    {
        /// <summary>
        /// The last second of the thirtieth day, so the period covers 30 whole days.
        /// </summary>
        private static readonly DateTime end = November.AddDays(30).AddSeconds(-1);

        /// <summary>
        /// Connects with the token from account.json; throws ConnectionException once that token
        /// has been revoked.
        /// </summary>
        private static OtchotWialon.WialonClass Connected()
        {
            OtchotWialon.WialonClass con = new OtchotWialon.WialonClass();
            con.Connect(Token, "operator");
            return con;
        }

        /// <summary>
        /// Filial resolves to OtchotWialon.Filial through the enclosing namespace; Start needs a
        /// path, so the bytes are written to a temporary file first.
        /// </summary>
        private static Filial Branch(byte[] report)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, report);
            Filial branch = new Filial();
            branch.Start(file);
            File.Delete(file);
            return branch;
        }

        [Fact]
        public void OtchotWialon_client_lists_groups_and_templates_and_runs_reports()
        {
            OtchotWialon.WialonClass con = Connected();
            Assert.True(con.IsConnected);
            Units[] groups = con.GetGroups();
            Assert.Equal(new[] { "Филиал Северный", "Филиал Южный" }, groups.Select(g => g.Name));
            Assert.Equal(new[] { "Наряд", "Наряд за месяц" }, con.GetTemplates().Select(t => t.Name).OrderBy(n => n));
            // South branch: 4 units over 30 days give 4 × 30 = 120 unit-days, and 26 / 120 ≈ 0.22.
            Assert.Equal(new object[] { "Филиал Южный", 4, 0, 0.0, 26, 120, 0.22, 0.22 }, Branch(con.GetReportLocal(groups[1].Id, November, end)).Data);
            con.AvlEvents();
            // North through template "1": 3 × 30 = 90 unit-days, 14 / 90 ≈ 0.16, and 14 / 60 ≈
            // 0.23 over the two units that went out.
            Assert.Equal(new object[] { "Филиал Северный", 3, 1, 33.0, 14, 90, 0.16, 0.23 }, Branch(con.GetReport("1", groups[0].Id, November, end)).Data);
            con.Disconnect();
            Assert.False(con.IsConnected);
        }

        [Fact]
        public void A_wrong_token_throws_ConnectionException_with_the_reason()
        {
            OtchotWialon.WialonClass con = new OtchotWialon.WialonClass();
            ConnectionException e = Assert.Throws<ConnectionException>(() => con.Connect("wrong", "operator"));
            Assert.Equal("Invalid token", e.Message);
            Assert.False(con.IsConnected);
        }

        [Fact]
        public void Each_client_works_again_after_a_network_error()
        {
            OtchotWialon.WialonClass con = new OtchotWialon.WialonClass();
            // Offline stops the server, expects a WebException and restarts the server; the same
            // client object must then connect.
            Offline(() => con.Connect(Token, "operator"));
            con.Connect(Token, "operator");
            Offline(() => con.GetGroups());
            Assert.Equal(2, con.GetGroups().Length);
            LogisticsPoints.WialonClass points = new LogisticsPoints.WialonClass();
            Offline(() => points.Connect(Token, "operator"));
            points.Connect(Token, "operator");
            Offline(() => points.GetTemplates());
            Assert.Equal(2, points.GetTemplates().Length);
            WialonVes.WialonClass ves = new WialonVes.WialonClass();
            // The overload that takes Host is the proxied path; each form of Connect is checked
            // for recovery.
            Offline(() => ves.Connect(Token, "operator", Host));
            ves.Connect(Token, "operator", Host);
            Offline(() => ves.Connect(Token, "operator"));
            ves.Connect(Token, "operator");
            Offline(() => ves.GetTemplates());
            Assert.Equal(2, ves.GetTemplates().Length);
        }

        [Fact]
        public void Remote_report_is_exported_only_after_status_4()
        {
            // The bytes of report 202 must parse as the south branch.
            Assert.Equal("Филиал Южный", Branch(Connected().GetReportLocalAsync(202, November, end)).Data[0]);
        }

        [Fact]
        public void Remote_report_polling_stops_on_an_invalid_report()
        {
            // Runs on a task with a ten-second limit, so a polling loop that never ends fails the
            // test instead of hanging it.
            Task<byte[]> run = Task.Run(() => Connected().GetReportLocalAsync(999, November, end));
            Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            // The server's error body comes back as the result, not as an exception.
            Assert.Equal("{\"error\":5}", Encoding.UTF8.GetString(run.Result));
        }

        [Fact]
        public void DeleteToken_revokes_a_known_token_only()
        {
            Assert.False(OtchotWialon.WialonClass.DeleteToken("unknown"));
            // The revocation lasts only for this test's server; every test starts a new server
            // from account.json.
            Assert.True(OtchotWialon.WialonClass.DeleteToken(Token));
            Assert.Throws<ConnectionException>(() => Connected());
        }

        [Fact]
        public void WialonVes_client_connects_directly_and_through_a_proxy()
        {
            WialonVes.WialonClass direct = new WialonVes.WialonClass(), proxied = new WialonVes.WialonClass();
            direct.Connect(Token, "operator");
            proxied.Connect(Token, "operator", Host);
            Assert.True(direct.IsConnected && proxied.IsConnected);
            Assert.Equal(100, proxied.Rid);
            Assert.Equal(2, proxied.GetTemplates().Length);
            direct.Disconnect();
            Assert.False(direct.IsConnected);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WialonVes_DeleteToken_revokes_a_known_token_only(bool throughProxy)
        {
            // The two cases run both DeleteToken overloads, the direct one and the one through
            // Host.
            Func<string, bool> delete = t => throughProxy ? WialonVes.WialonClass.DeleteToken(t, Host) : WialonVes.WialonClass.DeleteToken(t);
            Assert.False(delete("unknown"));
            Assert.True(delete(Token));
            // After revocation, a direct connection with the same token fails.
            Assert.Throws<ConnectionException>(() => new WialonVes.WialonClass().Connect(Token, "operator"));
        }

        private static DataTable UnitReport(DateTime from, DateTime to)
        {
            LogisticsPoints.WialonClass con = new LogisticsPoints.WialonClass();
            con.Connect(Token, "operator");
            Assert.Equal(2, con.GetTemplates().Length);
            // One unit, id 304, passed straight to the form; the DataTable is taken before the
            // using block disposes the form.
            using (LogisticsPoints.Reports reports = new LogisticsPoints.Reports(new[] { new Units(304, "В 204 КМ") }, con))
            {
                // Shown so that PerformClick on execBtn raises a click.
                reports.Show();
                Ui.Get<DateTimePicker>(reports, "startDate").Value = from;
                Ui.Get<DateTimePicker>(reports, "endDate").Value = to;
                Ui.Click(reports, "execBtn");
                // Execute rewrites the pickers to whole days: midnight of the first day and
                // 23:59:59 of the last.
                Assert.Equal(new DateTime(2026, 11, 12), Ui.Get<DateTimePicker>(reports, "startDate").Value);
                Assert.Equal(new DateTime(2026, 11, 18, 23, 59, 59), Ui.Get<DateTimePicker>(reports, "endDate").Value);
                return (DataTable)Ui.Get<DataGridView>(reports, "reportGridView").DataSource;
            }
        }

        [Fact]
        public void Reports_widens_the_period_to_whole_days_and_shows_the_unit_report()
        {
            DataTable table = UnitReport(new DateTime(2026, 11, 12, 10, 30, 0), new DateTime(2026, 11, 18, 9, 5, 0));
            Assert.Equal(new[] { "Дата", "Общее время", "Длительность" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Cells are strings, and hours are formatted with two decimals.
            Assert.Equal(new[] { "2026-11-12", "6.00", "3.50" }, table.Rows[0].ItemArray);
            // Days without data get no row, so four rows cover a span of seven days.
            Assert.Equal(new[] { "2026-11-12", "2026-11-14", "2026-11-15", "2026-11-18" }, table.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void Reports_swaps_a_reversed_period()
        {
            // The start is after the end; the picker assertions inside UnitReport pass only if
            // execute swapped the two values.
            DataTable table = UnitReport(new DateTime(2026, 11, 18, 9, 5, 0), new DateTime(2026, 11, 12, 10, 30, 0));
            Assert.Equal(4, table.Rows.Count);
        }
    }
}
