/*
 * Sends the voucher staff mapping log as a PRIVELIX_YJQM_03 request built from the caller's
 * Hashtable, and checks the reply under the same code. Only a failure is recorded, through
 * errcode, errmsg and a false rtnstate; a successful reply leaves no data behind.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.UnionModification
{
    /// <summary>
    /// 保存凭证人员对应日志
    /// </summary>
    public class SavePapersPersonsPO : DefaultSubPackBO
    {
        /// <summary>
        /// Saves the voucher staff mapping log under PRIVELIX_YJQM_03. A param that is not a Hashtable
        /// throws.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_YJQM_03", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // Any bizdata that is not a byte array throws InvalidCastException at this cast.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_YJQM_03", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
