/*
 * Passes a caller-built Hashtable as a summary query, decodes the reply and stores its ITEM table,
 * which GetAddtionState hands back. BDBox, BizProc and GetAddtionState must run in that order on
 * one instance for GetAddtionState to return the current reply's table.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using System.Collections;
using System.Data;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Zwtz
{
    /// <summary>
    /// Fetches summary rows for the code PRIVELIX_HZDX_02 and exposes the returned ITEM table through
    /// GetAddtionState.
    /// </summary>
    public class GetSummaryPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Keeps the table from the most recent successful reply. A failed reply returns before the
        /// assignment, so the older value remains.
        /// </summary>
        private DataTable dtShtz;

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            Hashtable hs = param as Hashtable;
            if (hs == null)
            {
                throw new System.ArgumentNullException("param");
            }

            return PacketHelper.GenPacket("PRIVELIX_HZDX_02", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_HZDX_02", (byte[])bizdata);
            if (!rtnValue.Success)
            {
                this.errcode = rtnValue.MessageCode;
                this.errmsg = rtnValue.Message;
                this.rtnstate = false;
                return;
            }

            // A reply lacking an ITEM table leaves this null, since the named indexer returns null
            // for a missing table.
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
