/*
 * Sends a Hashtable request to PRIVELIX_DZZL_07 and exposes the SFCZ answer as a boxed bool
 * through GetAddtionState.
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
    public class JCZTSFCZPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// False by default, so a failed reply also reads as false; check rtnstate to tell the two
        /// cases apart.
        /// </summary>
        private bool isExist;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_DZZL_07", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_DZZL_07", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
            // Reads SFCZ from the first AttachMsg row without regard to case. "Y" or "y" gives
            // true, while "N", an empty value or any other text gives false.
            isExist = ret.Data.Tables["AttachMsg"].Rows[0]["SFCZ"].ToString().ToUpper() == "Y" ? true : false;

        }

        public object GetAddtionState()
        {
            return isExist;
        }

    }
}
