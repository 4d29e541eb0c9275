/*
 * Fetches voucher check data: BDBox packs the caller's Hashtable as a PRIVELIX_PZJCB_01 request,
 * and BizProc decodes the reply bytes. A successful reply's DataSet is held in ds and handed out
 * whole by GetAddtionState; a failed one sets the inherited error fields instead.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Pzjc
{
    /// <summary>
    /// 获取凭证检查
    /// </summary>
   public class GetPzjcPO: DefaultSubPackBO, IGetStateEntend
   {   
        /// <summary>
        /// Null until a successful BizProc. A failed call does not clear it, so a reused instance
        /// may still return an earlier result.
        /// </summary>
        DataSet ds;
        /// <summary>
        /// Request code PRIVELIX_PZJCB_01 must match the code used to decode the reply in BizProc.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_PZJCB_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_PZJCB_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            ds = ret.Data;
        }
        public object GetAddtionState()
        {
            return ds;
        }
    }
}
