using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using Microsoft.Win32;
using Microsoft.Office.Interop;

namespace OtchotWialon
{
    public partial class MainForm : Form
    {
        #region Дизайн
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip;
        private ToolStripMenuItem FileToolStripMenuItem;
        private ToolStripMenuItem PathToFolderToolStripMenuItem;
        private FolderBrowserDialog PathToFolder;
        private Button execBtn;
        private DataGridView inNariadGridView;
        private SplitContainer splitContainer1;
        private Button toExcel;
        private SaveFileDialog SaveExcelFile;
        private Label dayCount;
        private Label sdate;
        private Label edate;
        private ToolStripMenuItem wialonImporterToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLbl;
        private Label dayCountU;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem delparamsToolStripMenuItem;
        private Label showWarn;
        private DataGridView inLineGridView;
        private DataGridViewTextBoxColumn Column9;
        private DataGridViewTextBoxColumn Column10;
        private DataGridViewTextBoxColumn Column11;
        private DataGridViewTextBoxColumn Column12;
        private DataGridViewTextBoxColumn Column13;
        private DataGridViewTextBoxColumn Column14;
        private DataGridViewTextBoxColumn Column15;
        private DataGridViewTextBoxColumn Column16;
        private DataGridViewTextBoxColumn Column17;
        private DataGridViewTextBoxColumn Column18;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column6;
        private DataGridViewTextBoxColumn Column7;
        private DataGridViewTextBoxColumn Column8;
        private ToolStripProgressBar filesBar;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.FileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PathToFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wialonImporterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.delparamsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PathToFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.execBtn = new System.Windows.Forms.Button();
            this.inLineGridView = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.inNariadGridView = new System.Windows.Forms.DataGridView();
            this.Column9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column11 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column12 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column13 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column14 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column15 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column16 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column17 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column18 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.showWarn = new System.Windows.Forms.Label();
            this.toExcel = new System.Windows.Forms.Button();
            this.SaveExcelFile = new System.Windows.Forms.SaveFileDialog();
            this.dayCount = new System.Windows.Forms.Label();
            this.sdate = new System.Windows.Forms.Label();
            this.edate = new System.Windows.Forms.Label();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLbl = new System.Windows.Forms.ToolStripStatusLabel();
            this.filesBar = new System.Windows.Forms.ToolStripProgressBar();
            this.dayCountU = new System.Windows.Forms.Label();
            this.menuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.inLineGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inNariadGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileToolStripMenuItem,
            this.wialonImporterToolStripMenuItem,
            this.toolStripMenuItem1});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(984, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "MainMenu";
            // 
            // FileToolStripMenuItem
            // 
            this.FileToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.FileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PathToFolderToolStripMenuItem});
            this.FileToolStripMenuItem.Name = "FileToolStripMenuItem";
            this.FileToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.FileToolStripMenuItem.Text = "Файл";
            // 
            // PathToFolderToolStripMenuItem
            // 
            this.PathToFolderToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.PathToFolderToolStripMenuItem.Name = "PathToFolderToolStripMenuItem";
            this.PathToFolderToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.PathToFolderToolStripMenuItem.Text = "Путь к каталогу";
            this.PathToFolderToolStripMenuItem.Click += new System.EventHandler(this.PathToFolderToolStripMenuItem_Click);
            // 
            // wialonImporterToolStripMenuItem
            // 
            this.wialonImporterToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem});
            this.wialonImporterToolStripMenuItem.Name = "wialonImporterToolStripMenuItem";
            this.wialonImporterToolStripMenuItem.Size = new System.Drawing.Size(163, 20);
            this.wialonImporterToolStripMenuItem.Text = "Загрузка с сервера Wialon";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripMenuItem.Image")));
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.openToolStripMenuItem.Text = "Открыть";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.входToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.toolStripSeparator1,
            this.delparamsToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.toolStripMenuItem1.Size = new System.Drawing.Size(24, 20);
            this.toolStripMenuItem1.Text = "?";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.aboutToolStripMenuItem.Text = "О программе";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(180, 6);
            // 
            // delparamsToolStripMenuItem
            // 
            this.delparamsToolStripMenuItem.Name = "delparamsToolStripMenuItem";
            this.delparamsToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.delparamsToolStripMenuItem.Text = "Удалить параметры";
            this.delparamsToolStripMenuItem.Click += new System.EventHandler(this.delparamsToolStripMenuItem_Click);
            // 
            // PathToFolder
            // 
            this.PathToFolder.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.PathToFolder.ShowNewFolderButton = false;
            // 
            // execBtn
            // 
            this.execBtn.Location = new System.Drawing.Point(191, 27);
            this.execBtn.Name = "execBtn";
            this.execBtn.Size = new System.Drawing.Size(98, 23);
            this.execBtn.TabIndex = 2;
            this.execBtn.Text = "Выполнить";
            this.execBtn.UseVisualStyleBackColor = true;
            this.execBtn.Click += new System.EventHandler(this.execBtn_Click);
            // 
            // inLineGridView
            // 
            this.inLineGridView.AllowUserToAddRows = false;
            this.inLineGridView.AllowUserToDeleteRows = false;
            this.inLineGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.inLineGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.inLineGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.inLineGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.inLineGridView.ColumnHeadersHeight = 60;
            this.inLineGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4,
            this.Column5,
            this.Column6,
            this.Column7,
            this.Column8});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.inLineGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.inLineGridView.Location = new System.Drawing.Point(3, 3);
            this.inLineGridView.MultiSelect = false;
            this.inLineGridView.Name = "inLineGridView";
            this.inLineGridView.ReadOnly = true;
            this.inLineGridView.RowHeadersVisible = false;
            this.inLineGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.inLineGridView.ShowCellErrors = false;
            this.inLineGridView.ShowEditingIcon = false;
            this.inLineGridView.Size = new System.Drawing.Size(954, 274);
            this.inLineGridView.TabIndex = 7;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Column1.FillWeight = 203.0457F;
            this.Column1.HeaderText = "Филиал";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Width = 73;
            // 
            // Column2
            // 
            this.Column2.FillWeight = 85.27919F;
            this.Column2.HeaderText = "Кол-во автотранспорта в системе, ед.";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // Column3
            // 
            this.Column3.FillWeight = 85.27919F;
            this.Column3.HeaderText = "Кол-во автотранспорта которые не выходили на линию весь анализируемый период, ед.";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // Column4
            // 
            this.Column4.FillWeight = 85.27919F;
            this.Column4.HeaderText = "Процент незадействованного транспорта";
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            // 
            // Column5
            // 
            this.Column5.FillWeight = 85.27919F;
            this.Column5.HeaderText = "Общее кол-во автомобиле-дней в работе";
            this.Column5.Name = "Column5";
            this.Column5.ReadOnly = true;
            // 
            // Column6
            // 
            this.Column6.FillWeight = 85.27919F;
            this.Column6.HeaderText = "Общее кол-во автомобиле-дней нахождения транспорта в организации";
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            // 
            // Column7
            // 
            this.Column7.FillWeight = 85.27919F;
            this.Column7.HeaderText = "Коэфициент выхода на линию по всем автомобилям";
            this.Column7.Name = "Column7";
            this.Column7.ReadOnly = true;
            // 
            // Column8
            // 
            this.Column8.FillWeight = 85.27919F;
            this.Column8.HeaderText = "Коэфициент выхода на линию по задействованным автомобилям";
            this.Column8.Name = "Column8";
            this.Column8.ReadOnly = true;
            // 
            // inNariadGridView
            // 
            this.inNariadGridView.AllowUserToAddRows = false;
            this.inNariadGridView.AllowUserToDeleteRows = false;
            this.inNariadGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.inNariadGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.inNariadGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.inNariadGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.inNariadGridView.ColumnHeadersHeight = 60;
            this.inNariadGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column9,
            this.Column10,
            this.Column11,
            this.Column12,
            this.Column13,
            this.Column14,
            this.Column15,
            this.Column16,
            this.Column17,
            this.Column18});
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.inNariadGridView.DefaultCellStyle = dataGridViewCellStyle4;
            this.inNariadGridView.Location = new System.Drawing.Point(3, 3);
            this.inNariadGridView.MultiSelect = false;
            this.inNariadGridView.Name = "inNariadGridView";
            this.inNariadGridView.ReadOnly = true;
            this.inNariadGridView.RowHeadersVisible = false;
            this.inNariadGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.inNariadGridView.ShowCellErrors = false;
            this.inNariadGridView.ShowEditingIcon = false;
            this.inNariadGridView.Size = new System.Drawing.Size(954, 276);
            this.inNariadGridView.TabIndex = 8;
            // 
            // Column9
            // 
            this.Column9.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Column9.FillWeight = 177.6649F;
            this.Column9.HeaderText = "Филиал";
            this.Column9.Name = "Column9";
            this.Column9.ReadOnly = true;
            this.Column9.Width = 73;
            // 
            // Column10
            // 
            this.Column10.FillWeight = 91.37054F;
            this.Column10.HeaderText = "Колличество автотранспорта в системе, ед.";
            this.Column10.Name = "Column10";
            this.Column10.ReadOnly = true;
            // 
            // Column11
            // 
            this.Column11.FillWeight = 91.37054F;
            this.Column11.HeaderText = "Колличество автотранспорта которые выходили на линию, ед.";
            this.Column11.Name = "Column11";
            this.Column11.ReadOnly = true;
            // 
            // Column12
            // 
            this.Column12.FillWeight = 91.37054F;
            this.Column12.HeaderText = "Общее время нахождения транспортных средств на линии, часов";
            this.Column12.Name = "Column12";
            this.Column12.ReadOnly = true;
            // 
            // Column13
            // 
            this.Column13.FillWeight = 91.37054F;
            this.Column13.HeaderText = "Общее время нахождения транспортных средств в движении, часов";
            this.Column13.Name = "Column13";
            this.Column13.ReadOnly = true;
            // 
            // Column14
            // 
            this.Column14.FillWeight = 91.37054F;
            this.Column14.HeaderText = "Коэффициент нахождения в движении";
            this.Column14.Name = "Column14";
            this.Column14.ReadOnly = true;
            // 
            // Column15
            // 
            this.Column15.FillWeight = 91.37054F;
            this.Column15.HeaderText = "Среднее время нахождения на линии на 1 автомобиль";
            this.Column15.Name = "Column15";
            this.Column15.ReadOnly = true;
            // 
            // Column16
            // 
            this.Column16.FillWeight = 91.37054F;
            this.Column16.HeaderText = "Среднее время нахождения на линии на 1 автомобиль в среднем в день, часов";
            this.Column16.Name = "Column16";
            this.Column16.ReadOnly = true;
            // 
            // Column17
            // 
            this.Column17.FillWeight = 91.37054F;
            this.Column17.HeaderText = "Среднее время нахождения в движении 1 автомобиля";
            this.Column17.Name = "Column17";
            this.Column17.ReadOnly = true;
            // 
            // Column18
            // 
            this.Column18.FillWeight = 91.37054F;
            this.Column18.HeaderText = "Среднее время нахождения в движении 1 автомобиля в среднем в день, часов";
            this.Column18.Name = "Column18";
            this.Column18.ReadOnly = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(12, 71);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.showWarn);
            this.splitContainer1.Panel1.Controls.Add(this.inLineGridView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.inNariadGridView);
            this.splitContainer1.Size = new System.Drawing.Size(960, 566);
            this.splitContainer1.SplitterDistance = 280;
            this.splitContainer1.TabIndex = 6;
            // 
            // showWarn
            // 
            this.showWarn.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.showWarn.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.showWarn.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.showWarn.ForeColor = System.Drawing.Color.Red;
            this.showWarn.Location = new System.Drawing.Point(252, 141);
            this.showWarn.Name = "showWarn";
            this.showWarn.Size = new System.Drawing.Size(445, 46);
            this.showWarn.TabIndex = 8;
            this.showWarn.Text = "Просмотр недоступен!";
            this.showWarn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // toExcel
            // 
            this.toExcel.Location = new System.Drawing.Point(295, 27);
            this.toExcel.Name = "toExcel";
            this.toExcel.Size = new System.Drawing.Size(99, 23);
            this.toExcel.TabIndex = 3;
            this.toExcel.Text = "Экспорт в Excel";
            this.toExcel.UseVisualStyleBackColor = true;
            this.toExcel.Click += new System.EventHandler(this.toExcel_Click);
            // 
            // SaveExcelFile
            // 
            this.SaveExcelFile.Filter = "XLSX файл (*.xlsx)|*.xlsx";
            // 
            // dayCount
            // 
            this.dayCount.AutoSize = true;
            this.dayCount.Location = new System.Drawing.Point(101, 33);
            this.dayCount.Name = "dayCount";
            this.dayCount.Size = new System.Drawing.Size(74, 13);
            this.dayCount.TabIndex = 8;
            this.dayCount.Text = "Кол-во дней: ";
            // 
            // sdate
            // 
            this.sdate.AutoSize = true;
            this.sdate.Location = new System.Drawing.Point(12, 33);
            this.sdate.Name = "sdate";
            this.sdate.Size = new System.Drawing.Size(89, 13);
            this.sdate.TabIndex = 9;
            this.sdate.Text = "Начало периода";
            // 
            // edate
            // 
            this.edate.AutoSize = true;
            this.edate.Location = new System.Drawing.Point(12, 55);
            this.edate.Name = "edate";
            this.edate.Size = new System.Drawing.Size(83, 13);
            this.edate.TabIndex = 10;
            this.edate.Text = "Конец периода";
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLbl,
            this.filesBar});
            this.statusStrip.Location = new System.Drawing.Point(0, 640);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(984, 22);
            this.statusStrip.TabIndex = 13;
            // 
            // statusLbl
            // 
            this.statusLbl.Name = "statusLbl";
            this.statusLbl.Size = new System.Drawing.Size(118, 17);
            this.statusLbl.Text = "toolStripStatusLabel1";
            // 
            // filesBar
            // 
            this.filesBar.Name = "filesBar";
            this.filesBar.Size = new System.Drawing.Size(100, 16);
            // 
            // dayCountU
            // 
            this.dayCountU.AutoSize = true;
            this.dayCountU.Location = new System.Drawing.Point(175, 34);
            this.dayCountU.Name = "dayCountU";
            this.dayCountU.Size = new System.Drawing.Size(0, 13);
            this.dayCountU.TabIndex = 14;
            // 
            // MainForm
            // 
            this.AcceptButton = this.execBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 662);
            this.Controls.Add(this.dayCountU);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.edate);
            this.Controls.Add(this.sdate);
            this.Controls.Add(this.dayCount);
            this.Controls.Add(this.toExcel);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.execBtn);
            this.Controls.Add(this.menuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new System.Drawing.Size(877, 508);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Свод по автотранспорту облпо";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.inLineGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inNariadGridView)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
