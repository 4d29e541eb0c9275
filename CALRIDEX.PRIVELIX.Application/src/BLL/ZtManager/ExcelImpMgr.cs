/*
 * Looks up table-structure definition rows for a given type by running the getBzzd statement on
 * the Default database and returning its DataTable unchanged.
 */
using System.Data;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIRORIO.Core;
using System.Transactions;

namespace CALRIDEX.PRIVELIX.Application.BLL.ZtManager
{
    /// <summary>
    /// Excel导入管理器
    /// </summary>
    public static class ExcelImpMgr
    {
        /// <summary>
        /// 根据类型获取表结构定义数据
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DataTable GetBzzdByType(string type)
        {
            DataTable dt = null;
            dt=Default.QueryForDataTable("getBzzd",type);
            return dt;
        }
    }
}
