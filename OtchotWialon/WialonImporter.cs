/*
 * Takes the user through three steps that must run in order: fetch a token with the WialonToken
 * sign-in dialog, connect with it to fill the group and template lists, then download. The
 * download button starts disabled and is enabled only after a connection succeeds, so
 * loadBtn_Click can use con without a null check. Every checked group's report comes through the
 * one WialonClass session held in con and is written into a fresh folder, and the session is
 * closed after the last file. On success the form closes with DialogResult.OK, and Dir names that
 * folder for the caller.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using WialonReport;

namespace OtchotWialon
{
    /// <summary>
    /// Signs in to the server, and writes one report file "&lt;group name&gt;.xml" for each checked
    /// unit group into a new folder under the temp path.
    /// </summary>
    public class WialonImporter : Form
    {
        private Label label1;
        private TextBox userBox;
        private Label label2;
        private TextBox tokenBox;
        private Button tokenBtn;
        private Button connectBtn;
        private Label label3;
        private CheckedListBox groupsList;
        private Label label4;
        private ComboBox templatesList;
        private Label label5;
        private DateTimePicker startDate;
        private Label label6;
        private DateTimePicker endDate;
        private Button loadBtn;
        /// <summary>
        /// Set anew on each connect click and used by the download; stays null until the first
        /// click.
        /// </summary>
        private WialonClass con;

        /// <summary>
        /// The folder holding the downloaded reports; empty until a download finishes.
        /// </summary>
        public string Dir { get; private set; }

        public WialonImporter()
        {
            InitializeComponent();
            Dir = "";
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            userBox = new TextBox();
            label2 = new Label();
            tokenBox = new TextBox();
            tokenBtn = new Button();
            connectBtn = new Button();
            label3 = new Label();
            groupsList = new CheckedListBox();
            label4 = new Label();
            templatesList = new ComboBox();
            label5 = new Label();
            startDate = new DateTimePicker();
            label6 = new Label();
            endDate = new DateTimePicker();
            loadBtn = new Button();
            SuspendLayout();

            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.Text = "Пользователь:";

            userBox.Location = new Point(110, 12);
            userBox.Name = "userBox";
            userBox.Size = new Size(200, 20);
            userBox.TabIndex = 0;

            label2.AutoSize = true;
            label2.Location = new Point(12, 41);
            label2.Name = "label2";
            label2.Text = "Токен:";

            tokenBox.Location = new Point(110, 38);
            tokenBox.Name = "tokenBox";
            tokenBox.Size = new Size(200, 20);
            tokenBox.TabIndex = 1;

            tokenBtn.Location = new Point(316, 10);
            tokenBtn.Name = "tokenBtn";
            tokenBtn.Size = new Size(110, 23);
            tokenBtn.TabIndex = 2;
            tokenBtn.Text = "Получить токен";
            tokenBtn.UseVisualStyleBackColor = true;
            tokenBtn.Click += new EventHandler(tokenBtn_Click);

            connectBtn.Location = new Point(316, 36);
            connectBtn.Name = "connectBtn";
            connectBtn.Size = new Size(110, 23);
            connectBtn.TabIndex = 3;
            connectBtn.Text = "Подключиться";
            connectBtn.UseVisualStyleBackColor = true;
            connectBtn.Click += new EventHandler(connectBtn_Click);

            label3.AutoSize = true;
            label3.Location = new Point(12, 70);
            label3.Name = "label3";
            label3.Text = "Группы объектов:";

            groupsList.CheckOnClick = true;
            groupsList.DisplayMember = "Name";
            groupsList.Location = new Point(12, 88);
            groupsList.Name = "groupsList";
            groupsList.Size = new Size(414, 154);
            groupsList.TabIndex = 4;

            label4.AutoSize = true;
            label4.Location = new Point(12, 254);
            label4.Name = "label4";
            label4.Text = "Шаблон:";

            templatesList.DisplayMember = "Name";
            templatesList.DropDownStyle = ComboBoxStyle.DropDownList;
            templatesList.Location = new Point(110, 251);
            templatesList.Name = "templatesList";
            templatesList.Size = new Size(316, 21);
            templatesList.TabIndex = 5;

            label5.AutoSize = true;
            label5.Location = new Point(12, 284);
            label5.Name = "label5";
            label5.Text = "Период - от:";

            startDate.Format = DateTimePickerFormat.Short;
            startDate.Location = new Point(110, 281);
            startDate.Name = "startDate";
            startDate.Size = new Size(120, 20);
            startDate.TabIndex = 6;

            label6.AutoSize = true;
            label6.Location = new Point(236, 284);
            label6.Name = "label6";
            label6.Text = "до:";

            endDate.Format = DateTimePickerFormat.Short;
            endDate.Location = new Point(266, 281);
            endDate.Name = "endDate";
            endDate.Size = new Size(120, 20);
            endDate.TabIndex = 7;

            loadBtn.Enabled = false;
            loadBtn.Location = new Point(316, 314);
            loadBtn.Name = "loadBtn";
            loadBtn.Size = new Size(110, 23);
            loadBtn.TabIndex = 8;
            loadBtn.Text = "Загрузить";
            loadBtn.UseVisualStyleBackColor = true;
            loadBtn.Click += new EventHandler(loadBtn_Click);

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(438, 349);
            Controls.Add(label1);
            Controls.Add(userBox);
            Controls.Add(label2);
            Controls.Add(tokenBox);
            Controls.Add(tokenBtn);
            Controls.Add(connectBtn);
            Controls.Add(label3);
            Controls.Add(groupsList);
            Controls.Add(label4);
            Controls.Add(templatesList);
            Controls.Add(label5);
            Controls.Add(startDate);
            Controls.Add(label6);
            Controls.Add(endDate);
            Controls.Add(loadBtn);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WialonImporter";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Загрузка с сервера Wialon";
            ResumeLayout(false);
            PerformLayout();
        }

        private void tokenBtn_Click(object sender, EventArgs e)
        {
            // The sign-in page needs the browser control to emulate a current Internet Explorer;
            // "Удалить параметры" in the main window deletes this value again.
            RegistryKey emulation = Registry.CurrentUser.CreateSubKey(
                @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
            // Keyed by this process's executable name, so only browser controls in a process of
            // that name are affected.
            emulation.SetValue(Process.GetCurrentProcess().ProcessName + ".exe", 11001, RegistryValueKind.DWord);
            emulation.Close();
            using (WialonToken wt = new WialonToken(userBox.Text))
            {
                wt.ShowDialog(this);
                // Token stays null unless the sign-in finished; the typed token is kept then.
                if (wt.Token != null)
                {
                    tokenBox.Text = wt.Token;
                    userBox.Text = wt.Username;
                }
            }
        }

        private void connectBtn_Click(object sender, EventArgs e)
        {
            con = new WialonClass();
            try
            {
                con.Connect(tokenBox.Text, userBox.Text);
            }
            catch (ConnectionException ex)
            {
                MessageBox.Show(ex.Message, "Ошибка подключения", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            groupsList.Items.Clear();
            // The items are the Units objects themselves: DisplayMember shows their Name, and
            // loadBtn_Click casts checked items back to Units.
            groupsList.Items.AddRange(con.GetGroups());
            // The first entry stands for the template built into WialonClass.GetReportLocal.
            templatesList.Items.Clear();
            templatesList.Items.Add(new Units(0, "Встроенный шаблон"));
            templatesList.Items.AddRange(con.GetTemplates());
            templatesList.SelectedIndex = 0;
            loadBtn.Enabled = true;
        }

        private void loadBtn_Click(object sender, EventArgs e)
        {
            if (groupsList.CheckedItems.Count == 0)
            {
                MessageBox.Show("Не выбрана ни одна группа!", "Предупреждение!", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            // Whole days: from the start of the first day to the last second of the last one.
            DateTime start = startDate.Value.Date, end = endDate.Value.Date.AddDays(1).AddSeconds(-1);
            // A random folder name for each download keeps the files of earlier downloads from
            // being overwritten.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            for (int i = 0; i < groupsList.CheckedItems.Count; i++)
            {
                Units group = (Units)groupsList.CheckedItems[i];
                if (i > 0)
                    con.AvlEvents();
                // Any other entry is a server template, whose Id is passed as a string to
                // GetReport.
                byte[] report = templatesList.SelectedIndex == 0
                    ? con.GetReportLocal(group.Id, start, end)
                    : con.GetReport(((Units)templatesList.SelectedItem).Id.ToString(), group.Id, start, end);
                // Two checked groups with the same name write one file, and the later report
                // replaces the earlier.
                File.WriteAllBytes(Path.Combine(dir, group.Name + ".xml"), report);
            }
            con.Disconnect();
            // Set only after every file is written, so a non-empty Dir means a complete download.
            Dir = dir;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
