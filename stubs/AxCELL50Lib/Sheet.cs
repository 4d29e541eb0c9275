// Stand-in for the spreadsheet ActiveX control (AxCELL50Lib): the sheet model and its own
// template format. A sheet is a list of rows, each a list of cells holding text or a number,
// a note, formula text and a few display settings. The template format is plain XML:
//   <cellsheet name=".." cols="n" rows="n">
//     <col i="0" w="80"/>  <row i="0" h="22"/>
//     <c c="col" r="row" t="s|n" v="value" note=".." f="formula" in="0|1" list="a|b" color="n" style="n"/>
//     <list name="..">a|b</list>
//   </cellsheet>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace AxCELL50Lib
{
    /// <summary>
    /// One cell: text or a number, note, formula text and display settings.
    /// </summary>
    public class SheetCell
    {
        public string Text;
        public double? Number;
        /// <summary>Declared numeric: values placed in it are read as numbers.</summary>
        public bool NumberCell;
        public string Note;
        public string Formula;
        /// <summary>0 locks the cell against typing; any other value allows it.</summary>
        public int Input = 1;
        /// <summary>Items of a drop-down cell, separated by '|'; null for a plain cell.</summary>
        public string DropList;
        public int TextColor = -1;
        public int FontStyle;

        /// <summary>A copy of the cell without its value.</summary>
        public SheetCell CopyLayout()
        {
            SheetCell c = (SheetCell)MemberwiseClone();
            c.Text = null;
            c.Number = null;
            return c;
        }

        public int DataType
        {
            get
            {
                if (Number.HasValue)
                {
                    return 2;
                }
                return string.IsNullOrEmpty(Text) ? 0 : 1;
            }
        }

        public string ValueText
        {
            get
            {
                if (Number.HasValue)
                {
                    return Number.Value.ToString("R", CultureInfo.InvariantCulture);
                }
                return Text ?? "";
            }
        }
    }

    /// <summary>
    /// One row of the sheet; Tag travels with the row when rows are inserted or deleted.
    /// </summary>
    public class SheetRow
    {
        public List<SheetCell> Cells = new List<SheetCell>();
        public int Height;
        public object Tag;
    }

    /// <summary>
    /// The grid behind the control.
    /// </summary>
    public class Sheet
    {
        public const int DefaultColWidth = 80;
        public const int DefaultRowHeight = 22;

        public string Name = "";
        public List<int> ColWidths = new List<int>();
        public List<SheetRow> Rows = new List<SheetRow>();
        public Dictionary<string, string> Lists = new Dictionary<string, string>();

        public int ColCount
        {
            get { return ColWidths.Count; }
        }

        public Sheet(int cols, int rows)
        {
            for (int i = 0; i < cols; i++)
            {
                ColWidths.Add(DefaultColWidth);
            }
            for (int i = 0; i < rows; i++)
            {
                Rows.Add(NewRow());
            }
        }

        public SheetRow NewRow()
        {
            SheetRow r = new SheetRow();
            r.Height = DefaultRowHeight;
            for (int i = 0; i < ColWidths.Count; i++)
            {
                r.Cells.Add(new SheetCell());
            }
            return r;
        }

        /// <summary>
        /// The cell at (col, row), or null outside the sheet.
        /// </summary>
        public SheetCell Cell(int col, int row)
        {
            if (row < 0 || row >= Rows.Count || col < 0 || col >= ColWidths.Count)
            {
                return null;
            }
            return Rows[row].Cells[col];
        }

        public static Sheet Read(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                return Read(ms);
            }
        }

        public static Sheet Read(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(stream);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "cellsheet")
            {
                throw new FormatException("not a cellsheet template");
            }
            Sheet s = new Sheet(Int(root, "cols", 0), Int(root, "rows", 0));
            s.Name = root.GetAttribute("name");
            foreach (XmlElement e in root.SelectNodes("col"))
            {
                int i = Int(e, "i", -1);
                if (i >= 0 && i < s.ColCount)
                {
                    s.ColWidths[i] = Int(e, "w", DefaultColWidth);
                }
            }
            foreach (XmlElement e in root.SelectNodes("row"))
            {
                int i = Int(e, "i", -1);
                if (i >= 0 && i < s.Rows.Count)
                {
                    s.Rows[i].Height = Int(e, "h", DefaultRowHeight);
                }
            }
            foreach (XmlElement e in root.SelectNodes("list"))
            {
                s.Lists[e.GetAttribute("name")] = e.InnerText;
            }
            foreach (XmlElement e in root.SelectNodes("c"))
            {
                SheetCell c = s.Cell(Int(e, "c", -1), Int(e, "r", -1));
                if (c == null)
                {
                    continue;
                }
                c.NumberCell = e.GetAttribute("t") == "n";
                string v = e.HasAttribute("v") ? e.GetAttribute("v") : null;
                double d;
                if (c.NumberCell && !string.IsNullOrEmpty(v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    c.Number = d;
                }
                else
                {
                    c.Text = v;
                }
                c.Note = e.HasAttribute("note") ? e.GetAttribute("note") : null;
                c.Formula = e.HasAttribute("f") ? e.GetAttribute("f") : null;
                c.Input = Int(e, "in", 1);
                c.DropList = e.HasAttribute("list") ? e.GetAttribute("list") : null;
                c.TextColor = Int(e, "color", -1);
                c.FontStyle = Int(e, "style", 0);
            }
            return s;
        }

        public void Write(Stream stream)
        {
            XmlWriterSettings set = new XmlWriterSettings();
            set.Encoding = new UTF8Encoding(false);
            set.Indent = true;
            using (XmlWriter w = XmlWriter.Create(stream, set))
            {
                w.WriteStartElement("cellsheet");
                w.WriteAttributeString("name", Name ?? "");
                w.WriteAttributeString("cols", ColCount.ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("rows", Rows.Count.ToString(CultureInfo.InvariantCulture));
                for (int i = 0; i < ColCount; i++)
                {
                    if (ColWidths[i] != DefaultColWidth)
                    {
                        w.WriteStartElement("col");
                        w.WriteAttributeString("i", i.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("w", ColWidths[i].ToString(CultureInfo.InvariantCulture));
                        w.WriteEndElement();
                    }
                }
                for (int r = 0; r < Rows.Count; r++)
                {
                    if (Rows[r].Height != DefaultRowHeight)
                    {
                        w.WriteStartElement("row");
                        w.WriteAttributeString("i", r.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("h", Rows[r].Height.ToString(CultureInfo.InvariantCulture));
                        w.WriteEndElement();
                    }
                }
                foreach (KeyValuePair<string, string> l in Lists)
                {
                    w.WriteStartElement("list");
                    w.WriteAttributeString("name", l.Key);
                    w.WriteString(l.Value);
                    w.WriteEndElement();
                }
                for (int r = 0; r < Rows.Count; r++)
                {
                    for (int col = 0; col < ColCount; col++)
                    {
                        SheetCell c = Rows[r].Cells[col];
                        if (c.DataType == 0 && c.Note == null && c.Formula == null && !c.NumberCell && c.Input == 1
                            && c.DropList == null && c.TextColor == -1 && c.FontStyle == 0)
                        {
                            continue;
                        }
                        w.WriteStartElement("c");
                        w.WriteAttributeString("c", col.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("r", r.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("t", c.NumberCell ? "n" : "s");
                        if (c.DataType != 0)
                        {
                            w.WriteAttributeString("v", c.ValueText);
                        }
                        if (c.Note != null)
                        {
                            w.WriteAttributeString("note", c.Note);
                        }
                        if (c.Formula != null)
                        {
                            w.WriteAttributeString("f", c.Formula);
                        }
                        if (c.Input != 1)
                        {
                            w.WriteAttributeString("in", c.Input.ToString(CultureInfo.InvariantCulture));
                        }
                        if (c.DropList != null)
                        {
                            w.WriteAttributeString("list", c.DropList);
                        }
                        if (c.TextColor != -1)
                        {
                            w.WriteAttributeString("color", c.TextColor.ToString(CultureInfo.InvariantCulture));
                        }
                        if (c.FontStyle != 0)
                        {
                            w.WriteAttributeString("style", c.FontStyle.ToString(CultureInfo.InvariantCulture));
                        }
                        w.WriteEndElement();
                    }
                }
                w.WriteEndElement();
            }
        }

        private static int Int(XmlElement e, string name, int def)
        {
            int v;
            if (e.HasAttribute(name) && int.TryParse(e.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
            {
                return v;
            }
            return def;
        }
    }
}
