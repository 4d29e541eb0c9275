/*
 * Sends a caller-built Hashtable as a summary save packet and maps a failed reply onto errcode,
 * errmsg and rtnstate.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Zwtz
{
    /// <summary>
    /// Sends summary data under the code PRIVELIX_HZDX_01; the reply carries no data, only success or
    /// an error.
    /// </summary>
    public class SaveSummaryPO : DefaultSubPackBO
    {

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            // The as-cast turns a wrong param type into null, so it fails with the same
            // ArgumentNullException as a missing one.
            Hashtable hs = param as Hashtable;
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }
            return PacketHelper.GenPacket("PRIVELIX_HZDX_01", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_HZDX_01", (byte[])bizdata);
            // Only failure changes state; a successful reply leaves the base fields as they were.
            if (!rtnValue.Success)
            {
                this.errcode = rtnValue.MessageCode;
                this.errmsg = rtnValue.Message;
                this.rtnstate = false;
            }
        }

        #endregion IGetDataHandler 成员

    }
}
