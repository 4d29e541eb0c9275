/*
 * Forwards a Hashtable of filing parameters as a PRIVELIX_JZBG_01 request and checks the reply
 * under the same code. Nothing from a successful reply is kept; only a failure leaves a trace, in
 * the inherited errcode, errmsg and rtnstate fields.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper.IBatisNet;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Jzbg
{
    /// <summary>
    /// 生成纳税申报数据
    /// </summary>
    public class CreateJzbgDataPO : DefaultSubPackBO
    {
        /// <summary>
        /// Sends the filing data build request under PRIVELIX_JZBG_01. A param that is not a Hashtable
        /// throws before packing.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_JZBG_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // bizdata must be a byte array; any other type fails the cast with
            // InvalidCastException before the reply is decoded.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_JZBG_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
