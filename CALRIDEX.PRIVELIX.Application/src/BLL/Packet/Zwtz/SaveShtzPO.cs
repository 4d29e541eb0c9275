/*
 * Forwards the caller's Hashtable as a ledger save packet. When the reply reports failure, it
 * copies the code and message into the base error fields.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Zwtz
{
    /// <summary>
    /// Saves adjustment ledger entries under PRIVELIX_SHTZ_02; the reply carries only a status.
    /// </summary>
    public class SaveShtzPO : DefaultSubPackBO
    {

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            // A null param and a non-Hashtable param both end in ArgumentNullException.
            Hashtable hs = param as Hashtable;
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }
            return PacketHelper.GenPacket("PRIVELIX_SHTZ_02", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // BDBox and this call share one packet code, and the reply's data set is not read.
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_SHTZ_02", (byte[])bizdata);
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
