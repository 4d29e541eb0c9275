using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;

namespace CALRIDEX.PRIVELIX.Application.BLL.FGK
{
    /// <summary>
    /// 法规库查询
    /// </summary>
    public static class FGKCXMgr
    {
        /// <summary>
        /// 法规列表 (ITEM: FGBM, BT, WH, FWRQ, FWDW, YXX, ZW ...)
        /// </summary>
        /// <param name="htPara">USERBM, SWSBM, TJLX (1 标题 2 全文 3 文号), TJ, PACKGENO, PACKGESIZE</param>
        public static ReturnValue<DataSet> GetFGKList(Hashtable htPara)
        {
            return Utils.SendPacket<DataSet>("PRIVELIX_FG_01", htPara);
        }

        /// <summary>
        /// 法规明细 (first row: BT, WH, FWRQ, FWDW, YXX, ZW)
        /// </summary>
        /// <param name="htPara">USERBM, FGBM</param>
        public static ReturnValue<DataTable> GetFGMX(Hashtable htPara)
        {
            return Utils.SendPacket<DataTable>("PRIVELIX_FG_02", htPara);
        }
    }
}
