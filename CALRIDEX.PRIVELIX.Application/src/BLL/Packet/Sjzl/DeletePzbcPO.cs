/*
 * Sends the caller's Hashtable unchanged as a delete packet and turns a failed reply into the
 * error fields of the base class. Nothing is read from a successful reply.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sjzl
{
    /// <summary>
    /// Deletes vouchers by sending the caller's Hashtable under the code PRIVELIX_XT_00.
    /// </summary>
    public class DeletePzbcPO : DefaultSubPackBO
    {

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            // A null param, or one that is not a Hashtable, fails here before any packet is built.
            Hashtable hs = param as Hashtable;
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }
            return PacketHelper.GenPacket("PRIVELIX_XT_00", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // bizdata must be the reply byte array; any other type throws InvalidCastException at
            // the cast.
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_00", (byte[])bizdata);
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
