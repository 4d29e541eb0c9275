/*
 * Builds and reads the function-list exchange by hand, without PacketHelper. BDBox writes a
 * one-element XML document holding the user code. BizProc checks the reply's ROOT status before
 * keeping its ITEM rows for GetAddtionState. A reply whose RtnCode is not "00" fills the inherited
 * error fields and leaves the table null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

using CALRIDEX.PRIRORIO.Core.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet
{
    /// <summary>
    /// 功能业务包
    /// </summary>
    public class FunctionListPO : DefaultSubPackBO, IGetStateEntend
    {
        #region variables

        DataTable dtFunList;

        #endregion variables

        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            var userID = param as string;

            if (param == null)
            {
                throw new ArgumentNullException("param");
            }

            //以内存流生成XML报文
            MemoryStream xml = new MemoryStream();
            //Xml限定设置
            XmlWriterSettings xmlsetting = new XmlWriterSettings();
            xmlsetting.CloseOutput = true; //结束时关闭xml流
            xmlsetting.Encoding = System.Text.Encoding.GetEncoding("UTF-8");//设置输出编码UTF-8
            XmlTextWriter myxml = new XmlTextWriter(xml, Encoding.GetEncoding("gb2312"));

            myxml.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");

            // After the declaration the request body is a ROOT element with a single USERBM child
            // holding the user code.
            myxml.WriteStartElement("ROOT");

            myxml.WriteElementString("USERBM", userID);

            myxml.WriteEndElement();

            myxml.Flush();

            // The written bytes are copied out before Close, because closing the XmlTextWriter
            // also closes the memory stream under it.
            var ret = xml.ToArray();

            myxml.Close();

            List<subPackageType> lstSubPacketType = new List<subPackageType>();

            subPackageType item = new subPackageType();
            // The whole request goes out as a single sub-package with id 1.
            item.id = 1;
            item.plaintext = ret;

            lstSubPacketType.Add(item);

            return lstSubPacketType.ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            string result = Encoding.GetEncoding("UTF-8").GetString((byte[])bizdata);
            DataSet dsPacket = GetResponseDS(result, "ROOT");
            
            // RtnCode "00" in the first ROOT row means success. Any other code is copied, together
            // with RtnMsg, into the error fields.
            if (dsPacket.Tables[0].Rows[0]["RtnCode"].ToString() != "00")
            {
                this.errcode = dsPacket.Tables[0].Rows[0]["RtnCode"].ToString();
                this.errmsg = dsPacket.Tables[0].Rows[0]["RtnMsg"].ToString();
                this.rtnstate = false;
                return;
            }

            // The same reply text is parsed a second time to take the ITEM rows.
            this.dtFunList = GetResponseDS(result, "ITEM").Tables[0];
        }

        public object GetAddtionState()
        {
            return this.dtFunList;
        }
    }
}
