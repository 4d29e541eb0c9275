/*
 * Passes the caller's parameters to "getTZSHZB" through ZtDBHelper and returns the resulting
 * DataTable unchanged.
 */
using System.Data;
using System.Collections;
using static CALRIDEX.PRIVELIX.Application.Common.DB;

namespace CALRIDEX.PRIVELIX.Application.BLL.Zwtz
{
    public static class TzshzbMgr
    {

        public static DataTable GetTzshzb(Hashtable hs)
        {
            DataTable dtReturn = null;
            dtReturn = ZtDBHelper.QueryForDataTable("getTZSHZB", hs);
            return dtReturn;
        }
    }
}
