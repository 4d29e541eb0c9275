/*
 * Saves the account chart by sending the caller's Hashtable under PRIVELIX_KMDY_02 and checking
 * the reply under that code. The outcome is seen only through the inherited errcode, errmsg and
 * rtnstate. No reply data is kept, and on success none of those fields is touched here.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sjzl
{
    /// <summary>
    /// 保存程序所定义的会计科目(包含会计科目编码、名称等信息)
    /// </summary>
    public class SaveKmdyPO : DefaultSubPackBO
    {
        /// <summary>
        /// Saves the account chart under PRIVELIX_KMDY_02. A param that is not a Hashtable throws.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_KMDY_02", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            // bizdata must be the raw reply bytes; other types fail the cast.
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_KMDY_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
