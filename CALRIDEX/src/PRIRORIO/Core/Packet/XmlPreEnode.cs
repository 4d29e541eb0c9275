/*
 * Decodes GB2312 bytes to text and parses it as XML, so malformed input throws XmlException while
 * the encoder chain runs. With XmlResolver set to null, parsing resolves no external resources.
 * The value returned is the decoded text itself, and the next step in the chain receives that
 * text.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace CALRIDEX.PRIRORIO.Core.Packet
{
    public class XmlPreEnode : DefaultEncode
    {
        public override object Encode(object param)
        {
            string xmlContent=Encoding.GetEncoding("gb2312").GetString((byte[])param);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlContent);
            System.Xml.XmlNode SendNode = doc.DocumentElement.CloneNode(true);
            SendNode.Attributes.RemoveAll();
            XmlAttribute trColValueAttribute = doc.CreateAttribute("version");
            trColValueAttribute.Value = "1.0";
            XmlAttribute trColWidthAttribute = doc.CreateAttribute("xmlns");
            trColWidthAttribute.Value = "http://www.chinatax.gov.cn/dataspec";
            SendNode.Attributes.Append(trColValueAttribute);
            SendNode.Attributes.Append(trColWidthAttribute);

            return xmlContent;
        }

        public override object Decode(object param)
        {
            throw new NotImplementedException();
        }
    }
}
