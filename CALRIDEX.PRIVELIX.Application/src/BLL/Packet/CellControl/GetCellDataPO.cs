/*
 * Requests one report's data under this object's ServiceID. On a successful reply it collects the
 * raw reply text and header fields into a Hashtable that GetAddtionState hands back. BDBox builds
 * the request from a Hashtable, and BizProc parses the reply and fills cellData, so the result is
 * only meaningful after BizProc has succeeded.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.CellControl
{
    public class GetCellDataPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Created empty and stays empty after a failed reply. Keys are added with Add, so a second
        /// successful BizProc on the same instance throws on the duplicate XML key.
        /// </summary>
        private Hashtable cellData = new Hashtable();
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            Hashtable h = param as Hashtable;
            if (h == null)
                throw new ArgumentNullException("param");
            return PacketHelper.GenPacket(ServiceID, h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket(ServiceID, (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }


            // The whole reply payload, decoded as UTF-8, is kept under XML for the caller to parse
            // further.
            string xmlStr = System.Text.Encoding.GetEncoding("UTF-8").GetString((byte[])bizdata);
          
            cellData.Add("XML", xmlStr);


            string rptcode = "";
            // A missing optional column yields an empty string. Rows[0] is read before the column
            // check, though, so AttachMsg and BB_DATA must each hold at least one row.
            if (ret.Data.Tables["AttachMsg"].Rows[0].Table.Columns.Contains("BBMBBM"))
            {
                rptcode = ret.Data.Tables["AttachMsg"].Rows[0]["BBMBBM"].ToString();
            }
            cellData.Add("BBMBBM", rptcode);
            //编制人
            string bzr = "";
            if (ret.Data.Tables["BB_DATA"].Rows[0].Table.Columns.Contains("BZR"))
            {
                bzr = ret.Data.Tables["BB_DATA"].Rows[0]["BZR"].ToString();
            }
            cellData.Add("BZR", bzr);
            //编制日期
            string bzrq = "";
            if (ret.Data.Tables["BB_DATA"].Rows[0].Table.Columns.Contains("BZRQ"))
            {
                bzrq = ret.Data.Tables["BB_DATA"].Rows[0]["BZRQ"].ToString();
            }
            cellData.Add("BZRQ", bzrq);
            //复核人
            string fhr = "";
            if (ret.Data.Tables["BB_DATA"].Rows[0].Table.Columns.Contains("FHR"))
            {
                fhr = ret.Data.Tables["BB_DATA"].Rows[0]["FHR"].ToString();
            }
            cellData.Add("FHR", fhr);
            //复核日期
            string fhrq = "";
            if (ret.Data.Tables["BB_DATA"].Rows[0].Table.Columns.Contains("FHRQ"))
            {
                fhrq = ret.Data.Tables["BB_DATA"].Rows[0]["FHRQ"].ToString();
            }
            cellData.Add("FHRQ", fhrq);
        }

        public object GetAddtionState()
        {
            return cellData;
        }

    }
}
