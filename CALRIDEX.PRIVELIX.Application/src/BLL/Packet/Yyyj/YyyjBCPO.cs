/*
 * Saves operating feedback: BDBox packs the caller's Hashtable, and BizProc decodes the reply
 * under the same code. A failure copies the reply's code and message into errcode and errmsg and
 * sets rtnstate to false. Success keeps nothing, so callers learn the result only from those
 * inherited fields.
 */
using System;
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Yyyj
{
    /// <summary>
    ///  运营意见保存
    /// </summary>
    public class YyyjBCPO : DefaultSubPackBO
    {
        /// <summary>
        /// Saves feedback under PRIVELIX_YYYJ_02. A param that is not a Hashtable throws.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            // Non-Hashtable input, not only null, ends in ArgumentNullException.
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_YYYJ_02", ht).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_YYYJ_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
