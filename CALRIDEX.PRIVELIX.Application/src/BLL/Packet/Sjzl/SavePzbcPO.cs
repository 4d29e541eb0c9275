/*
 * Forwards a caller-built Hashtable as a save packet and records the reply's error code and
 * message on failure. A successful reply leaves no state behind.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sjzl
{
    /// <summary>
    /// Saves supplementary vouchers under PRIVELIX_BCPZ_02; the caller supplies every field in the
    /// Hashtable.
    /// </summary>
    public class SavePzbcPO : DefaultSubPackBO
    {   

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            // A param of any type other than Hashtable becomes null here and is rejected just
            // below.
            Hashtable hs = param as Hashtable;


            if (hs == null)
            { throw new System.ArgumentNullException("param"); }

            return PacketHelper.GenPacket("PRIVELIX_BCPZ_02", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_BCPZ_02", (byte[])bizdata);
            // On failure rtnstate is set false; on success none of the result fields are touched
            // here.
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
