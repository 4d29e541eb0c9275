/*
 * Sends the caller's query Hashtable, decodes the reply and keeps its ITEM table so
 * GetAddtionState can return it later. Calls run in the order BDBox, BizProc, then
 * GetAddtionState, and the field carries the result between them.
 */
using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sjzl
{
    /// <summary>
    /// Fetches supplementary vouchers under PRIVELIX_BCPZ_01 and exposes the ITEM table via
    /// GetAddtionState.
    /// </summary>
    public class GetPzbcPO : DefaultSubPackBO, IGetStateEntend
    {

        /// <summary>
        /// Stays null until a reply succeeds, and a later failure does not clear it.
        /// </summary>
        private DataTable dtPzbc;

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            Hashtable hs = param as Hashtable;
            if (hs == null)
            { throw new System.ArgumentNullException("param"); }

            return PacketHelper.GenPacket("PRIVELIX_BCPZ_01", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_BCPZ_01", (byte[])bizdata);
            if (!rtnValue.Success)
            {
                this.errcode = rtnValue.MessageCode;
                this.errmsg = rtnValue.Message;
                this.rtnstate = false;
                return;
            }
            // The DataSet indexer by name returns null when no ITEM table exists, so a reply
            // without one stores null.
            this.dtPzbc = rtnValue.Data.Tables["ITEM"];
        }

        #endregion IGetDataHandler 成员

        #region IGetStateEntend 成员

        public object GetAddtionState()
        {
            return dtPzbc;
        }

        #endregion IGetStateEntend 成员
    }
}
