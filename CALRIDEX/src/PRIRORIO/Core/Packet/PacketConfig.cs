using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace CALRIDEX.PRIRORIO.Core.Packet
{
    /// <summary>
    /// 报文配置: the file packet.config in the application base directory. Each section is one child
    /// element of its root, named by the section class's XmlRoot (services, contentControl).
    /// </summary>
    public class PacketConfig
    {
        /// <summary>
        /// 配置文件名
        /// </summary>
        public const string FileName = "packet.config";

        private readonly XmlDocument document = new XmlDocument();

        public PacketConfig()
        {
            document.XmlResolver = null;
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName));
        }

        /// <summary>
        /// Reads the section of type T; a missing section gives null.
        /// </summary>
        public T GetCustomSection<T>() where T : class
        {
            XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            string name = root != null && !string.IsNullOrEmpty(root.ElementName) ? root.ElementName : typeof(T).Name;
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == name)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(new XmlNodeReader(node));
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 服务配置 (section "services"): per service id, the control steps in order and the box and
    /// unbox classes as "assembly:type".
    /// </summary>
    [XmlRoot("services")]
    public class ServicesConf
    {
        [XmlElement("service")]
        public serviceConfType[] service { get; set; }

        public string[] GetControlSortIdsByService(string serviceid)
        {
            return Find(serviceid).controls.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
        }

        public string GetBoxClassByService(string serviceid)
        {
            return Find(serviceid).box;
        }

        public string GetUnBoxClassByService(string serviceid)
        {
            return Find(serviceid).unbox;
        }

        private serviceConfType Find(string serviceid)
        {
            serviceConfType conf = service == null ? null : Array.Find(service, s => s.id == serviceid);
            if (conf == null)
            {
                throw new KeyNotFoundException(string.Format("服务未配置：{0}（{1}）", serviceid, PacketConfig.FileName));
            }
            return conf;
        }
    }

    /// <summary>
    /// 一个服务的配置
    /// </summary>
    public class serviceConfType
    {
        [XmlAttribute]
        public string id { get; set; }

        /// <summary>
        /// Control ids in encoding order, comma separated.
        /// </summary>
        [XmlAttribute]
        public string controls { get; set; }

        [XmlAttribute]
        public string box { get; set; }

        [XmlAttribute]
        public string unbox { get; set; }
    }

    /// <summary>
    /// 内容控制插件 (section "contentControl"): the encoding steps a service may name.
    /// </summary>
    [XmlRoot("contentControl")]
    public class contentControlType
    {
        [XmlElement("control")]
        public controlType[] control { get; set; }

        public controlType[] GetControlPlugs()
        {
            return control ?? new controlType[0];
        }
    }
}
