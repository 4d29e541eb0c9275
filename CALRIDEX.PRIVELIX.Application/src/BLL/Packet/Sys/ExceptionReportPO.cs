/*
 * Sends an exception report: the caller's Hashtable goes out unchanged as an UPDATE_03 request,
 * and BizProc decodes the reply under the same code. If the server reports failure, errcode and
 * errmsg are set and rtnstate becomes false. Nothing is kept from a successful reply.
 */
using System;
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    public class ExceptionReportPO : DefaultSubPackBO
    {
        public override subPackageType[] BDBox(object param)
        {
            Hashtable htbbxx = param as Hashtable;
            if (htbbxx == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("UPDATE_03", htbbxx).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("UPDATE_03", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
