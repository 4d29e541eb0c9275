/*
 * Fetches the function menu list: BDBox sends the caller's Hashtable as a PRIVELIX_XT_02 request,
 * and BizProc decodes the returned bytes with the same code. On success the whole DataSet is
 * stored for GetAddtionState. On failure the inherited errcode, errmsg and rtnstate are set and
 * the stored DataSet is left as it was.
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
    /// 功能菜单列表
    /// </summary>
    public class FunctionListPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the menu DataSet from PRIVELIX_XT_02. It is null until a successful BizProc.
        /// </summary>
        DataSet dsFunctionList;
        public override subPackageType[] BDBox(object param)
        {
            // A param of any other type fails the as-cast and is reported as
            // ArgumentNullException.
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_XT_02", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            dsFunctionList = ret.Data;
        }
        public object GetAddtionState()
        {
            return dsFunctionList;
        }
    }
}
