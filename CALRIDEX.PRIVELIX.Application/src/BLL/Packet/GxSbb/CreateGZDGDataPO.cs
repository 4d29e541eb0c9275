/*
 * Sends a Hashtable request to PRIVELIX_GZDG_QYSDS_00000 and reports only success or failure; no
 * reply data is kept.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.GxSbb
{
    public class CreateGZDGDataPO : DefaultSubPackBO
    {
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_GZDG_QYSDS_00000", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // The reply is parsed under the same service ID. On failure the error fields are set
            // and rtnstate becomes false.
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_GZDG_QYSDS_00000", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
            }
        }
    }
}
