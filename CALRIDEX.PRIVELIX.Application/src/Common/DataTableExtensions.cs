using System.Data;

namespace CALRIDEX.PRIVELIX
{
    /// <summary>
    /// DataTable 扩展方法. Code under the CALRIDEX.PRIVELIX namespaces finds this AsDataView before
    /// the one of System.Data.DataSetExtensions, which Mono does not implement.
    /// </summary>
    public static class DataTableExtensions
    {
        /// <summary>
        /// A new view of all rows of the table, in table order.
        /// </summary>
        public static DataView AsDataView(this DataTable table)
        {
            return new DataView(table);
        }
    }
}
