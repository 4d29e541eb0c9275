/*
 * Runs ExcelHelper and NPOI through the .xls format. One test exports a typed DataTable to a
 * temporary file and reads it back. Another fills the shipped voucher check template twice, once
 * with two lines and once with one, and checks where the header, lines and footer labels land. The
 * last writes a sheet with a title row, a gap row and an untitled column, then reads it back.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using NPOI.HSSF.UserModel;
using Xunit;

namespace CALRIDEX.Tests
{
    public class ExcelHelperTests
    {
        [Fact]
        public void ExportThenImportGivesTheSameRows()
        {
            DataTable source = new DataTable();
            source.Columns.Add("KMDM", typeof(string));
            source.Columns.Add("KMMC", typeof(string));
            source.Columns.Add("JE", typeof(double));
            source.Columns.Add("SFMJ", typeof(bool));
            source.Rows.Add("1001", "库存现金", 1234.5, true);
            source.Rows.Add("2202", "应付账款", -20d, false);

            // A fresh random name keeps leftovers from an earlier failed run from colliding with
            // this file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                ExcelHelper.Export(source, file);
                DataTable imported = new ExcelHelper(file).GetDataTableFromExcel(1);

                Assert.Equal(new[] { "KMDM", "KMMC", "JE", "SFMJ" }, imported.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // Values are compared as text, so the check holds whether the import types its
                // columns or not: 1234.5 gives "1234.5", true gives "True" and -20d gives "-20".
                Assert.Equal(new[] { "1001", "库存现金", "1234.5", "True" }, imported.Rows[0].ItemArray.Select(v => v.ToString()));
                Assert.Equal(new[] { "2202", "应付账款", "-20", "False" }, imported.Rows[1].ItemArray.Select(v => v.ToString()));
                // Two rows means the header line was taken as column names, not as data.
                Assert.Equal(2, imported.Rows.Count);
            }
            finally
            {
                // The finally block removes the file even when an assertion above fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void TheVoucherCheckPaperIsFilledIntoTheShippedTemplate()
        {
            // Table makes every column a string, so the HDNR flags are the texts "True" and
            // "False".
            DataTable lines = LedgerData.Table("RQ,PZH,KMMC,DFKM,JFJE,DFJE,SSJE,NSTZJE,HDNR_1,HDNR_2,HDNR_3,HDNR_4,HDNR_5,HDNR_6,HDNR_7,BZ",
                new object[] { "2024-01-05", "记-1", "现金", "银行存款", "500", "0", "500", "0", "True", "False", "False", "False", "False", "False", "False", "" },
                new object[] { "2024-02-10", "记-1", "应收款项", "主营业务收入", "2000", "0", "2000", "0", "False", "False", "False", "False", "False", "False", "True", "已核" });
            var header = new Hashtable { { "BSHDWMC", "甲公司" }, { "SSSQ", "2024-01-01至2024-12-31" }, { "BZR", "张三" }, { "BZRQ", "2025-03-01" },
                { "FHR", "李四" }, { "FHRQ", "2025-03-02" }, { "HDNRSM", "说明" }, { "SHJL", "结论" }, { "DBFSXCL", "处理" }, { "DGMC", "货币资金" } };
            // As PzjcViewModel.PrintForm exports it: the template beside the program, data from row 7.
            Func<DataTable, Func<int, int, string>> export = table =>
            {
                // Each call reopens the template, so the second export starts from the unfilled
                // sheet rather than from the first run's result.
                HSSFWorkbook book = ExcelHelper.NPOIOpenExcel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "excel", "PZJCTemplate.xls"));
                HSSFSheet sheet = (HSSFSheet)book.GetSheetAt(book.ActiveSheetIndex);
                // Inserts Rows.Count - 1 rows at index 7, copying row 6. With two lines one row is
                // inserted, so the footer labels move down by one.
                ExcelHelper.MyInsertRow(sheet, 7, table.Rows.Count - 1, (HSSFRow)sheet.GetRow(6), table, header);
                // Returns a reader over the filled sheet that takes zero-based row and column
                // indexes.
                return (r, c) => sheet.GetRow(r).GetCell(c).StringCellValue;
            };

            Func<int, int, string> cell = export(lines);
            // The title cell is the DGMC value followed by a fixed suffix.
            Assert.Equal(new[] { "货币资金——凭证检查表", "甲公司", "2024-01-01至2024-12-31", "李四", "2025-03-02" }, new[] { cell(0, 0), cell(1, 2), cell(2, 2), cell(3, 7), cell(3, 15) });
            // A "True" flag shows as a check mark and a "False" flag leaves the cell empty. HDNR_n
            // lands in column 7 + n, so HDNR_1 goes to column 8 and HDNR_7 to column 14.
            Assert.Equal(new[] { "2024-01-05", "√", "", "应收款项", "√", "已核" }, new[] { cell(6, 0), cell(6, 8), cell(7, 8), cell(7, 2), cell(7, 14), cell(7, 15) });
            Assert.Equal(new[] { "核对内容说明", "说明", "审核结论", "结论", "对不符事项的处理", "处理" }, new[] { cell(8, 0), cell(8, 2), cell(11, 0), cell(11, 2), cell(14, 0), cell(14, 2) });

            // One voucher inserts no row: the row under it keeps its label.
            lines.Rows.RemoveAt(1);
            cell = export(lines);
            // With one line, 1 - 1 = 0 rows are inserted, so the labels sit at rows 7, 10 and 13,
            // each one above the two-line case.
            Assert.Equal(new[] { "2024-01-05", "核对内容说明", "说明", "审核结论", "结论", "对不符事项的处理", "处理" }, new[] { cell(6, 0), cell(7, 0), cell(7, 2), cell(10, 0), cell(10, 2), cell(13, 0), cell(13, 2) });
        }

        [Fact]
        public void ALedgerSheetWithAnEmptyLineAndAnUntitledColumnIsRead()
        {
            // As ZtExcelDzViewModel.ImpZt reads another format's ledger: a title, the header in the
            // second row (its third column untitled), an empty line between the vouchers.
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("序时账");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("序时账");
            // The header row is the second row, and column 2 gets no title.
            var headerRow = sheet.CreateRow(1);
            foreach (var title in new[] { Tuple.Create(0, "日期"), Tuple.Create(1, "凭证号"), Tuple.Create(3, "借方") })
                headerRow.CreateCell(title.Item1).SetCellValue(title.Item2);
            // Only rows 2 and 4 are created, which leaves row 3 as the empty line.
            foreach (int r in new[] { 2, 4 })
            {
                var row = sheet.CreateRow(r);
                row.CreateCell(0).SetCellValue("2024-01-0" + r);
                row.CreateCell(1).SetCellValue("记-" + r);
                row.CreateCell(2).SetCellValue("说明");
                row.CreateCell(3).SetCellValue(100 * r);
            }
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                using (var stream = File.Create(file)) book.Write(stream);
                DataTable imported = new ExcelHelper(file).ExportExcelToDataTable();

                // The header comes from the second row, not from the title. The untitled column
                // gets a generated name built from its index, 2.
                Assert.Equal(new[] { "日期", "凭证号", "无列头2", "借方" }, imported.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // The absent row 3 produces no record, and the numeric cells 200 and 400 are read
                // back as that text.
                Assert.Equal(new[] { "记-2|200", "记-4|400" }, imported.Rows.Cast<DataRow>().Select(r => r["凭证号"] + "|" + r["借方"]));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
