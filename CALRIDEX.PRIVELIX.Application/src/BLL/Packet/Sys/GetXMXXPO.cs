/*
 * Fetches pending tasks: BDBox packs the caller's Hashtable as a request, and BizProc decodes the
 * reply into a DataSet that GetAddtionState returns. A failure copies the server's code and
 * message into errcode and errmsg, clears rtnstate and returns before the DataSet is touched.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    /// <summary>
    /// 获取待处理任务
    /// </summary>
    public class GetXMXXPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the pending task DataSet from PRIVELIX_XT_05. It stays null until a call succeeds.
        /// </summary>
        DataSet dsTODOList;
        public override subPackageType[] BDBox(object param)
        {
            // Non-Hashtable input also throws here.
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            // Request and reply both use PRIVELIX_XT_05.
            return PacketHelper.GenPacket("PRIVELIX_XT_05", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_05", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            // The reference is stored as returned, so callers of GetAddtionState receive this same
            // DataSet object.
            dsTODOList = ret.Data;
        }
        public object GetAddtionState()
        {
            return dsTODOList;
        }
    }
}
