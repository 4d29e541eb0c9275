/*
 * Sends a Hashtable request to PRIVELIX_DZZL_04 and reports only success or failure; nothing from
 * a successful reply is kept.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.FileMgr
{
    public class DelDzzlPO : DefaultSubPackBO
    {
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_DZZL_04", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_DZZL_04", (byte[])bizdata);
            // Failure is signalled through errcode, errmsg and rtnstate. Since the class has no
            // GetAddtionState, these are the only outcome.
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
            }

        }

    }
}
