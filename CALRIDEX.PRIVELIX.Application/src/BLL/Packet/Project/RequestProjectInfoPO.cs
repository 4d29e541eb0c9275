/*
 * Builds a project-detail request from the signed-in user and the current task, then decodes the
 * reply and keeps its AttachMsg table for GetAddtionState. BDBox produces the packet first.
 * BizProc then reads the reply bytes, and GetAddtionState returns whatever the last successful
 * BizProc stored.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using System.Collections;
using System.Data;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Project
{
    /// <summary>
    /// Requests the current project's details under PRIVELIX_XM_01. The request is built only from
    /// session values, so param is ignored.
    /// </summary>
    public class RequestProjectInfoPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Null until a BizProc succeeds. A failed reply returns before the assignment, so the
        /// earlier table stays in place.
        /// </summary>
        private DataTable dtPInfo;

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            // CurrentTODO must hold a non-null XMBM entry, since ToString is called on it while
            // the table is built.
            Hashtable hs = new Hashtable {
                { "USERBM", AppContext.CurrentUser.UserID },
                { "SWSBM", AppContext.CurrentUser.EnterpriseID },
                { "XMBM", AppContext.CurrentTODO["XMBM"].ToString() }
            };

            return PacketHelper.GenPacket("PRIVELIX_XM_01", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_XM_01", (byte[])bizdata);
            if (!rtnValue.Success)
            {
                this.errcode = rtnValue.MessageCode;
                this.errmsg = rtnValue.Message;
                this.rtnstate = false;
                return;
            }

            this.dtPInfo = rtnValue.Data.Tables["AttachMsg"];
        }

        #endregion IGetDataHandler 成员

        #region IGetStateEntend 成员

        public object GetAddtionState()
        {
            return dtPInfo;
        }

        #endregion IGetStateEntend 成员
    }
}
