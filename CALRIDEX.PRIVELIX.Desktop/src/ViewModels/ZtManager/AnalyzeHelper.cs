using System;
using System.Data;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    /// <summary>
    /// 导入字段对照的辅助表达式（JZ_DRDZ.FZBDS）计算
    /// </summary>
    public static class AnalyzeHelper
    {
        /// <summary>
        /// 按辅助表达式计算导入数据第 row 行的字段值。表达式用 DataColumn.Expression 的语法，
        /// 以导入数据的列名引用各列，例如 IIF([借方金额] &lt;&gt; 0, 'J', 'D')；表达式为空时返回 DBNull
        /// </summary>
        /// <param name="fzbds">辅助表达式</param>
        /// <param name="dt">导入数据</param>
        /// <param name="row">行号，从0开始</param>
        public static object FormatFzbds(string fzbds, DataTable dt, int row)
        {
            if (string.IsNullOrWhiteSpace(fzbds))
            {
                return DBNull.Value;
            }
            var column = new DataColumn("FZBDS_" + Guid.NewGuid().ToString("N"), typeof(object), fzbds);
            dt.Columns.Add(column);
            try
            {
                return dt.Rows[row][column];
            }
            finally
            {
                dt.Columns.Remove(column);
            }
        }
    }
}
