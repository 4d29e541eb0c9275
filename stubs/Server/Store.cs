// Stands in for the business server: its store, one XML file per table in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CALRIDEX.Server
{
    /// <summary>
    /// One stored row: column name to text value.
    /// </summary>
    public class Rec : Dictionary<string, string>
    {
        public Rec() : base(StringComparer.Ordinal)
        {
        }

        public Rec(IDictionary<string, string> values) : base(values, StringComparer.Ordinal)
        {
        }

        /// <summary>
        /// The value of a column, "" when the row has none.
        /// </summary>
        public string V(string name)
        {
            string value;
            return TryGetValue(name, out value) && value != null ? value : string.Empty;
        }
    }

    /// <summary>
    /// Tables of rows kept as &lt;table&gt;&lt;row&gt;&lt;COL&gt;value&lt;/COL&gt;...&lt;/row&gt;&lt;/table&gt; files. A table
    /// not yet in the data folder starts from the seed folder's file of the same name.
    /// </summary>
    public class Store
    {
        private readonly string dataDir;
        private readonly string seedDir;
        private readonly Dictionary<string, List<Rec>> tables = new Dictionary<string, List<Rec>>();
        private string lastStamp = string.Empty;

        public Store(string dataDir, string seedDir)
        {
            this.dataDir = dataDir;
            this.seedDir = seedDir;
            Directory.CreateDirectory(dataDir);
        }

        public string DataDir
        {
            get { return dataDir; }
        }

        public List<Rec> Table(string name)
        {
            List<Rec> rows;
            if (!tables.TryGetValue(name, out rows))
            {
                string file = Path.Combine(dataDir, name + ".xml");
                if (!File.Exists(file))
                {
                    file = Path.Combine(seedDir, name + ".xml");
                }
                rows = File.Exists(file)
                    ? XElement.Load(file).Elements("row").Select(r => new Rec(r.Elements().ToDictionary(c => c.Name.LocalName, c => c.Value))).ToList()
                    : new List<Rec>();
                tables[name] = rows;
            }
            return rows;
        }

        public void Save(string name)
        {
            var doc = new XElement(name, Table(name).Select(r => new XElement("row", r.Select(c => new XElement(c.Key, c.Value)))));
            doc.Save(Path.Combine(dataDir, name + ".xml"));
        }

        /// <summary>
        /// Rows whose columns equal every given pair.
        /// </summary>
        public IEnumerable<Rec> Where(string name, params string[] pairs)
        {
            return Table(name).Where(r => Matches(r, pairs)).ToList();
        }

        public int Delete(string name, params string[] pairs)
        {
            return Table(name).RemoveAll(r => Matches(r, pairs));
        }

        /// <summary>
        /// A new key, one above the largest number in the column.
        /// </summary>
        public string NextNumber(string name, string column, params string[] pairs)
        {
            long max = 0;
            foreach (Rec r in Where(name, pairs))
            {
                long n;
                if (long.TryParse(r.V(column), out n) && n > max)
                {
                    max = n;
                }
            }
            return (max + 1).ToString();
        }

        /// <summary>
        /// A time stamp that sorts after every stamp handed out before.
        /// </summary>
        public string NewStamp()
        {
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            if (string.CompareOrdinal(stamp, lastStamp) <= 0)
            {
                stamp = (long.Parse(lastStamp) + 1).ToString();
            }
            lastStamp = stamp;
            return stamp;
        }

        private static bool Matches(Rec r, string[] pairs)
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (r.V(pairs[i]) != (pairs[i + 1] ?? string.Empty))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
