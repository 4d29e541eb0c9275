/*
 * Queries operating feedback: BDBox sends the caller's Hashtable, and BizProc decodes the reply
 * with SimpleProcessReturnPacket, keeping its Data as a string rather than a DataSet.
 * GetAddtionState hands that string back, so callers get text, not tables.
 */
using System;
using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Yyyj
{
    /// <summary>
    /// 运营意见查询
    /// </summary>
    public class YyyjCxPO : DefaultSubPackBO, IGetStateEntend
    {
        DataSet dsYyyjList;
        string rtnXml;
        public override subPackageType[] BDBox(object param)
        {
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            // The request and the reply are both named PRIVELIX_YYYJ_01, the service that packet.config
            // gives this class.
            return PacketHelper.GenPacket("PRIVELIX_YYYJ_01", ht).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.SimpleProcessReturnPacket("PRIVELIX_YYYJ_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            // On failure this line is skipped, so rtnXml stays null, or keeps an earlier reply if
            // the object is reused.
            rtnXml = ret.Data;
        }
        public object GetAddtionState()
        {
            return rtnXml;
        }
    }
}
