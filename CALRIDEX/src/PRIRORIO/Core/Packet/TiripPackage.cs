using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRIDEX.PRIRORIO.Core.Packet
{
    /// <summary>
    /// 报文信封 (root element tiripPackage in namespace http://www.chinatax.gov.cn/dataspec).
    /// </summary>
    [XmlRoot("tiripPackage", Namespace = PacketNamespace.Value)]
    [XmlType(Namespace = PacketNamespace.Value)]
    public class tiripPackageType
    {
        [XmlAttribute]
        public string version { get; set; }

        public identityType identity { get; set; }

        [XmlArrayItem("param")]
        public paramListType[] routerSession { get; set; }

        [XmlArrayItem("control")]
        public controlType[] contentControl { get; set; }

        [XmlArrayItem("subPackage")]
        public subPackageType[] businessContent { get; set; }

        public returnStateType returnState { get; set; }
    }

    /// <summary>
    /// 身份: service id, password and channel.
    /// </summary>
    [XmlType(Namespace = PacketNamespace.Value)]
    public class identityType
    {
        public string serviceId { get; set; }

        public string password { get; set; }

        public string channelId { get; set; }
    }

    /// <summary>
    /// 参数: name/value pair.
    /// </summary>
    [XmlType(Namespace = PacketNamespace.Value)]
    public class paramListType
    {
        public string name { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// 内容控制步骤: id, type and "assembly:type" of the IParsEncode class.
    /// </summary>
    [XmlType(Namespace = PacketNamespace.Value)]
    public class controlType
    {
        [XmlAttribute]
        public string id { get; set; }

        [XmlAttribute]
        public string type { get; set; }

        [XmlAttribute]
        public string implclass { get; set; }
    }

    /// <summary>
    /// 子包: id, encoded content and option parameters; plaintext is the unencoded body and is not sent.
    /// </summary>
    [XmlType(Namespace = PacketNamespace.Value)]
    public class subPackageType
    {
        public int id { get; set; }

        public string content { get; set; }

        [XmlArrayItem("param")]
        public paramListType[] paramList { get; set; }

        [XmlIgnore]
        public byte[] plaintext { get; set; }

        /// <summary>
        /// Appends the option parameters to paramList.
        /// </summary>
        public void MakeParamsList(Hashtable optionParams)
        {
            List<paramListType> list = new List<paramListType>();
            if (paramList != null)
            {
                list.AddRange(paramList);
            }
            foreach (DictionaryEntry entry in optionParams)
            {
                list.Add(new paramListType { name = entry.Key.ToString(), value = entry.Value == null ? null : entry.Value.ToString() });
            }
            paramList = list.ToArray();
        }

        /// <summary>
        /// paramList as a Hashtable of name to value.
        /// </summary>
        public Hashtable GetOptionParams()
        {
            Hashtable optionParams = new Hashtable();
            if (paramList != null)
            {
                foreach (paramListType param in paramList)
                {
                    optionParams[param.name] = param.value;
                }
            }
            return optionParams;
        }
    }

    /// <summary>
    /// 返回状态: "00000000" means the envelope was processed.
    /// </summary>
    [XmlType(Namespace = PacketNamespace.Value)]
    public class returnStateType
    {
        public string returnCode { get; set; }

        public string returnMessage { get; set; }
    }

    internal static class PacketNamespace
    {
        public const string Value = "http://www.chinatax.gov.cn/dataspec";
    }
}
