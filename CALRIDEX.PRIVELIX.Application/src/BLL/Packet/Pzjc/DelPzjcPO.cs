/*
 * Sends a voucher check delete request under PRIVELIX_PZJCB_03 and reads the reply under the same
 * code. Only a failure is recorded: the reply's code and message are copied into errcode and
 * errmsg, and rtnstate is cleared.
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
    /// 删除凭证检查
    /// </summary>
    public class DelPzjcPO:DefaultSubPackBO
    {
        /// <summary>
        /// Deletes a voucher check under PRIVELIX_PZJCB_03. A param that is not a Hashtable throws.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_PZJCB_03", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_PZJCB_03", (byte[])bizdata);
            if (!ret.Success)
            {
                // errcode and errmsg come straight from the server reply, so their wording is the
                // server's, not this client's.
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
