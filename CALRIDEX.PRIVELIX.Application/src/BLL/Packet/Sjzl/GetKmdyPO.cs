/*
 * Loads the account chart definition: the caller's Hashtable goes out as a PRIVELIX_KMDY_01
 * request, and BizProc decodes the reply under the same code. Only the ITEM table of the reply is
 * kept and returned by GetAddtionState; other tables are dropped. A failure fills errcode, errmsg
 * and rtnstate instead.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sjzl
{
    /// <summary>
    /// 获取程序所定义的会计科目(包含会计科目编码、名称等信息)
    /// </summary>
    public class GetKmdyPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the ITEM table from PRIVELIX_KMDY_01. It is null until a successful BizProc.
        /// </summary>
        DataTable dtKmdy;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_KMDY_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_KMDY_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            // If the reply lacks an ITEM table, the name lookup yields null, which overwrites any
            // earlier table.
            dtKmdy = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtKmdy;
        }
    }
}
