/*
 * Drives a report over a folder of .xml files in four steps. The importer dialog supplies the
 * folder. execBtn turns each file into a Filial, adds them into a total and fills two grids.
 * toExcel writes the same rows to two worksheets through Excel interop and remembers the output
 * path in the registry. Closing the form quits Excel and can delete the imported folder. The order
 * is enforced by enabling controls: execBtn only after an import and toExcel only after a run,
 * because export reads the shared fields fil and total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Web;
using Microsoft.Win32;
using Microsoft.Office.Interop;

namespace OtchotWialon
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Root of HKEY_CURRENT_USER, kept for the whole session so export and parameter deletion
        /// can open subkeys under it.
        /// </summary>
        private RegistryKey currUser;
        /// <summary>
        /// Reused for different registry keys in turn; each use closes it again, so it never stays
        /// open between handlers.
        /// </summary>
        private RegistryKey wialon;
        /// <summary>
        /// Set only when the importer returned a folder; it decides whether closing the form offers
        /// to delete that folder.
        /// </summary>
        private bool loadfr;

        /// <summary>
        /// Created on the first export and reused by later exports, then quit in
        /// MainForm_FormClosing.
        /// </summary>
        Microsoft.Office.Interop.Excel.Application xls;
        /// <summary>
        /// Sum of all parsed files from the last completed run; export reads its Sdate, Edate and
        /// Day, so it is null until execBtn has finished once.
        /// </summary>
        Filial total;
        /// <summary>
        /// Last completed result, with the total as its final element; export writes rows in this
        /// order and styles the last row as the total.
        /// </summary>
        List<Filial> fil;

        public MainForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets properties on controls that exist
            // only from then on.
            RegInit();
        }

        /// <summary>
        /// Puts the UI into its starting state: processing, the File menu and export are off until
        /// an import and a run turn them on. It also restores the save dialog from the SaveFile
        /// value that toExcel writes. It is called at startup and again after the stored parameters
        /// are deleted.
        /// </summary>
        private void RegInit()
        {
            statusLbl.Text = "Выберите действие";
            execBtn.Enabled = false;
            FileToolStripMenuItem.Enabled = false;
            toExcel.Enabled = false;
            showWarn.Visible = true;
            filesBar.Visible = false;
            PathToFolderToolStripMenuItem.Checked = false;
            currUser = Registry.CurrentUser;
            wialon = currUser.OpenSubKey(@"Software\WialonVC");
            if (wialon != null)
            {
                if (wialon.GetValue("SaveFile") != null)
                {
                    // Splits the stored full path into folder and name, e.g. D:\out\r.xlsx gives
                    // InitialDirectory D:\out and FileName r.xlsx.
                    FileInfo fInfo = new FileInfo(wialon.GetValue("SaveFile").ToString());
                    SaveExcelFile.InitialDirectory = fInfo.DirectoryName;
                    SaveExcelFile.FileName = fInfo.Name;
                }
                wialon.Close();
            }
        }

        private void PathToFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {           
        }


        private void execBtn_Click(object sender, EventArgs e)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(PathToFolder.SelectedPath);
            // The folder must exist and hold at least one file; anything else goes to the error
            // branch without touching the earlier results.
            if (dirInfo.Exists && dirInfo.GetFiles().Length != 0)
            {
                // Built apart and kept only once complete, so a run stopped with Cancel leaves the
                // last result, which the grids still show, for the export.
                List<Filial> fil = new List<Filial>();
                FileInfo[] files = dirInfo.GetFiles();
                filesBar.Visible = true;
                filesBar.Value = 0;
                // Maximum counts every file, but Value moves only on .xml files, to i + 1; with
                // three files and a skipped second one the bar goes 1, then 3.
                filesBar.Maximum = files.Length;
                for (int i = 0; i < files.Length; i++)
                {
                    // The extension test is exact and case-sensitive, so a file ending in ".XML"
                    // takes the warning branch.
                    if (files[i].Exists && files[i].Extension == ".xml")
                    {
                        try
                        {
                            // A file whose processing throws is reported and left out of the list,
                            // and the loop goes on, so the totals cover only files that parsed.
                            Filial f = new Filial();
                            f.Start(files[i].FullName);
                            fil.Add(f);
                        }
                        catch
                        {
                            MessageBox.Show("Ошибка обработки файла: " + files[i].Name,
                                "Неправильный файл?", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        filesBar.Value = i + 1;
                    }
                    else
                    {
                        DialogResult answer = MessageBox.Show("Не удалось распознать файл или он отсутствует!\n" + files[i].Name
                            + "\nПродолжить работу программы?", "Предупреждение!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        // Yes skips this file and continues. Cancel leaves the previous fil, total
                        // and grids as they were. No ends the application.
                        if (answer == System.Windows.Forms.DialogResult.Cancel)
                            return;
                        else if (answer == System.Windows.Forms.DialogResult.No)
                        {
                            // Exit does not end this handler by itself; the return keeps the loop
                            // from moving on to further files.
                            Application.Exit();
                            return;
                        }

                    }
                }

                // A fresh total each run, built with Filial's + operator, so repeated runs never
                // add into an earlier sum.
                total = new Filial();
                inLineGridView.Rows.Clear();
                inNariadGridView.Rows.Clear();
                foreach (var f in fil)
                {
                    total += f;
                    inLineGridView.Rows.Add(f.Data);
                    inNariadGridView.Rows.Add(f.Data1);
                }
                // Set after summing, so this label, not a file's name, ends up in the total row.
                total.Name = "Итого";

                dayCountU.Text = total.Day.ToString();
                sdate.Text = total.Sdate;
                edate.Text = total.Edate;

                // The total is appended only after the per-file rows reach the grids, and the list
                // is published only here, at the end of a full run.
                fil.Add(total);
                this.fil = fil;
                inLineGridView.Rows.Add(total.Data);
                // AllowUserToAddRows is false, so there is no placeholder new row and Count - 1 is
                // the total row just added.
                inLineGridView.Rows[inLineGridView.Rows.Count - 1].DefaultCellStyle.BackColor = Color.Yellow;
                // Index 6 is the seventh column, the line-exit coefficient over all vehicles.
                inLineGridView.Columns[6].DefaultCellStyle.BackColor = Color.LightCyan;

                inNariadGridView.Rows.Add(total.Data1);
                // Uses inLineGridView's count to index inNariadGridView; both grids got one row
                // per parsed file plus the total, so the index is the same.
                inNariadGridView.Rows[inLineGridView.Rows.Count - 1].DefaultCellStyle.BackColor = Color.Yellow;
                // The headers carry the day count, e.g. total.Day = 30 gives "за 30 дней, часов".
                Column15.HeaderText = "Среднее время нахождения на линии на 1 автомобиль за " + total.Day + " дней, часов";
                Column17.HeaderText = "Среднее время нахождения в движении 1 автомобиля за " + total.Day + " дней, часов";
                toExcel.Enabled = true;
                statusLbl.Text = "Обработка завершена";
                filesBar.Visible = false;
                showWarn.Visible = false;
            }

            else
            {
                MessageBox.Show("Не найден начальный каталог\n" + PathToFolder.SelectedPath + ",\n либо отсутствуют файлы!", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                statusLbl.Text = "Произошла ошибка";
                return;
            }
        }

        /// <summary>
        /// Builds a workbook with two sheets matching the two grids, from fil and total as the last
        /// run left them, and saves it to the chosen path.
        /// </summary>
        private void toExcel_Click(object sender, EventArgs e)
        {
            if (SaveExcelFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    statusLbl.Text = "Запуск Excel";
                    if (xls == null)
                        xls = new Microsoft.Office.Interop.Excel.Application();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    MessageBox.Show("Не удалось создать процесс Excel!\nКод ошибки: " + ex.ErrorCode,
                        "Критическая ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    statusLbl.Text = "Для работы программы необходим Microsoft Office Excel 2010 и выше";
                    return;
                }

                // The path is stored before the workbook is written, so it is restored at the next
                // start even if saving fails.
                wialon = currUser.CreateSubKey(@"Software\WialonVC");
                wialon.SetValue("SaveFile", SaveExcelFile.FileName);
                wialon.Close();
                statusLbl.Text = "Сохранение файла в: " + SaveExcelFile.FileName;
                // Repaints the form now so the status text shows while the COM calls below keep
                // the UI thread busy.
                this.Update();

                try
                {
                    statusLbl.Text = "Запуск Excel";
                    if (xls == null)
                        xls = new Microsoft.Office.Interop.Excel.Application();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    MessageBox.Show("Не удалось создать процесс Excel!\nКод ошибки: " + ex.ErrorCode, "Критическая ошибка",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    statusLbl.Text = "Для работы программы необходим Microsoft Office Excel 2010 и выше";
                    return;
                }

                // A new workbook with one worksheet; it is closed on every path below, so the
                // Excel instance in xls is left with no open workbooks.
                Microsoft.Office.Interop.Excel.Workbook wb = xls.Workbooks.Add(Microsoft.Office.Interop.Excel.XlSheetType.xlWorksheet);
                try
                {
                    Microsoft.Office.Interop.Excel.Worksheet WBsheet = (Microsoft.Office.Interop.Excel.Worksheet)wb.ActiveSheet;
                    WBsheet.Name = "Выход на линию";
                    // Row 1 holds the title, merged across A:H to span the eight data columns.
                    WBsheet.Cells[1, 1] = String.Format("Анализ отдельных показателей эффективности использования транспорта организациями потребительской кооперации за период с {0} по {1}",
                        total.Sdate, total.Edate);
                    Microsoft.Office.Interop.Excel.Range rng;
                    rng = WBsheet.get_Range("A1:H1", Type.Missing);
                    rng.Merge(Type.Missing);
                    rng.Font.Size = 18;
                    rng.Font.Bold = true;

                    rng = WBsheet.get_Range("A:H", Type.Missing);
                    rng.WrapText = true;
                    rng.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    rng.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    WBsheet.get_Range("A1", Type.Missing).ColumnWidth = 29;
                    WBsheet.get_Range("B1:H1", Type.Missing).ColumnWidth = 14;
                    WBsheet.get_Range("A1:H1", Type.Missing).RowHeight = 49;
                    // ColorIndex 15 is the grey fill used for header rows and the total row on
                    // both sheets.
                    WBsheet.get_Range("A2:H2", Type.Missing).Interior.ColorIndex = 15;

                    WBsheet.Cells[2, 1] = "Филиал";
                    WBsheet.Cells[2, 2] = "Кол-во автотранспорта в системе, ед.";
                    WBsheet.Cells[2, 3] = "Кол-во автотранспорта которые не выходили на линию весь анализируемый период, ед.";
                    WBsheet.Cells[2, 4] = "Процент незадействованного транспорта";
                    WBsheet.Cells[2, 5] = "Общее кол-во автомобиле-дней в работе";
                    WBsheet.Cells[2, 6] = "Общее кол-во автомобиле-дней нахождения транспорта в организации";
                    WBsheet.Cells[2, 7] = "Коэфициент выхода на линию по всем автомобилям";
                    WBsheet.Cells[2, 8] = "Коэфициент выхода на линию по задействованным автомобилям";

                    // The last used row here is the header row 2, so data starts at row 3; with 4
                    // files plus the total, rows 3 to 7 are filled, and row 7 gets borders to A7
                    // and bold grey styling.
                    int i = WBsheet.Rows.SpecialCells(
                                    Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row;
                    // Each Data array fills one row from column A, so its length has to match the
                    // eight headed columns for the borders and styling to line up.
                    for (int j = 0; j < fil.Count; j++)
                        for (int z = 0; z < fil[j].Data.Length; z++)
                            WBsheet.Cells[j + i + 1, z + 1] = fil[j].Data[z];

                    WBsheet.get_Range("A1:H" + (fil.Count + i), Type.Missing).Borders.LineStyle =
                        Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;

                    WBsheet.get_Range(string.Format("A{0}:H{0}", fil.Count + i), Type.Missing).Interior.ColorIndex = 15;
                    WBsheet.get_Range(string.Format("A{0}:H{0}", fil.Count + i), Type.Missing).Font.Bold = true;
                    WBsheet.PageSetup.Zoom = false;
                    WBsheet.PageSetup.FitToPagesWide = 1;
                    WBsheet.PageSetup.Orientation = Microsoft.Office.Interop.Excel.XlPageOrientation.xlLandscape;

                    // Adding after the active sheet makes the new sheet active, which the next
                    // line depends on.
                    wb.Worksheets.Add(Type.Missing, wb.ActiveSheet, Type.Missing, Type.Missing);
                    WBsheet = (Microsoft.Office.Interop.Excel.Worksheet)wb.ActiveSheet;
                    WBsheet.Name = "В наряде";
                    WBsheet.Cells[1, 1] = String.Format("Анализ отдельных показателей эффективности использования транспорта организациями потребительской кооперации (без учета автомагазинов) за период с {0} по {1}",
                        total.Sdate, total.Edate);
                    rng = WBsheet.get_Range("A1:J1", Type.Missing);
                    rng.Merge(Type.Missing);
                    rng.Font.Size = 18;
                    rng.Font.Bold = true;

                    rng = WBsheet.get_Range("A:J", Type.Missing);
                    rng.WrapText = true;
                    rng.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    rng.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    WBsheet.get_Range("A1", Type.Missing).ColumnWidth = 29;
                    WBsheet.get_Range("B1:J1", Type.Missing).ColumnWidth = 14;
                    WBsheet.get_Range("A1:J1", Type.Missing).RowHeight = 49;
                    // This sheet has a two-row header: A to F are merged down rows 2 and 3, while
                    // G:H and I:J are merged across row 2, with the sub-labels in row 3.
                    WBsheet.get_Range("A2:J3", Type.Missing).Interior.ColorIndex = 15;
                    WBsheet.Range["G2:H2"].Merge(Type.Missing);
                    WBsheet.Range["I2:J2"].Merge(Type.Missing);

                    WBsheet.Range["A2:A3"].Merge(Type.Missing);
                    WBsheet.Range["B2:B3"].Merge(Type.Missing);
                    WBsheet.Range["C2:C3"].Merge(Type.Missing);
                    WBsheet.Range["D2:D3"].Merge(Type.Missing);
                    WBsheet.Range["E2:E3"].Merge(Type.Missing);
                    WBsheet.Range["F2:F3"].Merge(Type.Missing);

                    WBsheet.Cells[2, 7] = "Среднее время нахождения на линии на 1 автомобиль";
                    WBsheet.Cells[2, 9] = "Среднее время нахождения в движении 1 автомобиля";
                    WBsheet.Cells[3, 7] = string.Format("за {0} дней, часов", total.Day);
                    WBsheet.Cells[3, 8] = "в среднем в день, часов";
                    WBsheet.Cells[3, 9] = string.Format("за {0} дней, часов", total.Day);
                    WBsheet.Cells[3, 10] = "в среднем в день, часов";
                    WBsheet.Range["A2:J2"].RowHeight = 35;
                    WBsheet.Range["A3:J3"].RowHeight = 54;

                    WBsheet.Cells[2, 1] = "Филиал";
                    WBsheet.Cells[2, 2] = "Колличество автотранспорта в системе, ед.";
                    WBsheet.Cells[2, 3] = "Колличество автотранспорта которые выходили на линию, ед.";
                    WBsheet.Cells[2, 4] = "Общее время нахождения транспортных средств на линии, часов";
                    WBsheet.Cells[2, 5] = "Общее время нахождения транспортных средств в движении, часов";
                    WBsheet.Cells[2, 6] = "Коэффициент нахождения в движении";

                    // The two-row header makes the last used row 3, so data starts at row 4; 5
                    // entries fill rows 4 to 8.
                    i = WBsheet.Rows.SpecialCells(
                                    Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row;
                    for (int j = 0; j < fil.Count; j++)
                        for (int z = 0; z < fil[j].Data1.Length; z++)
                            WBsheet.Cells[j + i + 1, z + 1] = fil[j].Data1[z];

                    WBsheet.get_Range("A1:J" + (fil.Count + i), Type.Missing).Borders.LineStyle =
                        Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;

                    WBsheet.get_Range(string.Format("A{0}:J{0}", fil.Count + i), Type.Missing).Interior.ColorIndex = 15;
                    WBsheet.get_Range(string.Format("A{0}:J{0}", fil.Count + i), Type.Missing).Font.Bold = true;
                    WBsheet.PageSetup.Zoom = false;
                    WBsheet.PageSetup.FitToPagesWide = 1;
                    WBsheet.PageSetup.Orientation = Microsoft.Office.Interop.Excel.XlPageOrientation.xlLandscape;

                    // Any existing file is removed first, so SaveAs writes to a free path instead
                    // of meeting the old file.
                    if (File.Exists(SaveExcelFile.FileName))
                        File.Delete(SaveExcelFile.FileName);

                    // SaveAs on the sheet saves the whole workbook, both sheets included.
                    WBsheet.SaveAs(SaveExcelFile.FileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    wb.Close(Type.Missing, Type.Missing, Type.Missing);
                    statusLbl.Text = "Файл сохранен в: " + SaveExcelFile.FileName;
                    // Cleared after success so the next dialog starts empty; the registry still
                    // keeps the path for the next start.
                    SaveExcelFile.FileName = "";
                }
                catch (IOException ex)
                {
                    // An IO failure discards the workbook unsaved and keeps the program running
                    // for another try.
                    wb.Close(false, Type.Missing, Type.Missing);
                    MessageBox.Show(ex.Message, "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    statusLbl.Text = "Ошибка сохранения";
                }
                catch (Exception ex)
                {
                    // Any other failure is treated as an Excel installation problem and closes the
                    // application.
                    wb.Close(false, Type.Missing, Type.Missing);
                    MessageBox.Show("Несовместивмя версия Excel, либо\nнеправильно установлен MS Office\n" + ex.Message, "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
            }
        }
     
        /// <summary>
        /// Failures while quitting Excel are ignored so the form still closes; the folder prompt
        /// follows only when it came from the importer.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (xls != null)
                    xls.Quit();
            }
            catch { }
            if (loadfr) DelTemp();
        }

        /// <summary>
        /// Asks, then deletes the folder with everything in it. On an IOException it shows the
        /// message and retries while the user keeps answering Yes.
        /// </summary>
        private void DelTemp()
        {
            try
            {
                if (Directory.Exists(PathToFolder.SelectedPath))
                    if (MessageBox.Show("Удалить временные файлы?", "Вопрос", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.Yes)
                        Directory.Delete(PathToFolder.SelectedPath, true);
            }
            catch (IOException ex)
            {
                if (MessageBox.Show(ex.Message, "Ошибка удаления!", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                    DelTemp();
            }  
        }

        private void входToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Modal, so Dir is read only after the dialog closes; an empty Dir means nothing was
            // loaded and the current state is kept.
            WialonImporter wi = new WialonImporter();
            wi.ShowDialog();
            if (wi.Dir != "")
            {
                PathToFolder.SelectedPath = wi.Dir;
                loadfr = true;
                execBtn.Enabled = true;
                statusLbl.Text = "Файлы готовы для обработки";
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About ad = new About();
            ad.ShowDialog();
        }

        private void delparamsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // false means a missing key raises no error. The second key is opened or created, and
            // only this process's own .exe value is removed from it.
            currUser.DeleteSubKey(@"Software\WialonVC", false);
            wialon = currUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
            wialon.DeleteValue(System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe", false);
            wialon.Close();
            // Resets the UI, so processing and export must be reached again through an import and
            // a run.
            RegInit();
        }
    }
}
