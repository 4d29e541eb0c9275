using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIVELIX.Application.Common;

namespace CALRIDEX.PRIVELIX.Desktop.AppCode
{
    /// <summary>
    /// 报表数据报文转单元格数据：按报表公式的数据路径，从查询报文的 BB_DATA 中读回各单元格的值
    /// </summary>
    /// <remarks>
    /// The reverse of BuildData.BuildXml with the report's template. A cell's path is its Velocity
    /// without the leading "$" ("$MX.XM" gives MX, XM). A path of one name is an element of
    /// BB_DATA. A longer path starts with a list element that repeats once per sheet row: the rows
    /// whose paths start with that name take its items in row order, and the rest of the path leads
    /// to the value inside the item. Items beyond the template's rows are rows
    /// added below the list's row whose hint is "FIXn"; they come back with the flags ADDn and
    /// ADDLASTn, so the report control inserts them, and the rows below move down. Cells saved with
    /// BSave "N" are not in the report data and are skipped.
    /// </remarks>
    public static class PacketToData
    {
        /// <summary>
        /// 取报文中的单元格数据；报文为空或没有 BB_DATA 时返回 null
        /// </summary>
        /// <param name="bbmbDm">报表模板代码</param>
        /// <param name="xml">查询报文（整个返回报文）</param>
        public static FtclCellData[] getPacketDataFromXml(string bbmbDm, string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlElement data = doc.SelectSingleNode("//*[local-name()='BB_DATA']") as XmlElement;
            if (data == null)
            {
                return null;
            }

            IList<FtbUsModalReportFormula> formulas = DB.Default.QueryForList<FtbUsModalReportFormula>("getReportFormulaByReportCode", bbmbDm);
            List<FtbUsModalReportFormula> cells = formulas.Where(f => Path(f).Length > 0 && f.BSave != "N").ToList();

            // The sheet rows of each list, then the rows added under its FIXn row.
            Dictionary<string, List<int>> listRows = new Dictionary<string, List<int>>();
            foreach (FtbUsModalReportFormula f in cells.Where(f => Path(f).Length > 1))
            {
                string list = Path(f)[0];
                if (!listRows.ContainsKey(list))
                {
                    listRows.Add(list, new List<int>());
                }
                if (!listRows[list].Contains(f.IRow))
                {
                    listRows[list].Add(f.IRow);
                }
            }
            Dictionary<string, int> fixRows = new Dictionary<string, int>();
            Dictionary<string, int> added = new Dictionary<string, int>();
            foreach (KeyValuePair<string, List<int>> kv in listRows)
            {
                kv.Value.Sort();
                FtbUsModalReportFormula fix = cells.Where(f => Path(f).Length > 1 && Path(f)[0] == kv.Key && FixSuffix(f) != null)
                                                   .OrderBy(f => f.IRow).FirstOrDefault();
                int extra = Children(data, kv.Key).Count - kv.Value.Count;
                if (fix != null && extra > 0)
                {
                    fixRows.Add(kv.Key, fix.IRow);
                    added.Add(kv.Key, extra);
                }
            }
            Func<int, int> shifted = row => row + fixRows.Where(kv => kv.Value < row).Sum(kv => added[kv.Key]);

            List<FtclCellData> result = new List<FtclCellData>();
            foreach (FtbUsModalReportFormula f in cells)
            {
                string[] path = Path(f);
                if (path.Length == 1)
                {
                    XmlElement e = Child(data, path[0]);
                    if (e != null)
                    {
                        result.Add(NewData(bbmbDm, shifted(f.IRow), f, e.InnerText, null));
                    }
                    continue;
                }
                List<XmlElement> items = Children(data, path[0]);
                int index = listRows[path[0]].IndexOf(f.IRow);
                int fixRow;
                bool hasFix = fixRows.TryGetValue(path[0], out fixRow);
                if (hasFix && f.IRow > fixRow)
                {
                    index += added[path[0]];
                }
                if (index >= items.Count)
                {
                    continue;
                }
                string suffix = FixSuffix(f);
                result.Add(NewData(bbmbDm, shifted(f.IRow), f, Value(items[index], path), suffix == null ? null : "FIX" + suffix));
                if (hasFix && f.IRow == fixRow)
                {
                    int count = added[path[0]];
                    for (int j = 1; j <= count; j++)
                    {
                        string flag = suffix == null ? null : (j < count ? "ADD" : "ADDLAST") + suffix;
                        result.Add(NewData(bbmbDm, shifted(f.IRow) + j, f, Value(items[index + j], path), flag));
                    }
                }
            }
            return result.OrderBy(d => d.IRow).ThenBy(d => d.ICol).ToArray();
        }

        /// <summary>
        /// 数据路径：去掉“$”的 Velocity，按“.”分段
        /// </summary>
        private static string[] Path(FtbUsModalReportFormula f)
        {
            return (f.Velocity ?? "").TrimStart('$').Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string FixSuffix(FtbUsModalReportFormula f)
        {
            if (f.CHint != null && f.CHint.StartsWith("FIX", StringComparison.OrdinalIgnoreCase))
            {
                return f.CHint.Substring(3);
            }
            return null;
        }

        /// <summary>
        /// 列表项中路径其余各段所指元素的文本；没有该元素时为空
        /// </summary>
        private static string Value(XmlElement item, string[] path)
        {
            XmlElement e = item;
            for (int i = 1; i < path.Length && e != null; i++)
            {
                e = Child(e, path[i]);
            }
            return e == null ? "" : e.InnerText;
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            return Children(parent, name).FirstOrDefault();
        }

        private static List<XmlElement> Children(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name).ToList();
        }

        private static FtclCellData NewData(string bbmbDm, int row, FtbUsModalReportFormula f, string value, string flag)
        {
            FtclCellData d = new FtclCellData();
            d.CRepCode = bbmbDm;
            d.IRow = row;
            d.ICol = f.ICol;
            d.CValue = value;
            d.CFlag = flag;
            d.CValid = f.CValid;
            d.CHint = f.CHint;
            d.Velocity = f.Velocity;
            return d;
        }
    }
}
