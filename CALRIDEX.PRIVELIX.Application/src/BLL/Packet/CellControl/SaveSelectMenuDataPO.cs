/*
 * Saves selected menus through PRIVELIX_MENUS_02, the service ID that HbMgr.Save also sends to
 * through Utils.SendPacket. It keeps no result data.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.CellControl
{
    public class SaveSelectMenuDataPO : DefaultSubPackBO
    {
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_MENUS_02", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // Only the error fields are set on failure; a successful reply leaves them as they
            // were.
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_MENUS_02", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
            }
        }
    }
}
