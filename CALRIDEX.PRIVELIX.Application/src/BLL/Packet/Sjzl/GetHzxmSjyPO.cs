/*
 * Fetches the prior period's data: BDBox packs the caller's Hashtable as a request, and BizProc
 * decodes the reply and keeps only its ITEM table for GetAddtionState. On failure the inherited
 * errcode, errmsg and rtnstate are set and the table is left unchanged.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sjzl
{
    /// <summary>
    /// 获取在上次所属期资料
    /// </summary>
    public class GetHzxmSjyPO : DefaultSubPackBO, IGetStateEntend
    {
        DataTable dtHzsj;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }

            // Request and reply both use PRIVELIX_HZXMQS_01.
            return PacketHelper.GenPacket("PRIVELIX_HZXMQS_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_HZXMQS_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            // DataTableCollection returns null for a missing name, so a successful reply without
            // an ITEM table sets dtHzsj to null.
            dtHzsj = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtHzsj;
        }
    }
}
