/*
 * Sends a Hashtable request to PRIVELIX_SJTB_01 and keeps the whole reply DataSet, with every
 * table, for GetAddtionState.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Common
{
    public class SjtbPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Null until a successful BizProc; callers pick the tables they need from it.
        /// </summary>
        private DataSet dsPzbc;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_SJTB_01", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_SJTB_01", (byte[])bizdata);
            // On failure the error is recorded in the inherited fields and dsPzbc is left
            // unchanged.
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
            dsPzbc = ret.Data;
        }

        public object GetAddtionState()
        {
            return dsPzbc;
        }

    }
}
