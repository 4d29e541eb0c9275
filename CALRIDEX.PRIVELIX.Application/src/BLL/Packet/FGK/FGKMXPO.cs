/*
 * Sends the caller's Hashtable to PRIVELIX_FG_02 and, on a successful reply, stores one table for
 * later retrieval. BDBox builds the request, BizProc parses the reply bytes, and GetAddtionState
 * holds data only after BizProc has succeeded.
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
    /// <summary>
    /// Fetches regulation detail and keeps the AttachMsg table.
    /// </summary>
    public class FGKMXPO : DefaultSubPackBO, IGetStateEntend
    {
        DataTable dtFGmx;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            // A null param and a param of another type both fail here, since the as cast yields
            // null for either.
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket("PRIVELIX_FG_02", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_FG_02", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
           
            // Detail rows are read from AttachMsg; null if the call failed.
            dtFGmx = ret.Data.Tables["AttachMsg"];
        }

        public object GetAddtionState()
        {
            // Callers receive object and must cast it back to DataTable, checking for null first.
            return dtFGmx;
        }
    }
}
