// Stand-in for the spreadsheet ActiveX control (AxCELL50Lib): Excel export through NPOI and
// printing through a WinForms PrintDocument.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace AxCELL50Lib
{
    public partial class AxCell
    {
        private string printerName;
        private int printRow;

        /// <summary>Picture drawn at the top right of every printed page, when the file exists.</summary>
        public string JymImageFile { get; set; }

        /// <summary>
        /// Writes the sheet (0) or all sheets (-1; there is only one) to an .xls file: numbers as
        /// numbers, everything else as text, with the column widths and row heights. Returns 1, or
        /// 0 when the file cannot be written.
        /// </summary>
        public int ExportExcelFileEx(string fileName, int sheetIndex)
        {
            try
            {
                HSSFWorkbook book = new HSSFWorkbook();
                ISheet xs = book.CreateSheet(string.IsNullOrEmpty(sheet.Name) ? "Sheet1" : sheet.Name);
                for (int col = 0; col < sheet.ColCount; col++)
                {
                    xs.SetColumnWidth(col, Math.Min(255 * 256, sheet.ColWidths[col] * 256 / 7));
                }
                for (int r = 0; r < sheet.Rows.Count; r++)
                {
                    IRow xr = xs.CreateRow(r);
                    xr.HeightInPoints = sheet.Rows[r].Height * 0.75f;
                    for (int col = 0; col < sheet.ColCount; col++)
                    {
                        SheetCell c = sheet.Rows[r].Cells[col];
                        if (c.Number.HasValue)
                        {
                            xr.CreateCell(col, CellType.Numeric).SetCellValue(c.Number.Value);
                        }
                        else if (!string.IsNullOrEmpty(c.Text))
                        {
                            xr.CreateCell(col, CellType.String).SetCellValue(c.Text);
                        }
                    }
                }
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    book.Write(fs);
                }
                return 1;
            }
            catch (IOException)
            {
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
        }

        public void SetPrinter(string name)
        {
            printerName = name;
        }

        /// <summary>
        /// Prints the sheet on the chosen printer (mode 0) or after the print dialog (mode 1).
        /// Where no printer is installed nothing is printed and 0 is returned.
        /// </summary>
        public int PrintSheet(int mode, int sheetIndex)
        {
            CommitEdit();
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                return 0;
            }
            using (PrintDocument doc = new PrintDocument())
            {
                doc.DocumentName = string.IsNullOrEmpty(sheet.Name) ? "Sheet1" : sheet.Name;
                if (!string.IsNullOrEmpty(printerName))
                {
                    doc.PrinterSettings.PrinterName = printerName;
                }
                if (mode == 1)
                {
                    using (PrintDialog dlg = new PrintDialog())
                    {
                        dlg.Document = doc;
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                        {
                            return 0;
                        }
                    }
                }
                if (!doc.PrinterSettings.IsValid)
                {
                    return 0;
                }
                printRow = 0;
                doc.PrintPage += PrintPage;
                doc.Print();
            }
            return 1;
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle m = e.MarginBounds;
            int top = m.Top;
            if (!string.IsNullOrEmpty(JymImageFile) && File.Exists(JymImageFile))
            {
                using (Image img = Image.FromFile(JymImageFile))
                {
                    e.Graphics.DrawImage(img, m.Right - img.Width, m.Top);
                    top += img.Height;
                }
            }
            int end = printRow;
            int h = 0;
            while (end < sheet.Rows.Count && (h + sheet.Rows[end].Height <= m.Bottom - top || end == printRow))
            {
                h += sheet.Rows[end].Height;
                end++;
            }
            DrawSheet(e.Graphics, m.Left, top, printRow, end, false);
            printRow = end;
            e.HasMorePages = printRow < sheet.Rows.Count;
        }
    }
}
