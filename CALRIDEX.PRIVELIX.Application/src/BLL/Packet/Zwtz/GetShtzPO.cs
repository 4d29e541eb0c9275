/*
 * Sends a caller-built query, decodes the reply and holds its ITEM table so GetAddtionState can
 * return it after BizProc. The field is the only state shared between the calls, and it reflects
 * the last successful reply.
 */
using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;


namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Zwtz
{
    /// <summary>
    /// Fetches adjustment ledger rows under PRIVELIX_SHTZ_01 and exposes the ITEM table via
    /// GetAddtionState.
    /// </summary>
    public class GetShtzPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Null before any successful reply. A failed BizProc returns early and leaves it
        /// unchanged.
        /// </summary>
        private DataTable dtShtz;


        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            Hashtable hs = param as Hashtable;
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }

            return PacketHelper.GenPacket("PRIVELIX_SHTZ_01", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_SHTZ_01", (byte[])bizdata);
            if (!rtnValue.Success)
            {
                this.errcode = rtnValue.MessageCode;
                this.errmsg = rtnValue.Message;
                this.rtnstate = false;
                return;
            }

            // If the reply has no table named ITEM, the DataSet indexer yields null and that null
            // is stored.
            this.dtShtz = rtnValue.Data.Tables["ITEM"];
        }

        #endregion IGetDataHandler 成员

        #region IGetStateEntend 成员

        public object GetAddtionState()
        {
            return dtShtz;
        }

        #endregion IGetStateEntend 成员
    }
}
