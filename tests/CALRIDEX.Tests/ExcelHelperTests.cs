using System;
using System.Data;
using System.IO;
using System.Linq;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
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

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                ExcelHelper.Export(source, file);
                DataTable imported = new ExcelHelper(file).GetDataTableFromExcel(1);

                Assert.Equal(new[] { "KMDM", "KMMC", "JE", "SFMJ" }, imported.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "1001", "库存现金", "1234.5", "True" }, imported.Rows[0].ItemArray.Select(v => v.ToString()));
                Assert.Equal(new[] { "2202", "应付账款", "-20", "False" }, imported.Rows[1].ItemArray.Select(v => v.ToString()));
                Assert.Equal(2, imported.Rows.Count);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
