/*
 * Copies one page of rows into a new table with the same columns but only that page's rows, so a
 * large result can be shown a page at a time.
 */
using System.Data;

namespace CALRIDEX.PRIVELIX.Desktop.ViewServices
{
    /// <summary>
    /// DataTable 分页
    /// </summary>
    public static class DataTablePageHelper
    {
        /// <summary>
        /// 取第 pageIndex 页（从1开始）的数据，返回与原表结构相同的新表。
        /// 例如 250 行、每页 100 行时，第3页为第 201..250 行
        /// </summary>
        /// <param name="dt">全部数据</param>
        /// <param name="pageIndex">页码，从1开始</param>
        /// <param name="pageSize">每页行数</param>
        public static DataTable GetPagedTable(DataTable dt, int pageIndex, int pageSize)
        {
            if (dt == null)
            {
                return null;
            }
            // Page numbers below 1 count as page 1, which keeps start from going negative.
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }
            // Clone copies only the columns and constraints, so the new table starts empty.
            DataTable paged = dt.Clone();
            int start = (pageIndex - 1) * pageSize;
            // End is capped at the row count. A page past the last row, or a page size of 0,
            // leaves start at or beyond end, so an empty table is returned.
            int end = System.Math.Min(start + pageSize, dt.Rows.Count);
            for (int i = start; i < end; i++)
            {
                paged.ImportRow(dt.Rows[i]);
            }
            return paged;
        }
    }
}
