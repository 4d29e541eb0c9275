/*
 * Fetches the voucher-to-staff mapping list: BDBox sends the caller's Hashtable as a request, and
 * BizProc decodes the reply under the same code and keeps its ITEM table for GetAddtionState. A
 * failure fills errcode, errmsg and rtnstate and returns without touching the table, which is null
 * until a call succeeds.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper.IBatisNet;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.UnionModification
{
    /// <summary>
    /// 获取凭证人员对照列表
    /// </summary>
    public class GetPapersPersonsPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds only the ITEM table of the voucher staff mapping reply, PRIVELIX_YJQM_01.
        /// </summary>
        DataTable dtPzbc;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_YJQM_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_YJQM_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            // The table is looked up by name, so a reply with no ITEM table sets dtPzbc to null.
            dtPzbc = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtPzbc;
        }
    }
}
