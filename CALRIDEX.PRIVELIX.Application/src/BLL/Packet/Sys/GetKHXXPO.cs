/*
 * Fetches client information: the caller's Hashtable goes out as a PRIVELIX_XT_06 request, and
 * BizProc decodes the reply under that code. A successful reply's full DataSet, with every table,
 * is stored for GetAddtionState. A failed one sets errcode, errmsg and rtnstate and leaves the
 * stored set untouched.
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
    /// 获取客户信息 与公司相关的信息包括 进项发票开票审批、会计备忘录等
    /// </summary>
    public class GetKHXXPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the full client info DataSet from PRIVELIX_XT_06. It is null until a successful call.
        /// </summary>
        DataSet dsKHXXList;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_XT_06", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // The cast requires bizdata to be a byte array; any other type throws
            // InvalidCastException.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_06", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            dsKHXXList = ret.Data;
        }
        public object GetAddtionState()
        {
            return dsKHXXList;
        }
    }
}
