using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIVELIX.Application.Common;

namespace CALRIDEX.Examples.CellControlExample
{
    /// <summary>
    /// Opens one report of app.db in the report control as the form screen does: a form
    /// definition for the report code, the template and its formula notes from app.db, and the
    /// saved cells, which the save button writes back to a file beside the program.
    /// Usage: CellControlExample.exe REPORTCODE [TITLE] [--print]
    /// With --print the cells are written to the console and the window closes at once.
    /// </summary>
    internal static class Program
    {
        private static string reportCode;

        [STAThread]
        private static int Main(string[] args)
        {
            List<string> rest = args.Where(a => a != "--print").ToList();
            if (rest.Count == 0)
            {
                Console.Error.WriteLine("usage: CellControlExample.exe REPORTCODE [TITLE] [--print]");
                return 2;
            }
            reportCode = rest[0];
            DeclarationForm form = DeclarationService.CreateDeclarationFormInstance(reportCode);
            form.BbDm = reportCode;
            form.BbzlDm = reportCode;
            form.Title = rest.Count > 1 ? rest[1] : reportCode;
            form.CanAddRow = true;
            form.SaveServicesId = "LOCAL";
            form.ShowBtnTq = "N";

            CellControl cellControl = new CellControl(DB.Default);
            cellControl.OnOpenForm += OpenForm;
            cellControl.OnShuaXin += OpenForm;
            cellControl.OnBaoCunShuJu += SaveForm;
            cellControl.InitForm(form);
            cellControl.Dock = DockStyle.Fill;

            Form window = new Form();
            window.Text = form.Title;
            window.Size = new System.Drawing.Size(900, 600);
            window.Controls.Add(cellControl);
            if (args.Contains("--print"))
            {
                window.Shown += (s, e) =>
                {
                    Print(cellControl.GetCell().cell);
                    window.Close();
                };
            }
            Application.Run(window);
            return 0;
        }

        private static string SavedFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reportCode + ".cells.txt"); }
        }

        /// <summary>
        /// Template, formula notes and saved cells into the grid.
        /// </summary>
        private static void OpenForm(object sender, CellControlEventArgs e)
        {
            CellControl control = (CellControl)sender;
            ValidCell cell = e.cell;
            control.FormulaMemoTable = DB.Default.QueryForDataTable("getFormulaMemo", reportCode);
            FtbUsModalReport report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", reportCode).FirstOrDefault();
            if (report == null)
            {
                throw new InvalidOperationException("no template for report " + reportCode + " in app.db");
            }
            cell.ReadFromBuffer(report.CReportBlob);
            cell.report = report;
            cell.cellDatas = ReadSaved();
            // No project is open here, and the cell functions read the open project: formulas are not calculated.
            control.EnableFormulaCalc(false);
            cell.OpenReport(reportCode);
        }

        /// <summary>
        /// Saved cells, one a line: row, column, flag and value separated by tabs.
        /// </summary>
        private static FtclCellData[] ReadSaved()
        {
            if (!File.Exists(SavedFile))
            {
                return null;
            }
            return File.ReadAllLines(SavedFile, Encoding.UTF8)
                .Select(l => l.Split(new[] { '\t' }, 4))
                .Where(p => p.Length == 4)
                .Select(p => new FtclCellData
                {
                    CRepCode = reportCode,
                    IRow = int.Parse(p[0], CultureInfo.InvariantCulture),
                    ICol = int.Parse(p[1], CultureInfo.InvariantCulture),
                    CFlag = p[2].Length == 0 ? null : p[2],
                    CValue = p[3]
                }).ToArray();
        }

        private static void SaveForm(object sender, CellControlEventArgs e)
        {
            e.cell.SaveEdit();
            bool isChange;
            FtclCellData[] datas = e.cell.GetCurrentReporSaveData(out isChange);
            File.WriteAllLines(SavedFile, datas.Select(d => d.IRow + "\t" + d.ICol + "\t" + d.CFlag + "\t" + d.CValue), Encoding.UTF8);
            e.cell.Changed = false;
            MessageBox.Show(isChange ? "Saved." : "Saved (no change).", reportCode);
        }

        private static void Print(ValidCell cell)
        {
            Console.WriteLine("{0} {1}: {2} rows x {3} columns", cell.ReportCode, cell.ReportName, cell.GetRows(0), cell.GetCols(0));
            for (int r = 0; r < cell.GetRows(0); r++)
            {
                List<string> parts = new List<string>();
                for (int c = 0; c < cell.GetCols(0); c++)
                {
                    string v = cell.GetCellString(c, r, 0);
                    if (v.Length > 0)
                    {
                        parts.Add(string.Format(CultureInfo.InvariantCulture, "({0},{1})={2}", c, r, v));
                    }
                }
                if (parts.Count > 0)
                {
                    Console.WriteLine(string.Join("  ", parts));
                }
            }
        }
    }
}
