/*
 * Turns a declaration form's cell data into an XML message, and expands detail-list records into
 * grid cells. BuildXml splits each cell's dotted template path and passes it to BuildNdMap, which
 * builds a nested tree of Hashtables and lists using the two instance fields that BuildXml clears
 * first. An NVelocity template named after the form code renders that tree, and the BB_DATA
 * element of the result is wrapped in a ROOT header. getZcfzmxData is static and separate: it
 * reads formula rows from the database, emits one cell per formula row per list item, and shifts
 * later rows down by the number of inserted rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;

using NVelocity;
using NVelocity.App;

namespace CALRIDEX.PRIVELIX.Desktop.AppCode
{
    public class BuildData
    {
        /// <summary>
        /// Keyed by build order, the sequence number of a cell in BuildXml; each inner list maps a
        /// depth (partindx + 1) to "path prefix|search key" as recorded for that cell, so the next
        /// cell can find and reuse the same child map.
        /// </summary>
        private SortedList<int, SortedList<int, string>> lastexpt = new SortedList<int, SortedList<int, string>>();
        /// <summary>
        /// Maps a search key to the Hashtable already appended to its parent list, so cells that
        /// produce the same key write into one element instead of adding another.
        /// </summary>
        private SortedList<string, Hashtable> serchmaps = new SortedList<string, Hashtable>();

        /// <summary>
        /// Walks nodestr one segment per call; for path A.B.C this yields content[A] = list of
        /// maps, each holding B = list of maps, each holding C = value.
        /// </summary>
        private void BuildNdMap(int irow, string[] nodestr, int partindx, string value,
                                Hashtable content, int buildorder, bool compprive)
        {
            if (compprive && !lastexpt.ContainsKey(buildorder))
            {
                lastexpt.Add(buildorder, new SortedList<int, string>());
            }

            // The last segment is a leaf, stored as a plain value; a later cell with the same path
            // in the same map overwrites it.
            if (nodestr.Length - 1 == partindx)
            {
                content[nodestr[partindx]] = value;
                return;
            }

            if (!content.Contains(nodestr[partindx]))
            {
                //只有一个子项，构建为数组
                content.Add(nodestr[partindx], new List<Hashtable>());
            }

            List<Hashtable> clds = (List<Hashtable>)content[nodestr[partindx]];
            Hashtable htcld = null;
            string serch = string.Empty;
            // 设置比较的是同一个元素值
            string parelge = string.Join(".", nodestr, 0, partindx + 2);
            // A prefix such as "A.B" (segments up to partindx + 1) is compared with what the
            // immediately preceding cell recorded at this depth; only on a match is its search key
            // reused, so consecutive cells land in the same list element.
            if (compprive && lastexpt.ContainsKey(buildorder - 1))
            {
                SortedList<int, string> lastserch = lastexpt[buildorder - 1];
                if (lastserch.ContainsKey(partindx + 1))
                {
                    string vl = lastserch[partindx + 1];
                    string[] preandserch = vl.Split(new[] { '|' });
                    if (preandserch[0] == parelge)
                    {
                        serch = preandserch[1];
                    }
                }
            }
            // The fallback key is row and depth, each padded to two digits: irow 5 at depth 1
            // gives "0501", so cells on the same row share elements while other rows get new ones.
            if (string.IsNullOrEmpty(serch))
            {
                serch = irow.ToString("D2") + (partindx + 1).ToString("D2");
            }

            // The first key recorded for a depth on this cell is kept, so the following cell can
            // chain from it.
            if (compprive)
            {
                SortedList<int, string> curpvilads = lastexpt[buildorder];
                if (!curpvilads.ContainsKey(partindx + 1))
                    curpvilads.Add(partindx + 1, parelge + "|" + serch);

            }
            // An unseen key creates a new element in this list; a known key reuses its map, even
            // if that map sits in the list of a different cell.
            if (!serchmaps.ContainsKey(serch))
            {
                Hashtable bd = new Hashtable();
                clds.Add(bd);
                serchmaps.Add(serch, bd);
            }

            htcld = serchmaps[serch];
            partindx++;
            BuildNdMap(irow, nodestr, partindx, value, htcld, buildorder, compprive);
        }

        /// <summary>
        /// 根据草单生成报文内容
        /// </summary>
        /// <param name="formInfo"></param>
        /// <returns></returns>
        public string BuildXml(DeclarationForm formInfo)
        {
            if (formInfo == null)
            {
                throw new ArgumentNullException("formInfo is null");
            }

            FtclCellData[] cds = formInfo.CellDataArray;
            int bdorder = 1;
            // The fields carry state between cells, so they are reset for each form.
            lastexpt.Clear();
            serchmaps.Clear();
            Hashtable maps = new Hashtable();
            maps.Add("USERBM", AppContext.CurrentUser.UserID);
            maps.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            maps.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            maps.Add("BBMBBM", formInfo.BbDm);
            maps.Add("BBZL_DM", formInfo.BbzlDm);
            maps.Add("ISCHANGE", formInfo.IsChange);

            Hashtable nodes = new Hashtable();
            foreach (FtclCellData cd in cds)
            {
                string velocity = cd.Velocity;
                if (!string.IsNullOrEmpty(velocity))
                {
                    // The first character is the template's '$'; the rest is the dotted path.
                    velocity = velocity.Remove(0, 1);//去掉$
                    string[] velstrs = velocity.Split(new[] {'.'});
                    string dtvalue = cd.CValue.ToString();
                    bool compriv = false;
                    // Only cells with a non-empty BudOrder take part in chaining keys with the
                    // previous cell; others always use row-based keys.
                    if (!string.IsNullOrEmpty(cd.BudOrder))
                    {
                        compriv = true;
                    }
                    // bdorder rises only for cells that have a path, so "previous" means the
                    // previous cell with a path.
                    BuildNdMap(int.Parse(cd.IRow.ToString()), velstrs, 0, dtvalue, nodes, bdorder++, compriv);
                }
            }
            maps.Add("BB_DATA", nodes);

            // The template is read as UTF-8 and written as GBK, and foreach counters in the
            // template start at 1.
            VelocityEngine velocity_ = new VelocityEngine();
            Commons.Collections.ExtendedProperties pap = new Commons.Collections.ExtendedProperties();
            pap.AddProperty("input.encoding", "UTF-8");
            pap.AddProperty("output.encoding", "GBK");
            pap.AddProperty("directive.foreach.counter.initial.value", "1");
            velocity_.Init(pap);
            // The context is built from the node tree, so the template refers to top-level path
            // segments directly.
            VelocityContext cntext = new VelocityContext(nodes);
            StringWriter writer = new StringWriter();
            string tmlepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "velocity", formInfo.BbDm + ".xml");
            // The template must exist at velocity/<BbDm>.xml under the application base directory.
            if (!File.Exists(tmlepath))
            {
                throw new FileNotFoundException("未找到报文模板" + formInfo.BbDm + ".xml");
            }
            using (FileStream fsr = new FileStream(tmlepath, FileMode.Open, FileAccess.Read))
            {
                StreamReader reader = new StreamReader(fsr);
                velocity_.Evaluate(cntext, writer, null, reader);
            }
            // The header repeats the user, project, enterprise and form values as ROOT children;
            // the ROOT element is closed after BB_DATA is appended.
            string xmlhead = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                             "<ROOT><USERBM>" + AppContext.CurrentUser.UserID + "</USERBM><XMBM>" +
                             AppContext.CurrentTODO["XMBM"] +
                             "</XMBM><SWSBM>"
                             + AppContext.CurrentUser.EnterpriseID + "</SWSBM><BBMBBM>" + formInfo.BbDm +
                             "</BBMBBM><ISCHANGE>" + formInfo.IsChange +
                             "</ISCHANGE><BBZL_DM>" +
                             formInfo.BbzlDm +
                             "</BBZL_DM>";
            string xml = writer.GetStringBuilder().ToString();
            var quoteMethodInfoDoc = new XmlDocument();
            quoteMethodInfoDoc.XmlResolver = null;
            var nsMgr = new XmlNamespaceManager(quoteMethodInfoDoc.NameTable);
            nsMgr.AddNamespace("ns", @"http://www.chinatax.gov.cn/dataspec/");
            quoteMethodInfoDoc.LoadXml(xml);
            // The rendered document uses a default namespace, so "/taxML/BB_DATA" becomes
            // "/ns:taxML/ns:BB_DATA"; the xmlns declaration is then removed from the BB_DATA
            // opening tag before it is embedded.
            string bbxml = quoteMethodInfoDoc.SelectSingleNode("/taxML/BB_DATA".Replace(@"/", "/ns:"), nsMgr).OuterXml
                                .Replace(
                                    @"<BB_DATA xmlns=""http://www.chinatax.gov.cn/dataspec/"">",
                                    "<BB_DATA>") + "</ROOT>";
            return xmlhead + bbxml;
        }

        public static FtclCellData[] getZcfzmxData(string repCode, List<Zcfzmx> list)
        {
            // An empty list returns null rather than an empty array.
            if (list.Count == 0)
            {
                return null;
            }
            List<FtclCellData> result = new List<FtclCellData>();
            int rowOffset = 0;
            int fix = 0;
            int addList = -1;
            DataTable dt = null;
            dt = DB.Default.QueryForDataTable("getZCFZMXFormula", repCode);

            // Each formula row describes one column of a template row; the inner loop writes that
            // column for every list item, filling successive rows downward.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int row = int.Parse(dt.Rows[i]["irow"].ToString());
                int flagCol = -1;
                for (int j = 0; j < list.Count; j++)
                {
                    FtclCellData cell = new FtclCellData();
                    cell.ICol = int.Parse(dt.Rows[i]["icol"].ToString());
                    cell.CValid = dt.Rows[i]["cvalid"].ToString();
                    string field = "";
                    // The field is the second path segment in upper case, e.g. "$x.qcye" gives
                    // QCYE; BQJF and BQDF read JFJE and DFJE, BZ is blank, and any other field
                    // leaves CValue unset.
                    field = dt.Rows[i]["velocity"].ToString().Split('.')[1].ToUpper();
                    switch (field)
                    {
                        case "HC":
                            cell.CValue = list[j].HC.ToString();
                            break;
                        case "XM":
                            cell.CValue = list[j].XM.ToString();
                            break;
                        case "QCYE":
                            cell.CValue = list[j].QCYE.ToString();
                            break;
                        case "BQJF":
                            cell.CValue = list[j].JFJE.ToString();
                            break;
                        case "BQDF":
                            cell.CValue = list[j].DFJE.ToString();
                            break;
                        case "QMYE":
                            cell.CValue = list[j].QMYE.ToString();
                            break;
                        case "TZS":
                            cell.CValue = list[j].TZS.ToString();
                            break;
                        case "SDS":
                            cell.CValue = list[j].SDS.ToString();
                            break;
                        case "BZ":
                            cell.CValue = "";
                            break;
                        default: break;
                    }
                    string chint = dt.Rows[i]["chint"].ToString();
                    // A hint like "FIX3" marks this column as expandable: the number after the
                    // first three characters becomes the flag suffix, and the widest column for
                    // this row is looked up to know when the row is complete.
                    if (chint.ToUpper().Contains("FIX"))
                    {
                        fix = int.Parse(chint.Substring(3));
                        cell.CFlag = "FIX" + fix;
                        flagCol = cell.ICol;
                        int iRow = int.Parse(dt.Rows[i]["irow"].ToString());
                        Hashtable parms = new Hashtable();
                        parms.Add("CRepCode", repCode);
                        parms.Add("iRow", iRow);
                        addList = (int)DB.Default.QueryForObject("getMaxColNum", parms);
                    }
                    // On the FIX column, the item that starts the column keeps FIX, later items
                    // become ADD, and the final item becomes ADDLAST.
                    if (j >= 1 && flagCol == cell.ICol)
                    {
                        if (j == list.Count - 1)
                        {
                            cell.CFlag = "ADDLAST" + fix;
                        }
                        else
                        {
                            cell.CFlag = "ADD" + fix;
                        }
                    }
                    // With three items and formula row 5, cells go to rows 5, 6 and 7 plus any
                    // offset from earlier expansions.
                    cell.IRow = row + rowOffset;
                    // After the last item of the widest column, the two extra rows in that example
                    // push every later formula row down by list.Count - 1.
                    if (j == list.Count - 1 && addList == cell.ICol)
                    {
                        rowOffset = rowOffset + (list.Count - 1);
                    }
                    result.Add(cell);
                    row++;
                }
            }
           
            return result.ToArray();
        }

    }
}
