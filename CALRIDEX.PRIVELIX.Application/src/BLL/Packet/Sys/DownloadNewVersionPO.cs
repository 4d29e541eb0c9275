/*
 * Wraps a single URL string into a Hashtable under the key LINK and sends it as an UPDATE_02
 * request. BizProc checks the reply and records only a failure.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using CALRIDEX.PRIRORIO.Common.Sys;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    public class DownloadNewVersionPO : DefaultSubPackBO
    {
        public override subPackageType[] BDBox(object param)
        {
            // Any non-string param becomes null here and throws.
            string url = param as string;
            if (url == null)
            {
                throw new ArgumentNullException("param");
            }
            Hashtable htbbxx = new Hashtable();
            // The caller passes only the bare string, so this key is the only entry the request
            // carries.
            htbbxx["LINK"] = url;
            return PacketHelper.GenPacket("UPDATE_02", htbbxx).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("UPDATE_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
            }
        }
    }
}
