/*
 * Fetches the prior-year account chart: BDBox turns the caller's Hashtable into a request, and
 * BizProc decodes the returned bytes and keeps the ITEM table for GetAddtionState. A failed reply
 * sets errcode, errmsg and rtnstate and returns early, so the table keeps its last value, which is
 * null on a new instance.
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
    /// 获取程序所定义的往年会计科目(包含科目编码、名称等信息)
    /// </summary>
    public class GetYqndKmdyPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the ITEM table of the prior-year account chart reply, code PRIVELIX_KMDY_04.
        /// </summary>
        DataTable dtKmdy;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            // Request and reply share PRIVELIX_KMDY_04, so change both together.
            return PacketHelper.GenPacket("PRIVELIX_KMDY_04", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_KMDY_04", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            // A reply without a table named ITEM makes this null, since the collection's string
            // indexer returns null for unknown names.
            dtKmdy = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtKmdy;
        }
    }
}
