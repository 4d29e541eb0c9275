/*
 * Packs a caller's Hashtable into a PRIVELIX_HBDATA_SJTB_02 save request in BDBox and decodes the
 * byte reply under that same code in BizProc. Errors go to the inherited errcode, errmsg and
 * rtnstate fields; on success the reply DataSet is kept for GetAddtionState.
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
    /// Saves merged data under PRIVELIX_HBDATA_SJTB_02. The server's returned DataSet is kept and
    /// exposed through GetAddtionState.
    /// </summary>
    public class SaveHbDataPO : DefaultSubPackBO, IGetStateEntend
    {
        DataSet ds;
        public override subPackageType[] BDBox(object param)
        {
            // The as-cast turns any non-Hashtable argument into null, so a wrong type is also
            // reported as ArgumentNullException.
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_HBDATA_SJTB_02", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_HBDATA_SJTB_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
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
