/*
 * Sends a caller's Hashtable as a PRIVELIX_HBDATA_SJTB_01 request through BDBox, and BizProc
 * decodes the reply bytes under the same code. A failed reply fills the inherited errcode, errmsg
 * and rtnstate fields. A successful one stores the DataSet that GetAddtionState returns, so that
 * call only yields data after a successful BizProc.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.HBSJTB
{
    /// <summary>
    /// Sends the merged-data sync request under PRIVELIX_HBDATA_SJTB_01 and hands the whole returned
    /// DataSet to callers through GetAddtionState.
    /// </summary>
    public class HbSjtbPO : DefaultSubPackBO, IGetStateEntend
    {
        DataSet ds;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_HBDATA_SJTB_01", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_HBDATA_SJTB_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                // Returning here leaves ds as it was: null on a fresh instance, or an earlier
                // result if the object is reused.
                return;
            }
            ds = ret.Data;
        }
        public object GetAddtionState()
        {
            return ds;
        }
    }
}
