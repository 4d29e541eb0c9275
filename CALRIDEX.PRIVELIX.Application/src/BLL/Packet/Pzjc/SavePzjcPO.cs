/*
 * Saves voucher check data by sending the caller's Hashtable as a PRIVELIX_PZJCB_02 request and
 * checking the reply under the same code. Nothing is read from a successful reply; a failure
 * copies the server's code and message into errcode and errmsg and sets rtnstate to false.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Pzjc
{
    /// <summary>
    /// 保存凭证检查
    /// </summary>
    public class SavePzjcPO:DefaultSubPackBO
    {
        /// <summary>
        /// Saves a voucher check under PRIVELIX_PZJCB_02. A param that is not a Hashtable throws.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_PZJCB_02", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // A bizdata that is not a byte array throws InvalidCastException here.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_PZJCB_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
