using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Yyyj
{
    /// <summary>
    /// 查询运营意见(程序创建的)
    /// </summary>
    public class CXYBCYyyjPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the ITEM table of the feedback query reply, PRIVELIX_YJQM_03 being a different code;
        /// this one uses PRIVELIX_YYYJ_03.
        /// </summary>
        DataTable dtYyyj;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            // Request and reply both use PRIVELIX_YYYJ_03.
            return PacketHelper.GenPacket("PRIVELIX_YYYJ_03", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_YYYJ_03", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                // The early return keeps dtYyyj from being set from a failed reply, so callers get
                // null.
                return;
            }
            // A reply without an ITEM table leaves dtYyyj null.
            dtYyyj = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtYyyj;
        }
    }
}
