/*
 * Requests the function menu for the logged-in user and the fixed product code CP02009 through
 * PRIVELIX_XT_02.
 */
using System;
using System.Collections;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    public static class FunctionMgr
    {
        /// <summary>
        /// 获取功能菜单
        /// </summary>
        /// <returns></returns>
        public static ReturnValue<DataSet> GetFunctionList()
        {
            // AppContext.CurrentUser must already have been set by UserMgr.Login before UserID can
            // be read here.
            Hashtable htParam = new Hashtable()
            {
                {"USERBM",AppContext.CurrentUser.UserID},
                {"CPBM","CP02009"}
            };
            return Utils.SendPacket<DataSet>("PRIVELIX_XT_02", htParam);
        }
    }
}
