/*
 * Requests PRIVELIX_MENUS_01, the same service as GetSelectMenuDataPO, and exposes the reply's
 * ITEM table through GetAddtionState.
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
    public class GetTableStatePO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Stays null after a failed reply or when the reply lacks ITEM, so callers must handle
        /// null.
        /// </summary>
        private DataTable dt;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_MENUS_01", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_MENUS_01", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
            // Only the ITEM table is kept; any other table in the reply is dropped.
            dt = ret.Data.Tables["ITEM"];

        }

        public object GetAddtionState()
        {
            return dt;
        }

    }
}
