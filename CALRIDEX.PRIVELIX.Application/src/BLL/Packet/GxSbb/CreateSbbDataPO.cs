using System;
using System.Collections;
using System.Linq;
using System.Security;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper.IBatisNet;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.GxSbb
{
    /// <summary>
    /// 生成税表
    /// </summary>
    public class CreateSbbDataPO : DefaultSubPackBO
    {
        /// <summary>
        /// Builds the request from the caller's Hashtable under code PRIVELIX_SBB_QYSDS_0000. A null
        /// param, or one that is not a Hashtable, throws before any packet is built.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_SBB_QYSDS_0000", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // The reply is decoded with the same code as the request. On failure only the error
            // code, message and state are recorded, and no reply data is kept.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_SBB_QYSDS_0000", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
