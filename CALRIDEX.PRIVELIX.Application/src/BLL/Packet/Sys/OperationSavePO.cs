/*
 * Saves entry and approval permission settings by sending the caller's Hashtable under
 * PRIVELIX_CZLC_01 and decoding the reply with the same code. No reply data is kept. Success is
 * silent here; failure sets errcode and errmsg from the reply and rtnstate to false.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    /// <summary>
    /// 操作录入权限/操作审批权限
    /// </summary>
    public class OperationSavePO : DefaultSubPackBO
    {
        /// <summary>
        /// Saves entry and approval permissions under PRIVELIX_CZLC_01. A param that is not a Hashtable
        /// throws.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_CZLC_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // bizdata must be a byte array, or the cast throws.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_CZLC_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
