/*
 * Converts a dictionary, a DataView or any XML-serializable object into XML text or bytes, and a
 * dictionary into JSON; it also parses XML back into a typed object or a DataSet. An instance
 * wraps one source, chosen by its constructor, and builds its Xml, Json and byte properties on
 * first read, then caches them in fields. The static GetXmlString overloads do the work.
 * Dictionaries and DataViews are written by hand into a StringBuilder through the recursive
 * WriteXml and through XmlEncode, while plain objects go through XmlSerializer. ToList and
 * DeepClone are standalone helpers that share no state with the rest.
 */
using CALRIDEX.PRIRORIO.Core.Utility;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CALRIDEX.PRIRORIO.Core
{
    /// <summary>
    /// 應用程式資料封裝
    /// </summary>
    public sealed class DataObject
    {
        /// <summary>
        /// Cached XML text for the Xml property; it stays null until the first read.
        /// </summary>
        private string xml;
        private string json;
        /// <summary>
        /// Cached encodings of Xml and Json; they are filled once and never reset.
        /// </summary>
        private byte[] xmlBytes;
        private byte[] jsonBytes;

        /// <summary>
        /// At most one of dicdata, dvData and objData is set, by whichever constructor ran, so the
        /// Xml getter picks its path by which one is non-null.
        /// </summary>
        private IDictionary dicdata;
        private DataView dvData;

        /// <summary>
        /// Column names left out of the DataView output, matched case-insensitively; null keeps
        /// every column.
        /// </summary>
        private string[] excludedColumns;

        /// <summary>
        /// Used both for the encoding name in the XML declaration and for the byte properties; the
        /// constructors do not check it for null.
        /// </summary>
        private Encoding encoding;

        /// <summary>
        /// A blank root drops both the XML declaration and the wrapping root element.
        /// </summary>
        private string root;
        /// <summary>
        /// Only the DataView path uses this extra layer between the root element and the rows.
        /// </summary>
        private string itemsElementName = "ITEMS";
        /// <summary>
        /// Wraps each DataView row, and each element of a list value in the dictionary path.
        /// </summary>
        private string itemElementName = "ITEM";

        private object objData;
        /// <summary>
        /// 取得或設定xml資料
        /// </summary>
        public string Xml
        {
            get
            {
                // A blank string counts as not yet built, so a result that is empty is rebuilt on
                // every read, e.g. an empty dictionary with a blank root.
                if (string.IsNullOrWhiteSpace(xml))
                {
                    if (dicdata != null)
                    {
                        xml = GetXmlString(dicdata, encoding, root, itemElementName);
                    }

                    if (dvData != null)
                    {
                        xml = GetXmlString(dvData, encoding, excludedColumns, itemsElementName, itemElementName, root);
                    }

                    if (objData != null)
                    {
                        xml = GetXmlString(objData, encoding, root);
                    }
                }

                // Null when the constructor was given a null source.
                return xml;
            }
        }


        /// <summary>
        /// json
        /// </summary>
        public string Json
        {
            get
            {
                // Only a dictionary source yields JSON; for DataView and object sources json stays
                // null.
                if (string.IsNullOrWhiteSpace(json))
                {
                    if (dicdata != null)
                    {
                        json = GetJsonString(dicdata);
                    }
                }
                return json;
            }
        }

        public byte[] XmlBytes
        {
            get
            {
                // Encodes Xml, so reading XmlBytes first also builds and caches Xml.
                if (xmlBytes == null)
                {
                    xmlBytes = encoding.GetBytes(Xml);
                }
                return xmlBytes;
            }
        }

        public byte[] JsonBytes
        {
            get
            {
                if (jsonBytes == null)
                {
                    // Encodes through the Json property, so the same source rule as Json applies.
                    jsonBytes = encoding.GetBytes(Json);
                }
                return jsonBytes;
            }
        }


        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">hashtable集合資料, 例：var h = new Hashtable(){ {"Account","user" },{ "Password","password"}};</param>
        public DataObject(IDictionary data) : this(data, Encoding.UTF8, "ROOT", "ITEM") { }

        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">hashtable集合資料, 例：var h = new Hashtable(){ {"Account","user" },{ "Password","password"}};</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="root">xml root節點</param>
        /// <param name="itemElementName">item element name</param>
        public DataObject(IDictionary data, Encoding encoding, string root = "ROOT", string itemElementName = "ITEM")
        {
            // The dictionary is kept by reference. Changes made to it before the first Xml or Json
            // read appear in the output, but later changes do not, because the text is cached.
            this.dicdata = data;
            this.encoding = encoding;
            this.root = root;
            this.itemElementName = itemElementName;
        }

        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">data view資料</param>
        public DataObject(DataView data) : this(data, Encoding.UTF8, "ITEMS", "ITEM", "ROOT") { }

        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">data view資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="itemsElementName">items element name</param>
        /// <param name="itemElementName">item element name</param>
        /// <param name="root">xml root節點</param>
        public DataObject(DataView data, Encoding encoding, string itemsElementName = "ITEMS", string itemElementName = "ITEM", string root = "ROOT")
            : this(data, encoding, null, itemsElementName, itemElementName, root) { }

        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">data view資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="excludedColumns">排除的欄位</param>
        /// <param name="itemsElementName">items element name</param>
        /// <param name="itemElementName">item element name</param>
        /// <param name="root">xml root節點</param>
        public DataObject(DataView data, Encoding encoding, string[] excludedColumns, string itemsElementName = "ITEMS", string itemElementName = "ITEM", string root = "ROOT")
        {
            // The view and the excluded-column array are kept by reference; rows are read only
            // when Xml is first built.
            this.dvData = data;
            this.encoding = encoding;
            this.excludedColumns = excludedColumns;
            this.itemsElementName = itemsElementName;
            this.itemElementName = itemElementName;
            this.root = root;
        }

        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">物件資料</param>
        public DataObject(object data) : this(data, Encoding.UTF8, "ROOT") { }

        /// <summary>
        /// 應用程式資料封裝
        /// </summary>
        /// <param name="data">物件資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="root">xml root節點</param>
        public DataObject(object data, Encoding encoding, string root = "ROOT")
        {
            // Its runtime type decides the XmlSerializer used when Xml is first read.
            this.objData = data;
            this.encoding = encoding;
            this.root = root;
        }

        /// <summary>
        /// Returns null when the instance has no dictionary source; with recursive false it returns
        /// the wrapped dictionary's entry for key.
        /// </summary>
        public object GetValueFromDictionary(object key, bool recursive = true)
        {
            if (dicdata != null)
            {
                if (recursive)
                {
                    return null;
                }
                else
                    return dicdata[key];
            }
            else
                return null;
        }

        /// <summary>
        /// 由dictionary轉xml字串,模式: UTF8, EX:&lt;xml version="1.0" encoding="utf-8"&gt;&lt;ROOT&gt;&lt;ITEM&gt;...&lt;/ITEM&gt;&lt;/ROOT&gt;
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static string GetXmlString(IDictionary data)
        {
            return GetXmlString(data, Encoding.UTF8, "ROOT", "ITEM");
        }

        /// <summary>
        /// 由dictionary轉xml字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">頭指定編碼</param>
        /// <returns></returns>
        public static string GetXmlString(IDictionary data, Encoding encoding, string root = "ROOT", string itemElementName = "ITEM")
        {
            // Both arguments are checked here, before anything is written, so WriteXml's own null
            // check never fires on this path.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            var sb = new StringBuilder(128);
            // The declaration is written only together with the root element. For example, {A=1}
            // with the defaults gives <?xml version="1.0" encoding="utf-8"?><ROOT><A>1</A></ROOT>,
            // and with a blank root it gives just <A>1</A>.
            if (!string.IsNullOrWhiteSpace(root))
            {
                sb.AppendFormat("<?xml version=\"1.0\" encoding=\"{0}\"?>", encoding.HeaderName);
                sb.AppendFormat("<{0}>", root);
            }
            // Entries are written in the dictionary's enumeration order; a Hashtable does not
            // promise any order.
            WriteXml(sb, data, itemElementName);
            if (!string.IsNullOrWhiteSpace(root))
            {
                sb.AppendFormat("</{0}>", root);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 由dictionary轉xml byte陣列,模式: UTF8;
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(IDictionary data)
        {
            return GetXmlByte(data, Encoding.UTF8, "ROOT");
        }

        /// <summary>
        /// 由dictionary轉xml byte陣列
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">頭指定編碼</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(IDictionary data, Encoding encoding, string root = "ROOT")
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // This overload always uses "ITEM" for list elements, and it encodes with the same
            // encoding named in the header; a null data is rejected inside GetXmlString.
            return encoding.GetBytes(GetXmlString(data, encoding, root, "ITEM"));
        }

        /// <summary>
        /// 由data view轉xml字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static string GetXmlString(DataView data)
        {
            return GetXmlString(data, Encoding.UTF8, "ITEMS", "ITEM", "ROOT");
        }

        /// <summary>
        /// 由data view轉xml字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="itemsElementName">items element name</param>
        /// <param name="itemElementName">item element name</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static string GetXmlString(DataView data, Encoding encoding, string itemsElementName = "ITEMS", string itemElementName = "ITEM", string root = "ROOT")
        {
            // A null exclusion list means every column is written.
            return GetXmlString(data, encoding, null, itemsElementName, itemElementName, root);
        }

        /// <summary>
        /// 由data view轉xml字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="itemsElementName">items element name</param>
        /// <param name="itemElementName">item element name</param>
        /// <param name="root">xml root節點</param>
        /// <param name="excludedColumns">排除的欄位</param>
        /// <returns></returns>
        public static string GetXmlString(DataView data, Encoding encoding, string[] excludedColumns, string itemsElementName = "ITEMS", string itemElementName = "ITEM", string root = "ROOT")
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // The nesting is root, then items, then one item per row, then one element per column.
            // A row with Id=5 and Name="A&B" gives <?xml
            // ...?><ROOT><ITEMS><ITEM><Id>5</Id><Name>A&amp;B</Name></ITEM></ITEMS></ROOT>.
            var sb = new StringBuilder(256);
            if (!string.IsNullOrWhiteSpace(root))
            {
                sb.AppendFormat("<?xml version=\"1.0\" encoding=\"{0}\"?>", encoding.HeaderName);
                sb.AppendFormat("<{0}>", root);
            }
            // The items layer is dropped on its own when its name is blank, independently of root.
            if (!string.IsNullOrWhiteSpace(itemsElementName))
            {
                sb.AppendFormat("<{0}>", itemsElementName);
            }
            // Rows come out in the view's current filter and sort order, not in table order.
            WriteXml(sb, data, itemElementName, excludedColumns);
            if (!string.IsNullOrWhiteSpace(itemsElementName))
            {
                sb.AppendFormat("</{0}>", itemsElementName);
            }
            if (!string.IsNullOrWhiteSpace(root))
            {
                sb.AppendFormat("</{0}>", root);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 由data view轉xml byte陣列
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(DataView data)
        {
            return GetXmlByte(data, Encoding.UTF8, "ITEMS", "ITEM", "ROOT");
        }

        /// <summary>
        /// 由data view轉xml byte陣列
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="itemsElementName">items element name</param>
        /// <param name="itemElementName">item element name</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(DataView data, Encoding encoding, string itemsElementName = "ITEMS", string itemElementName = "ITEM", string root = "ROOT")
        {
            return GetXmlByte(data, encoding, null, itemsElementName, itemElementName, root);
        }

        /// <summary>
        /// 由data view轉xml byte陣列
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(DataView data, Encoding encoding, string[] excludedColumns, string itemsElementName = "ITEMS", string itemElementName = "ITEM", string root = "ROOT")
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // A null data is rejected inside GetXmlString; only encoding is checked here.
            return encoding.GetBytes(GetXmlString(data, encoding, excludedColumns, itemsElementName, itemElementName, root));
        }

        /// <summary>
        /// 由物件轉xml字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static string GetXmlString(object data)
        {
            return GetXmlString(data, Encoding.UTF8, "ROOT");
        }

        /// <summary>
        /// 由物件轉xml字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static string GetXmlString(object data, Encoding encoding, string root = "ROOT")
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // Serializes to bytes, then decodes them with the same encoding, so the string holds
            // whatever declaration XmlSerializer wrote.
            return encoding.GetString(GetXmlByte(data, encoding, root));
        }

        /// <summary>
        /// 由物件轉xml byte陣列,模式: UTF8
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(object data)
        {
            return GetXmlByte(data, Encoding.UTF8, "ROOT");
        }

        /// <summary>
        /// 由物件轉xml byte陣列
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static byte[] GetXmlByte(object data, Encoding encoding, string root = "ROOT")
        {
            // Checked up front because GetType needs an instance.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // With no root attribute, XmlSerializer names the root element from the type itself.
            XmlRootAttribute rootAttribute = null;
            if (!string.IsNullOrWhiteSpace(root))
            {
                rootAttribute = new XmlRootAttribute(root);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlTextWriter xw = new XmlTextWriter(ms, encoding))
                {
                    xw.Indentation = 0;
                    // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                    // adding its default xmlns:xsi and xmlns:xsd attributes to the root.
                    var ns = new XmlSerializerNamespaces();
                    ns.Add(string.Empty, string.Empty);
                    XmlSerializer xs = new XmlSerializer(data.GetType(), rootAttribute);
                    xs.Serialize(xw, data, ns);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// 由xml 字串 轉物件,模式: UTF8
        /// </summary>
        /// <typeparam name="T">目的物件類型</typeparam>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static T GetObject<T>(string data)
        {
            return GetObject<T>(data, Encoding.UTF8, "ROOT");
        }

        /// <summary>
        /// 由xml 字串 轉物件
        /// </summary>
        /// <typeparam name="T">目的物件類型</typeparam>
        /// <param name="data">資料</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static T GetObject<T>(string data, Encoding encoding, string root = "ROOT")
        {
            // A null string fails inside encoding.GetBytes, before the null check in the byte
            // overload.
            return GetObject<T>(encoding.GetBytes(data), root);
        }

        /// <summary>
        /// 由xml byte陣列 轉物件
        /// </summary>
        /// <typeparam name="T">目的物件類型</typeparam>
        /// <param name="data">資料</param>
        /// <param name="root">xml root節點</param>
        /// <returns></returns>
        public static T GetObject<T>(byte[] data, string root = "ROOT")
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // When set, root must match the document element's name, or Deserialize throws
            // InvalidOperationException. A blank root expects the type's own root name.
            XmlRootAttribute rootAttribute = null;
            if (!string.IsNullOrWhiteSpace(root))
            {
                rootAttribute = new XmlRootAttribute(root);
            }
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (XmlTextReader xr = new XmlTextReader(ms))
                {
                    // With no resolver, external resources that the document refers to are not
                    // fetched while parsing.
                    xr.XmlResolver = null;
                    XmlSerializer xs = new XmlSerializer(typeof(T), rootAttribute);
                    var mapper = (T)xs.Deserialize(xr);
                    return mapper;
                }
            }
        }

        /// <summary>
        /// 由xml 字串 轉 data set
        /// </summary>
        /// <param name="xml">資料</param>
        /// <returns></returns>
        public static DataSet GetObject(string xml)
        {
            return GetObject(xml, null, Encoding.UTF8);
        }

        /// <summary>
        /// 由xml 字串 轉 data set
        /// </summary>
        /// <param name="xml">資料</param>
        /// <param name="nodeName">起始節點名稱</param>
        /// <param name="encoding">xml字串編碼</param>
        /// <returns></returns>
        public static DataSet GetObject(string xml, string nodeName, Encoding encoding)
        {
            if (xml == null)
            {
                throw new ArgumentNullException("xml");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // Comments and whitespace-only nodes are skipped so that they do not turn into DataSet
            // content.
            var setting = new XmlReaderSettings();
            setting.IgnoreComments = true;
            setting.IgnoreWhitespace = true;

            var ds = new DataSet();
            using (MemoryStream ms = new MemoryStream(encoding.GetBytes(xml)))
            {
                using (var xr = XmlReader.Create(ms, setting))
                {
                    // Moves the reader to the first element with this name, so ReadXml loads only
                    // from that element on.
                    if (!string.IsNullOrWhiteSpace(nodeName))
                    {
                        //略過元素
                        xr.ReadToDescendant(nodeName);
                    }
                    ds.ReadXml(xr);
                }
            }
            return ds;
        }

        /// <summary>
        /// 由dictionary轉json字串
        /// </summary>
        /// <param name="data">資料</param>
        /// <returns></returns>
        public static string GetJsonString(IDictionary data)
        {
            // Uses Json.NET's default settings with the declared type IDictionary, so
            // {Account=user} becomes {"Account":"user"}.
            return JsonConvert.SerializeObject(data, typeof(IDictionary), null);
        }

        /// <summary>
        /// 泛型型別轉Json
        /// </summary>
        /// <typeparam name="TKey">Key類型</typeparam>
        /// <typeparam name="TValue">Value類型</typeparam>
        /// <param name="data">泛型型別</param>
        /// <returns></returns>
        public static string GetJsonString<TKey, TValue>(IDictionary<TKey, TValue> data)
        {
            return JsonConvert.SerializeObject(data, typeof(IDictionary<TKey, TValue>), null);
        }

        /// <summary>
        /// 轉hashtable list
        /// </summary>
        /// <param name="data">資料</param>
        /// <param name="excludedColumns">排除欄位</param>
        /// <returns></returns>
        public static IList<Hashtable> ToList(DataView data, string[] excludedColumns = null)
        {
            // Builds one Hashtable per row, in view order, keyed by column name. Unlike the XML
            // path, a DBNull value is stored as-is rather than as an empty string.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            var ret = new List<Hashtable>();
            foreach (DataRowView row in data)
            {
                var h = new Hashtable();
                foreach (DataColumn col in data.Table.Columns)
                {
                    // Compares case-insensitively, so an exclusion of "id" also drops the column
                    // "ID".
                    if (excludedColumns != null && excludedColumns.Contains(col.ColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    h[col.ColumnName] = row[col.ColumnName];
                }
                ret.Add(h);
            }
            return ret;
        }

        /// <summary>
        /// 深拷貝 T 系列化
        /// </summary>
        /// <typeparam name="T">T 系列化</typeparam>
        /// <param name="src">來源物件</param>
        /// <returns>拷貝後物件</returns>
        public static T DeepClone<T>(T src)
        {
            // Copies the whole object graph by serializing it into memory and reading it back.
            // Every type in the graph must be marked serializable, or Serialize throws
            // SerializationException.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
                //序列化成流
                binaryFormatter.Serialize(memoryStream, src);
                // Serialize leaves the stream at its end, so it must be rewound before Deserialize
                // can read from the start.
                memoryStream.Position = 0;
                //反序列化成物件
                return (T)binaryFormatter.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// 轉xml
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="data"></param>
        private static void WriteXml(StringBuilder sb, IDictionary data, string itemElementName)
        {
            // Reached only through a nested dictionary value or a list item, or through
            // GetXmlString after its null check; a null nested dictionary writes nothing between
            // its key's tags.
            if (data == null)
            {
                return;
            }

            // Each key's ToString text is used directly as an element name, and only values pass
            // through XmlEncode.
            foreach (DictionaryEntry entry in data)
            {
                // A nested dictionary becomes child elements inside the key's element, e.g.
                // {P={Q=1}} gives <P><Q>1</Q></P>.
                if (entry.Value is IDictionary)
                {
                    sb.AppendFormat("<{0}>", entry.Key.ToString());
                    WriteXml(sb, (IDictionary)entry.Value, itemElementName);
                    sb.AppendFormat("</{0}>", entry.Key.ToString());
                }
                else if (entry.Value is IList)
                {
                    sb.AppendFormat("<{0}>", entry.Key.ToString());
                    // Arrays count as IList, while strings do not. {Tags=["a","b"]} gives
                    // <Tags><ITEM>a</ITEM><ITEM>b</ITEM></Tags>. A list item that is itself a list
                    // is written with its ToString text.
                    foreach (var item in (IList)entry.Value)
                    {
                        sb.AppendFormat("<{0}>", itemElementName);
                        if (item is IDictionary)
                        {
                            WriteXml(sb, (IDictionary)item, itemElementName);
                        }
                        else
                        {
                            XmlEncode(sb, item == null ? string.Empty : item.ToString());
                        }
                        sb.AppendFormat("</{0}>", itemElementName);
                    }
                    sb.AppendFormat("</{0}>", entry.Key.ToString());
                }
                else
                {
                    sb.AppendFormat("<{0}>", entry.Key.ToString());
                    // A null value gives an empty element, <K></K>.
                    XmlEncode(sb, entry.Value == null ? string.Empty : entry.Value.ToString());
                    sb.AppendFormat("</{0}>", entry.Key.ToString());
                }
            }
        }

        /// <summary>
        /// 轉xml
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="data"></param>
        private static void WriteXml(StringBuilder sb, DataView data, string itemElementName, string[] excludedColumns)
        {
            // Writes one item element per row and one element per kept column, named after the
            // column.
            foreach (DataRowView row in data)
            {
                sb.AppendFormat("<{0}>", itemElementName);
                foreach (DataColumn col in data.Table.Columns)
                {
                    if (excludedColumns != null && excludedColumns.Contains(col.ColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    sb.AppendFormat("<{0}>", col.ColumnName);
                    // DBNull becomes an empty element. Other values use ToString under the current
                    // culture, so the decimal 1.5 prints as "1,5" under a culture whose decimal
                    // separator is a comma.
                    XmlEncode(sb, row[col.ColumnName] == DBNull.Value ? string.Empty : row[col.ColumnName].ToString());
                    sb.AppendFormat("</{0}>", col.ColumnName);
                }
                sb.AppendFormat("</{0}>", itemElementName);
            }
        }

        /// <summary>
        /// Escapes the five characters that XML predefines entities for, one character at a time,
        /// so an existing "&amp;amp;" becomes "&amp;amp;amp;". For example, a&lt;b &amp; 'c'
        /// becomes a&amp;lt;b &amp;amp; &amp;apos;c&amp;apos;.
        /// </summary>
        private static void XmlEncode(StringBuilder sb, string value)
        {
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    case '\'':
                        sb.Append("&apos;");
                        break;
                    case '&':
                        sb.Append("&amp;");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
        }
    }
}
