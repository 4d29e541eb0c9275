/*
 * Queries PRIVELIX_FG_01 with a Hashtable request and holds the full reply DataSet for
 * GetAddtionState.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.FGK
{
    public class FGKCXPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Null until BizProc succeeds. A failed reply leaves it as it was and sends the error to
        /// errcode, errmsg and rtnstate.
        /// </summary>
        private DataSet dsFGKList;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_FG_01", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_FG_01", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
            dsFGKList = ret.Data;
        }

        public object GetAddtionState()
        {
            return dsFGKList;
        }
    }
}
