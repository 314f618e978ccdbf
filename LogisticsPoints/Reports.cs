/*
 * Shows a form where the user picks a unit and a date range, then fills a grid with the report
 * that the WialonClass connection returns for them. The combo box is bound to the supplied units
 * array, so its selected position indexes that same array. Pressing the button orders and widens
 * the dates before asking for the report.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LogisticsPoints
{
    public class Reports : Form
    {
        private IContainer components;
        private ComboBox unitsList;
        private Label label1;
        private DateTimePicker startDate;
        private Label label2;
        private Label label3;
        private DateTimePicker endDate;
        private Button execBtn;
        private DataGridView reportGridView;
        private Units[] units;
        private WialonClass con;

        /// <summary>
        /// con must be a WialonClass; any other object throws InvalidCastException here.
        /// </summary>
        public Reports(Units[] units, Object con)
        {
            InitializeComponent();
            this.units = units;
            unitsList.DataSource = this.units;
            unitsList.DisplayMember = "Name";
            this.con = (WialonClass)con;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is anchored on all four sides, so it resizes with the form, and execBtn's Click
        /// is the only event wired here.
        /// </summary>
        private void InitializeComponent()
        {
            unitsList = new ComboBox();
            label1 = new Label();
            startDate = new DateTimePicker();
            label2 = new Label();
            label3 = new Label();
            endDate = new DateTimePicker();
            execBtn = new Button();
            reportGridView = new DataGridView();
            ((ISupportInitialize)reportGridView).BeginInit();
            SuspendLayout();

            unitsList.FormattingEnabled = true;
            unitsList.Location = new Point(66, 12);
            unitsList.Name = "unitsList";
            unitsList.Size = new Size(178, 21);
            unitsList.TabIndex = 0;

            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.Size = new Size(48, 13);
            label1.TabIndex = 1;
            label1.Text = "Объект:";

            startDate.Location = new Point(335, 13);
            startDate.Name = "startDate";
            startDate.Size = new Size(160, 20);
            startDate.TabIndex = 2;

            label2.AutoSize = true;
            label2.Location = new Point(250, 15);
            label2.Name = "label2";
            label2.Size = new Size(79, 13);
            label2.TabIndex = 3;
            label2.Text = "Интервал - от:";

            label3.AutoSize = true;
            label3.Location = new Point(501, 15);
            label3.Name = "label3";
            label3.Size = new Size(22, 13);
            label3.TabIndex = 5;
            label3.Text = "до:";

            endDate.Location = new Point(529, 13);
            endDate.Name = "endDate";
            endDate.Size = new Size(160, 20);
            endDate.TabIndex = 6;

            execBtn.Location = new Point(714, 12);
            execBtn.Name = "execBtn";
            execBtn.Size = new Size(100, 23);
            execBtn.TabIndex = 7;
            execBtn.Text = "Выполнить";
            execBtn.UseVisualStyleBackColor = true;
            execBtn.Click += new EventHandler(execBtn_Click);

            reportGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            reportGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            reportGridView.Location = new Point(12, 39);
            reportGridView.Name = "reportGridView";
            reportGridView.Size = new Size(801, 333);
            reportGridView.TabIndex = 8;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(825, 384);
            Controls.Add(reportGridView);
            Controls.Add(execBtn);
            Controls.Add(endDate);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(startDate);
            Controls.Add(label1);
            Controls.Add(unitsList);
            MinimumSize = new Size(841, 422);
            Name = "Reports";
            ShowIcon = false;
            Text = "Отчеты";
            ((ISupportInitialize)reportGridView).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private void execBtn_Click(object sender, EventArgs e)
        {
            DateTime buf;
            // Swap first so start holds the earlier day before rounding.
            if (startDate.Value > endDate.Value)
            {
                buf = startDate.Value;
                startDate.Value = endDate.Value;
                endDate.Value = buf;
            }
            // Widen to whole days: start loses its hours, minutes and seconds, and end moves to
            // 23:59:59 of its own day, e.g. 12 Mar 09:05:00 becomes 12 Mar 23:59:59. The pickers
            // then show the widened range.
            startDate.Value = startDate.Value.AddHours(-startDate.Value.Hour).
                AddMinutes(-startDate.Value.Minute).AddSeconds(-startDate.Value.Second);
            endDate.Value = endDate.Value.AddHours(-endDate.Value.Hour).
                AddMinutes(-endDate.Value.Minute).AddSeconds(-endDate.Value.Second-1).AddDays(1);
            // The dates are read back from the pickers, so the report covers exactly the widened
            // range they now show.
            reportGridView.DataSource = con.GetUnitReport(units[unitsList.SelectedIndex].Id, startDate.Value, endDate.Value);
        }
    }
}
