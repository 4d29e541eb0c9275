/*
 * Sends a Hashtable request to PRIVELIX_SJDC_01 and, on success, stores the reply's ITEM table for
 * GetAddtionState.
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
    public class GetYbbSbbPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Remains null until a successful BizProc. A failed reply leaves it unset and sets
        /// errcode, errmsg and rtnstate instead.
        /// </summary>
        private DataTable dtYbbSbb;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_SJDC_01", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            // The reply is parsed under the same service ID the request was built with.
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_SJDC_01", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
            dtYbbSbb = ret.Data.Tables["ITEM"];
        }

        public object GetAddtionState()
        {
            return dtYbbSbb;
        }

    }
}
