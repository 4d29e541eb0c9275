/*
 * Sends the caller's Hashtable as a delete packet for ledger entries and maps a failed reply onto
 * errcode, errmsg and rtnstate. Nothing is kept from a successful reply.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Zwtz
{
    /// <summary>
    /// Deletes adjustment ledger entries under PRIVELIX_SHTZ_03 using the caller's Hashtable.
    /// </summary>
    public class DeleteShtzPO : DefaultSubPackBO
    {

        #region IGetDataHandler 成员
        
        public override subPackageType[] BDBox(object param)
        {
            // Any param that is not a Hashtable, null included, is rejected with
            // ArgumentNullException.
            Hashtable hs = param as Hashtable;
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }
            return PacketHelper.GenPacket("PRIVELIX_SHTZ_03", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // A bizdata that is not a byte array throws InvalidCastException at this cast.
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_SHTZ_03", (byte[])bizdata);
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
