/*
 * Packs a ProjectInfo together with the current user, enterprise and task into a save packet, then
 * checks the reply for success. BDBox and BizProc use the same packet code, so a change to one
 * must be made to the other. BizProc keeps nothing from a successful reply.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using CALRIDEX.PRIVELIX.Application.Entity.Project;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Project
{
    /// <summary>
    /// Saves project details under PRIVELIX_XM_02. Only a ProjectInfo is accepted as the parameter.
    /// </summary>
    public class SaveProjectInfoPO : DefaultSubPackBO
    {

        #region IGetDataHandler 成员

        public override subPackageType[] BDBox(object param)
        {
            ProjectInfo pi = param as ProjectInfo;
            // The as-cast also yields null for any object that is not a ProjectInfo, so a wrong
            // type raises ArgumentNullException too.
            if (pi == null)
            { throw new System.ArgumentNullException("param"); }

            Hashtable hs = new Hashtable {
                { "USERBM", AppContext.CurrentUser.UserID },
                { "SWSBM", AppContext.CurrentUser.EnterpriseID },
                { "XMBM", AppContext.CurrentTODO["XMBM"].ToString() },
                { "QSRQ_Q", pi.QSRQ_Q },
                { "QSRQ_Z", pi.QSRQ_Z },
                { "YJQYSDS", pi.YJQYSDS },
                { "LRZE", pi.LRZE },
                { "QYSDSJNFS_DM", pi.QYSDSJNFS_DM },
                { "QYSDSHSFS_DM", pi.QYSDSHSFS_DM }
    
            };
            return PacketHelper.GenPacket("PRIVELIX_XM_02", hs).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<System.Data.DataSet> rtnValue = PacketHelper.ProcessReturnPacket("PRIVELIX_XM_02", (byte[])bizdata);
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
