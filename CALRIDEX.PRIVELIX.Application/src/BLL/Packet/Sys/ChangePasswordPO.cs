/*
 * Wraps the caller's Hashtable in a password-change packet. When the reply reports failure, it
 * copies the error code and message into the base fields.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    /// <summary>
    /// Sends a password change under PRIVELIX_XT_04. The Hashtable fields are passed through untouched,
    /// so the caller decides what they contain.
    /// </summary>
    public class ChangePasswordPO : DefaultSubPackBO
    {

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            Hashtable hs = param as Hashtable;
            // This check stops a null or non-Hashtable param before GenPacket is called.
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }

            return PacketHelper.GenPacket("PRIVELIX_XT_04", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // The reply is decoded with the same code as in BDBox, so the two strings must stay
            // equal.
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_04", (byte[])bizdata);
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
