/*
 * Shared test plumbing: ServiceTest gives each test its own WialonServer.Server on one loopback
 * port, Dialog answers modal windows from a timer, and Ui drives MainForm and other forms through
 * their private fields. A test builds a Dialog before the click that opens a window, because the
 * Dialog's timer only ticks inside the modal loop that window runs. Parallel runs are turned off
 * below, since every test reuses the same port and the process-wide WIALON_HOST variable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using OtchotWialon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OtchotWialon.Tests
{
    /// <summary>
    /// A fresh stand-in server for each test, on one loopback port that WIALON_HOST names for the
    /// whole test run.
    /// </summary>
    public abstract class ServiceTest : IDisposable
    {
        /// <summary>
        /// Chosen once per run; every per-test server binds this same port again, so tests that
        /// overlap in time would collide on it.
        /// </summary>
        private static readonly int port;
        /// <summary>
        /// account.json must sit next to the test assembly; it supplies the token and is handed to
        /// every server that is started.
        /// </summary>
        private static readonly string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json");
        protected static readonly string Token;
        protected static readonly string Host;
        /// <summary>
        /// Replaced on every Start, so after Offline this field holds the restarted server, which
        /// Dispose then stops.
        /// </summary>
        private WialonServer.Server server;

        /// <summary>
        /// Runs before the first test of any derived class, so WIALON_HOST already names the chosen
        /// port before any test body runs.
        /// </summary>
        static ServiceTest()
        {
            // Binding port 0 lets the operating system pick a free port; the listener is stopped
            // at once so the server can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Host = "http://127.0.0.1:" + port;
            // Set for the whole process, not just this thread, so any code that reads WIALON_HOST
            // later in the run sees this address.
            Environment.SetEnvironmentVariable("WIALON_HOST", Host);
            // Throws if the file has no "token" entry or that entry is not a string.
            Token = (string)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(dataFile))["token"];
        }

        protected ServiceTest()
        {
            // xUnit creates a new instance for each test and disposes it afterwards, so every test
            // gets its own running server.
            Start();
        }

        private void Start()
        {
            server = new WialonServer.Server(port, dataFile);
            // Run blocks, so it goes on a background thread, which does not keep the process alive
            // if Stop is never reached.
            new Thread(server.Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The request fails with a network error while the stand-in is down; it is up again after.
        /// </summary>
        protected void Offline(Action request)
        {
            server.Stop();
            // If request does not throw, the assertion fails before Start, and the stopped server
            // stays in the field for Dispose.
            Assert.Throws<WebException>(request);
            // A new server object on the same port and data file, so the calls that follow in the
            // test reach a running server again.
            Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Start of the report month; the derived classes count their period ends from it.
        /// </summary>
        protected static readonly DateTime November = new DateTime(2026, 11, 1);
    }

    /// <summary>
    /// Answers the next window that opens, from a timer that runs inside its modal loop.
    /// </summary>
    internal sealed class Dialog
    {
        /// <summary>
        /// A Windows Forms timer ticks on the thread that created it, and only while a message loop
        /// runs there, such as the modal loop of a dialog; it looks for the window every 50 ms.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        /// <summary>
        /// Kept rather than thrown from the tick handler, so the failure surfaces in Check on the
        /// test's own call path.
        /// </summary>
        private Exception error;
        public string Caption { get; private set; }

        public Dialog(Action<Form> answer)
        {
            // Snapshot of windows already open, so the main form or an outer dialog is never taken
            // for the new one; a Dialog made inside another Dialog's answer skips the outer window
            // this way.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            timer.Tick += (s, e) =>
            {
                // Only a visible new form counts; a form that exists but is not shown yet is
                // retried on the next tick.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
                if (form == null)
                    return;
                // Stopped before answering, so the handler runs only once, even while a nested
                // modal window opened by answer pumps messages.
                timer.Stop();
                Caption = form.Text;
                try
                {
                    answer(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                    // Closing ends the modal loop, so the test thread is released instead of
                    // waiting on a window that nobody answers.
                    form.Close();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Fails unless the window opened and was answered without error; gives its caption.
        /// </summary>
        public string Check()
        {
            // Stopping here also ends the polling when no window ever appeared; Caption is then
            // null and the assertion below fails.
            timer.Stop();
            if (error != null)
                throw new Exception("Answering the dialog failed", error);
            Assert.NotNull(Caption);
            return Caption;
        }

        public static Dialog Press(DialogResult result)
        {
            // Setting DialogResult on a modal form closes it with that result.
            return new Dialog(f => f.DialogResult = result);
        }
    }

    internal static class Ui
    {
        /// <summary>
        /// Looks up a private instance field on the object's runtime type; a misspelt name or a
        /// private field declared on a base class makes GetField return null, which ends in a
        /// NullReferenceException here.
        /// </summary>
        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
        }

        public static void Click(object owner, string field)
        {
            // Anything that is neither a ToolStripItem nor a Button fails the cast; PerformClick
            // raises Click as if the user had clicked.
            object item = Get<object>(owner, field);
            if (item is ToolStripItem)
                ((ToolStripItem)item).PerformClick();
            else
                ((Button)item).PerformClick();
        }

        public static MainForm Shown()
        {
            MainForm form = new MainForm();
            // Show, not ShowDialog, so the test thread keeps running; the form must be visible,
            // because Button.PerformClick raises no click on a control that cannot be selected.
            form.Show();
            return form;
        }

        /// <summary>
        /// "Загрузка с сервера Wialon → Открыть": signs in with the token, checks every group and
        /// loads the given whole days.
        /// </summary>
        public static Dialog Import(MainForm form, string token, DateTime from, DateTime to)
        {
            // The answer runs inside the importer window's modal loop: it fills in the user and
            // token, connects, ticks every group the connection listed, sets the period and loads.
            Dialog importer = new Dialog(f =>
            {
                f.Controls["userBox"].Text = "operator";
                f.Controls["tokenBox"].Text = token;
                ((Button)f.Controls["connectBtn"]).PerformClick();
                CheckedListBox groups = (CheckedListBox)f.Controls["groupsList"];
                for (int i = 0; i < groups.Items.Count; i++)
                    groups.SetItemChecked(i, true);
                ((DateTimePicker)f.Controls["startDate"]).Value = from;
                ((DateTimePicker)f.Controls["endDate"]).Value = to;
                ((Button)f.Controls["loadBtn"]).PerformClick();
            });
            Click(form, "openToolStripMenuItem");
            // Rethrows any failure raised while the window was answered, and fails if no window
            // opened.
            importer.Check();
            return importer;
        }

        /// <summary>
        /// «Экспорт в Excel» to the given file, accepted in the save dialog; gives the file's lines
        /// and deletes it.
        /// </summary>
        public static string[] Export(MainForm form, string file)
        {
            // Set on the form's own SaveFileDialog before the click, so the accepted dialog saves
            // to this path.
            Get<SaveFileDialog>(form, "SaveExcelFile").FileName = file;
            Dialog save = new Dialog(f => ((Button)f.AcceptButton).PerformClick());
            Click(form, "toExcel");
            save.Check();
            // The export is read back as plain text lines, and the tests expect tab-separated
            // cells; the file is deleted right after.
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            return lines;
        }

        public static string[] Row(DataGridView grid, int index)
        {
            // Invariant culture keeps a decimal point, so 0.19 reads "0.19" under any current
            // culture; a null cell value becomes an empty string.
            return grid.Rows[index].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
