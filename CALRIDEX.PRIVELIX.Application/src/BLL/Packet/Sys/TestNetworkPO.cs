using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using System.Collections;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    /// <summary>
    /// A connectivity check: it sends PRIVELIX_XT_00 with an empty parameter table. A successful reply
    /// is the only result.
    /// </summary>
    public class TestNetworkPO : DefaultSubPackBO
    {
        #region IGetDataHandler 成员
        public override subPackageType[] BDBox(object param)
        {
            // Capacity 0 keeps the table empty; param is ignored.
            return PacketHelper.GenPacket("PRIVELIX_XT_00", new Hashtable(0)).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_00", (byte[])bizdata);
            if (!rtnValue.Success)
            {
                this.errcode = rtnValue.MessageCode;
                this.errmsg = rtnValue.Message;
                this.rtnstate = false;
            }
        }
        #endregion
    }
}
