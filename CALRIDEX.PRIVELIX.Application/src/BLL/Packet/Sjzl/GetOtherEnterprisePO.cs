/*
 * Requests data under PRIVELIX_KMDY_05 with the caller's Hashtable and decodes the reply with the
 * same code. It follows the same pattern as the account chart fetch. On success only the ITEM
 * table is kept for GetAddtionState; on failure the inherited errcode, errmsg and rtnstate carry
 * the server's answer.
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
    public class GetOtherEnterprisePO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the ITEM table from the PRIVELIX_KMDY_05 reply. It is null until a successful call.
        /// </summary>
        DataTable dtKmdy;
        public override subPackageType[] BDBox(object param)
        {
            // Any param that is not a Hashtable, null included, ends here as
            // ArgumentNullException.
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_KMDY_05", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_KMDY_05", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            dtKmdy = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtKmdy;
        }
    }
}
