/*
 * End-to-end checks of MainForm against the server that ServiceTest starts for each test. The
 * importer writes one XML report per group into a folder, execute reads that folder into two
 * tables, export writes those tables to a file, and the chosen path is kept under
 * HKCU\Software\WialonVC. Each test opens a form with Ui.Shown, works its menus and buttons
 * through private field names, and answers every modal window with a Dialog set up before the
 * click. The import covers thirty whole days from November, so day counts and averages are checked
 * against 30.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace OtchotWialon.Tests
{
    public class MainFormTests : ServiceTest
    {
        /// <summary>
        /// AddDays(29) gives a span of 30 days counted inclusively, which the day label and the
        /// column headers report as 30.
        /// </summary>
        private static readonly DateTime end = November.AddDays(29);

        [Fact]
        public void Start_opens_the_main_window_with_its_placeholders()
        {
            bool placeholders = false;
            string status = null;
            // Built before the entry point runs, because the timer can only tick inside the
            // message loop that Main runs; the answer records what it needs and then closes the
            // window, which lets Invoke return.
            Dialog main = new Dialog(f =>
            {
                placeholders = f.Icon != null && Ui.Get<ToolStripMenuItem>(f, "openToolStripMenuItem").Image != null;
                status = Ui.Get<ToolStripStatusLabel>(f, "statusLbl").Text;
                f.Close();
            });
            // Invoke with null parameters only fits a Main that takes no arguments.
            typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
            Assert.Equal("Свод по автотранспорту облпо", main.Check());
            Assert.True(placeholders);
            Assert.Equal("Выберите действие", status);
        }

        [Fact]
        public void Import_writes_a_report_for_each_group_and_enables_execute()
        {
            using (MainForm form = Ui.Shown())
            {
                // Execute is disabled until an import succeeds.
                Assert.False(Ui.Get<Button>(form, "execBtn").Enabled);
                Ui.Import(form, Token, November, end);
                // The importer writes into the folder held by the form's PathToFolder dialog, one
                // file per checked group, named after the group.
                string dir = Ui.Get<FolderBrowserDialog>(form, "PathToFolder").SelectedPath;
                Assert.Equal(new[] { "Филиал Северный.xml", "Филиал Южный.xml" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
                Assert.True(Ui.Get<Button>(form, "execBtn").Enabled);
                // Removed so the report files do not outlive the test.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Import_with_a_wrong_token_shows_the_reason_and_stays()
        {
            using (MainForm form = Ui.Shown())
            {
                string error = null, dir = null;
                Dialog importer = new Dialog(f =>
                {
                    f.Controls["tokenBox"].Text = "wrong";
                    // Created inside the importer's answer and before connecting, because the
                    // error message blocks the Connect click; its snapshot already holds the
                    // importer, so only the message is answered.
                    Dialog message = Dialog.Press(DialogResult.OK);
                    ((Button)f.Controls["connectBtn"]).PerformClick();
                    error = message.Check();
                    Assert.False(f.Controls["loadBtn"].Enabled);
                    f.Close();
                    // Read after Close: the importer keeps an empty Dir when no connection was
                    // made, and execute stays disabled.
                    dir = ((WialonImporter)f).Dir;
                });
                Ui.Click(form, "openToolStripMenuItem");
                importer.Check();
                Assert.Equal("Ошибка подключения", error);
                Assert.Equal("", dir);
                Assert.False(Ui.Get<Button>(form, "execBtn").Enabled);
            }
        }

        [Fact]
        public void Execute_fills_both_tables_with_the_total_row_last()
        {
            using (MainForm form = Ui.Shown())
            {
                Ui.Import(form, Token, November, end);
                Ui.Click(form, "execBtn");
                DataGridView inLine = Ui.Get<DataGridView>(form, "inLineGridView"), inNariad = Ui.Get<DataGridView>(form, "inNariadGridView");
                // Two branch rows plus the total.
                Assert.Equal(3, inLine.Rows.Count);
                // 7 units over 30 days make 7 × 30 = 210 unit-days; 40 / 210 ≈ 0.19, and 0.22 is
                // 40 / (6 × 30).
                Assert.Equal(new[] { "Итого", "7", "1", "14", "40", "210", "0.19", "0.22" }, Ui.Row(inLine, 2));
                // In the second table 0.57 = 112 / 196, 49 = 196 / 4 and 1.63 = 49 / 30.
                Assert.Equal(new[] { "Итого", "5", "4", "196", "112", "0.57", "49", "1.63", "28.12", "0.94" }, Ui.Row(inNariad, 2));
                Assert.Equal(Color.Yellow, inLine.Rows[2].DefaultCellStyle.BackColor);
                Assert.Equal(Color.Yellow, inNariad.Rows[2].DefaultCellStyle.BackColor);
                Assert.Equal("30", Ui.Get<Label>(form, "dayCountU").Text);
                Assert.Equal(November.ToShortDateString(), Ui.Get<Label>(form, "sdate").Text);
                Assert.Equal(end.ToShortDateString(), Ui.Get<Label>(form, "edate").Text);
                // Both column headers carry the day count of the loaded period.
                Assert.EndsWith("за 30 дней, часов", Ui.Get<DataGridViewColumn>(form, "Column15").HeaderText);
                Assert.EndsWith("за 30 дней, часов", Ui.Get<DataGridViewColumn>(form, "Column17").HeaderText);
                Assert.True(Ui.Get<Button>(form, "toExcel").Enabled);
            }
        }

        [Fact]
        public void Execute_leaves_a_bad_xml_file_out_of_the_total()
        {
            using (MainForm form = Ui.Shown())
            {
                Ui.Import(form, Token, November, end);
                // A file with an unclosed root element cannot be parsed; execute must report it
                // and still add up the two good branches.
                File.WriteAllText(Path.Combine(Ui.Get<FolderBrowserDialog>(form, "PathToFolder").SelectedPath, "broken.xml"), "<report>");
                Dialog error = Dialog.Press(DialogResult.OK);
                Ui.Click(form, "execBtn");
                Assert.Equal("Неправильный файл?", error.Check());
                DataGridView inLine = Ui.Get<DataGridView>(form, "inLineGridView");
                Assert.Equal(3, inLine.Rows.Count);
                // The total still counts 7 units, so the broken file added nothing.
                Assert.Equal("7", Ui.Row(inLine, 2)[1]);
            }
        }

        [Fact]
        public void Execute_asks_about_a_file_that_is_not_xml_and_goes_on_with_yes_or_keeps_the_last_result_on_cancel()
        {
            string[] lines;
            using (MainForm form = Ui.Shown())
            {
                Ui.Import(form, Token, November, end);
                // An empty file that is not XML triggers a warning before execute goes on.
                File.WriteAllText(Path.Combine(Ui.Get<FolderBrowserDialog>(form, "PathToFolder").SelectedPath, "notes.txt"), "");
                Dialog prompt = Dialog.Press(DialogResult.Yes);
                Ui.Click(form, "execBtn");
                Assert.Equal("Предупреждение!", prompt.Check());
                // Yes carries on with the XML files and gives the same three rows.
                Assert.Equal(3, Ui.Get<DataGridView>(form, "inLineGridView").Rows.Count);
                prompt = Dialog.Press(DialogResult.Cancel);
                // The second run is cancelled; the export below still holds the 13 lines of a full
                // result, so the tables from the first run were kept.
                Ui.Click(form, "execBtn");
                prompt.Check();
                lines = Ui.Export(form, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));
            }
            Assert.Equal(13, lines.Length);
            Assert.StartsWith("Итого\t", lines[12]);
        }

        [Fact]
        public void Execute_on_a_missing_folder_shows_the_error()
        {
            using (MainForm form = Ui.Shown())
            {
                // Points at a folder that should not exist, with no import before it.
                Ui.Get<FolderBrowserDialog>(form, "PathToFolder").SelectedPath = Path.Combine(Path.GetTempPath(), "missing-folder");
                // Enabled by hand, because the button stays off until an import and PerformClick
                // raises nothing on a disabled button.
                Ui.Get<Button>(form, "execBtn").Enabled = true;
                Dialog error = Dialog.Press(DialogResult.OK);
                Ui.Click(form, "execBtn");
                Assert.Equal("Ошибка!", error.Check());
                Assert.Equal("Произошла ошибка", Ui.Get<ToolStripStatusLabel>(form, "statusLbl").Text);
            }
        }

        [Fact]
        public void Export_writes_both_sheets_and_remembers_the_path()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            string[] lines;
            using (MainForm form = Ui.Shown())
            {
                Ui.Import(form, Token, November, end);
                Ui.Click(form, "execBtn");
                lines = Ui.Export(form, file);
            }
            Assert.Equal("Выход на линию", lines[0]);
            Assert.StartsWith("Филиал\t", lines[2]);
            Assert.Equal("Итого\t7\t1\t14\t40\t210\t0.19\t0.22", lines[5]);
            Assert.Equal("В наряде", lines[6]);
            // The leading tabs leave the first six header cells empty above the period-total and
            // per-day hour columns.
            Assert.Equal("\t\t\t\t\t\tза 30 дней, часов\tв среднем в день, часов\tза 30 дней, часов\tв среднем в день, часов", lines[9]);
            Assert.Equal("Итого\t5\t4\t196\t112\t0.57\t49\t1.63\t28.12\t0.94", lines[12]);
            Assert.Equal(13, lines.Length);
            // The accepted path stays in the current user's registry, so it can be offered again
            // at the next start.
            Assert.Equal(file, Registry.CurrentUser.OpenSubKey(@"Software\WialonVC").GetValue("SaveFile"));
        }

        [Fact]
        public void Saved_path_is_restored_and_delete_parameters_forgets_it()
        {
            string emulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            string exe = Process.GetCurrentProcess().ProcessName + ".exe";
            // Writes to the real HKCU hive of the user running the tests; the form reads SaveFile
            // when it is built and splits it into folder and file name.
            Registry.CurrentUser.CreateSubKey(@"Software\WialonVC").SetValue("SaveFile", "/tmp/reports/svod.xlsx");
            // A browser-emulation value for this process name, so the test can see that deleting
            // parameters also removes it.
            Registry.CurrentUser.CreateSubKey(emulationKey).SetValue(exe, 11001);
            using (MainForm form = Ui.Shown())
            {
                SaveFileDialog save = Ui.Get<SaveFileDialog>(form, "SaveExcelFile");
                Assert.Equal("/tmp/reports", save.InitialDirectory);
                Assert.Equal("svod.xlsx", save.FileName);
                // An import first, so execute is enabled and the reset has something to turn off.
                Ui.Import(form, Token, November, end);
                Ui.Click(form, "delparamsToolStripMenuItem");
                // OpenSubKey returns null, so the whole WialonVC key is gone, not only SaveFile.
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\WialonVC"));
                // Only this executable's value is removed; the emulation key itself must still
                // exist, or OpenSubKey returns null and GetValue throws.
                Assert.Null(Registry.CurrentUser.OpenSubKey(emulationKey).GetValue(exe));
                Assert.False(Ui.Get<Button>(form, "execBtn").Enabled);
                Assert.Equal("Выберите действие", Ui.Get<ToolStripStatusLabel>(form, "statusLbl").Text);
            }
        }

        [Fact]
        public void About_shows_the_title_and_version()
        {
            using (MainForm form = Ui.Shown())
            {
                string text = null;
                Dialog about = new Dialog(f =>
                {
                    // Collects the text of every top-level control on the About window, then
                    // accepts it.
                    text = string.Join("\n", f.Controls.Cast<Control>().Select(c => c.Text));
                    ((Button)f.AcceptButton).PerformClick();
                });
                Ui.Click(form, "aboutToolStripMenuItem");
                Assert.Equal("О программе", about.Check());
                Assert.Contains("Свод по автотранспорту облпо", text);
                Assert.Contains("Версия 1.0.0", text);
            }
        }

        [Fact]
        public void Closing_after_an_import_offers_to_delete_the_temp_folder()
        {
            // No using block: Close on a form shown without a modal loop also disposes it.
            MainForm form = Ui.Shown();
            Ui.Import(form, Token, November, end);
            string dir = Ui.Get<FolderBrowserDialog>(form, "PathToFolder").SelectedPath;
            // The question appears during Close, so its answer is set up before the call.
            Dialog question = Dialog.Press(DialogResult.Yes);
            form.Close();
            Assert.Equal("Вопрос", question.Check());
            // Yes removes the folder that the import created.
            Assert.False(Directory.Exists(dir));
        }
    }
}
