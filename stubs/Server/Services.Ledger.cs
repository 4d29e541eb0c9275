// Stands in for the business server: ledger-side data kept on the server and its synchronisation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace CALRIDEX.Server
{
    public partial class Services
    {
        private static readonly string[] MappingColumns = { "XTKM_DM", "QYKM_DM", "QYKM_MC", "QYKMLB", "KMXZ", "COLOR", "OPACITY" };

        /// <summary>
        /// The table each synchronised kind (YWLX of PRIVELIX_SJTB_01) is kept in.
        /// </summary>
        private static readonly Dictionary<string, string> SyncTables = new Dictionary<string, string>
        {
            { "PZTZS", "shtz" }, { "KJKMS", "kmdy" }, { "PLQM", "yjqm" }, { "OFFSET", "hzdx" }, { "BCPZS", "bcpz" }
        };

        private void AddLedgerServices()
        {
            services["PRIVELIX_BCPZ_01"] = SupplementaryVouchers;
            services["PRIVELIX_BCPZ_02"] = r => AddLines(r, "bcpz", "BCPZS", new Rec { { "ND", F(r, "ND") } });
            services["PRIVELIX_BCPZ_03"] = r => DeleteLines(r, "bcpz", "BCPZS");
            services["PRIVELIX_KMDY_01"] = r => Ok(Items(store.Where("kmdy", "XMBM", F(r, "XMBM"), "ND", F(r, "ND")), MappingColumns));
            services["PRIVELIX_KMDY_02"] = SaveMapping;
            services["PRIVELIX_KMDY_04"] = PriorYearMapping;
            services["PRIVELIX_KMDY_05"] = OtherProjectsMapping;
            services["PRIVELIX_SHTZ_01"] = AdjustmentVouchers;
            services["PRIVELIX_SHTZ_02"] = SaveAdjustmentVoucher;
            services["PRIVELIX_SHTZ_03"] = r => DeleteLines(r, "shtz", "PZTZS");
            services["PRIVELIX_HZDX_01"] = SaveOffsets;
            services["PRIVELIX_HZDX_02"] = r => Ok(Items(store.Where("hzdx", "XMBM", F(r, "XMBM")), "XTKMDM", "JFDXJE", "DFDXJE", "JDFX"));
            services["PRIVELIX_PZJCB_01"] = CheckPaper;
            services["PRIVELIX_PZJCB_02"] = SaveCheckPaper;
            services["PRIVELIX_PZJCB_03"] = r => DeleteLines(r, "pzjcmx", null);
            services["PRIVELIX_SJTB_01"] = Synchronise;
            services["PRIVELIX_HZXMQS_01"] = GroupFigures;
        }

        /// <summary>
        /// Records that a kind of synchronised data of a project changed now; answers the new stamp.
        /// </summary>
        private string Touch(string xmbm, string ywlx)
        {
            string stamp = store.NewStamp();
            store.Delete("stamps", "XMBM", xmbm, "YWLX", ywlx);
            store.Table("stamps").Add(new Rec { { "XMBM", xmbm }, { "YWLX", ywlx }, { "TBSJ", stamp } });
            store.Save("stamps");
            return stamp;
        }

        /// <summary>
        /// The stamp of a kind of the request's project when it changed after the client's last
        /// stamp SCTBSJ (or the client has none), else null.
        /// </summary>
        private string ChangedSince(XElement request, string ywlx)
        {
            Rec stamp = store.Where("stamps", "XMBM", F(request, "XMBM"), "YWLX", ywlx).FirstOrDefault();
            string sctbsj = F(request, "SCTBSJ");
            if (stamp == null || (sctbsj.Length > 0 && string.CompareOrdinal(stamp.V("TBSJ"), sctbsj) <= 0))
            {
                return null;
            }
            return stamp.V("TBSJ");
        }

        private static XElement Stamp(string tbsj)
        {
            return new XElement("AttachMsg", new XElement("TBSJ", tbsj));
        }

        /// <summary>
        /// Adds the PZS lines under new numbers XH, with the project and the extra values.
        /// </summary>
        private XElement AddLines(XElement request, string table, string ywlx, Rec extra)
        {
            string xmbm = F(request, "XMBM");
            foreach (Rec line in List(request, "PZS"))
            {
                line["XMBM"] = xmbm;
                line["XH"] = store.NextNumber(table, "XH");
                foreach (var pair in extra)
                {
                    line[pair.Key] = pair.Value;
                }
                store.Table(table).Add(line);
            }
            store.Save(table);
            Touch(xmbm, ywlx);
            return Ok();
        }

        private XElement DeleteLines(XElement request, string table, string ywlx)
        {
            string xmbm = F(request, "XMBM");
            foreach (Rec line in List(request, "PZS"))
            {
                store.Delete(table, "XMBM", xmbm, "XH", line.V("XH"));
            }
            store.Save(table);
            if (ywlx != null)
            {
                Touch(xmbm, ywlx);
            }
            return Ok();
        }

        /// <summary>
        /// Supplementary voucher lines of the project, narrowed by whichever of year, period,
        /// voucher word, voucher number and date are given.
        /// </summary>
        private XElement SupplementaryVouchers(XElement request)
        {
            var filters = new Dictionary<string, string>
            {
                { "ND", F(request, "ND") }, { "PZQJ", F(request, "QJ") }, { "PZZ", F(request, "PZZ") }, { "PZH", F(request, "PZH") }, { "PZFSRQ", F(request, "PZRQ") }
            };
            var rows = store.Where("bcpz", "XMBM", F(request, "XMBM")).Where(r => filters.All(f => f.Value.Length == 0 || r.V(f.Key) == f.Value));
            return Ok(Items(rows, "XH", "PZFSRQ", "PZQJ", "ND", "PZZ", "PZH", "KM_DM", "ZY", "KMXZ", "JE", "FZFL_DM", "FZXM_DM", "DFKM"));
        }

        private XElement SaveMapping(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string nd = F(request, "ND");
            store.Delete("kmdy", "XMBM", xmbm, "ND", nd);
            foreach (Rec row in List(request, "KJKMS"))
            {
                row["XMBM"] = xmbm;
                row["ND"] = nd;
                store.Table("kmdy").Add(row);
            }
            store.Save("kmdy");
            Touch(xmbm, "KJKMS");
            return Ok();
        }

        /// <summary>
        /// The mapping of the given year kept for any project of the same customer.
        /// </summary>
        private XElement PriorYearMapping(XElement request)
        {
            var projects = store.Where("projects", "BJZR_KHBM", F(request, "BJZR_KHBM")).Select(p => p.V("XMBM")).ToList();
            var rows = store.Table("kmdy").Where(r => projects.Contains(r.V("XMBM")) && r.V("ND") == F(request, "ND"))
                .Select(r => new Rec(r) { { "Color", r.V("COLOR") }, { "Opacity", r.V("OPACITY") } });
            return Ok(Items(rows, "XTKM_DM", "QYKM_DM", "QYKM_MC", "QYKMLB", "KMXZ", "Color", "Opacity"));
        }

        /// <summary>
        /// Mappings kept for the other projects of the same firm.
        /// </summary>
        private XElement OtherProjectsMapping(XElement request)
        {
            string xmbm = F(request, "XMBM");
            Rec project = store.Where("projects", "XMBM", xmbm).FirstOrDefault();
            string firm = project == null ? string.Empty : project.V("SWSBM");
            var firmProjects = store.Where("projects", "SWSBM", firm).Select(p => p.V("XMBM")).Where(p => p != xmbm).ToList();
            var rows = store.Table("kmdy").Where(r => firmProjects.Contains(r.V("XMBM")))
                .Select(r => new Rec(r) { { "Color", r.V("COLOR") }, { "Opacity", r.V("OPACITY") } });
            return Ok(Items(rows, "XMBM", "XTKM_DM", "QYKM_DM", "QYKM_MC", "QYKMLB", "KMXZ", "Color", "Opacity"));
        }

        private XElement AdjustmentVouchers(XElement request)
        {
            var rows = store.Where("shtz", "XMBM", F(request, "XMBM"))
                .Where(r => F(request, "PZH").Length == 0 || r.V("PZH") == F(request, "PZH"))
                .Where(r => F(request, "KM_DM").Length == 0 || r.V("KM_DM").StartsWith(F(request, "KM_DM"), StringComparison.Ordinal))
                .Where(r => F(request, "ZY").Length == 0 || r.V("ZY").Contains(F(request, "ZY")));
            return Ok(Items(rows, "XH", "PZFSRQ", "PZZ", "PZH", "KM_DM", "ZY", "KMXZ", "JE", "SFCYJS", "SFZDJZ", "YYBM"));
        }

        /// <summary>
        /// Stores a whole adjustment voucher: a new one gets the next voucher number, lines sent
        /// with their XH keep it, lines no longer sent are dropped.
        /// </summary>
        private XElement SaveAdjustmentVoucher(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string pzh = F(request, "PZH");
            if (pzh.Length == 0)
            {
                pzh = store.NextNumber("shtz", "PZH", "XMBM", xmbm);
            }
            List<Rec> lines = List(request, "PZS");
            decimal debit = lines.Where(l => l.V("KMXZ") == "J").Sum(l => Amount(l.V("JE")));
            decimal credit = lines.Where(l => l.V("KMXZ") == "D").Sum(l => Amount(l.V("JE")));
            if (debit != credit)
            {
                return Fail("01", "借贷不平衡，不能保存！");
            }
            store.Delete("shtz", "XMBM", xmbm, "PZH", pzh);
            foreach (Rec line in lines)
            {
                line["XMBM"] = xmbm;
                line["PZH"] = pzh;
                line["PZZ"] = F(request, "PZZ");
                line["PZFSRQ"] = F(request, "PZFSRQ");
                if (line.V("XH").Length == 0)
                {
                    line["XH"] = store.NextNumber("shtz", "XH");
                }
                store.Table("shtz").Add(line);
            }
            store.Save("shtz");
            Touch(xmbm, "PZTZS");
            return Ok(new XElement("AttachMsg", new XElement("PZH", pzh)));
        }

        private static decimal Amount(string text)
        {
            decimal value;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : 0m;
        }

        private XElement SaveOffsets(XElement request)
        {
            List<Rec> rows = List(request, "LIST");
            foreach (string xmbm in rows.Select(r => r.V("XMBM")).Distinct().ToList())
            {
                store.Delete("hzdx", "XMBM", xmbm);
                store.Table("hzdx").AddRange(rows.Where(r => r.V("XMBM") == xmbm));
                Touch(xmbm, "OFFSET");
            }
            store.Save("hzdx");
            return Ok();
        }

        private static readonly string[] PaperColumns = { "BSHDWMC", "SSSQ_Q", "SSSQ_Z", "BZR", "BZRQ", "FHR", "FHRQ", "HDNRSM", "SHJL", "DBFSXCL" };

        private static readonly string[] PaperLineColumns =
        {
            "XH", "RQ", "PZH", "ZY", "KMXZ", "KMMC", "DFKM", "JFJE", "DFJE", "SSJE", "NSTZJE", "HDNR_1", "HDNR_2", "HDNR_3", "HDNR_4", "HDNR_5", "HDNR_6", "HDNR_7", "BZ"
        };

        private XElement CheckPaper(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string bbzl = F(request, "BBZL_DM");
            Rec head = store.Where("pzjc", "XMBM", xmbm, "BBZL_DM", bbzl).FirstOrDefault() ?? new Rec();
            var lines = store.Where("pzjcmx", "XMBM", xmbm, "BBZL_DM", bbzl).OrderBy(l => Int(l.V("XH"), 0));
            return Ok(Row("BB_DATA", head, PaperColumns), Items(lines, PaperLineColumns));
        }

        /// <summary>
        /// Stores the paper's header and its whole line list; new lines get an XH.
        /// </summary>
        private XElement SaveCheckPaper(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string bbzl = F(request, "BBZL_DM");
            XElement data = request.Element("BB_DATA");
            Rec head = data == null ? new Rec() : Fields(data);
            head["XMBM"] = xmbm;
            head["BBZL_DM"] = bbzl;
            store.Delete("pzjc", "XMBM", xmbm, "BBZL_DM", bbzl);
            store.Table("pzjc").Add(head);
            store.Delete("pzjcmx", "XMBM", xmbm, "BBZL_DM", bbzl);
            foreach (Rec line in List(data, "PZS"))
            {
                line["XMBM"] = xmbm;
                line["BBZL_DM"] = bbzl;
                if (line.V("XH").Length == 0)
                {
                    line["XH"] = store.NextNumber("pzjcmx", "XH");
                }
                store.Table("pzjcmx").Add(line);
            }
            store.Save("pzjc");
            store.Save("pzjcmx");
            return Ok();
        }

        /// <summary>
        /// When the kind changed after the client's last stamp SCTBSJ: the new stamp and the whole
        /// current set (no ITEM when the set is empty; rows kept without a year get the ND sent).
        /// Otherwise an empty TBSJ.
        /// </summary>
        private XElement Synchronise(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string ywlx = F(request, "YWLX");
            string table;
            if (!SyncTables.TryGetValue(ywlx, out table))
            {
                return Fail("01", "未知的同步类型：" + ywlx);
            }
            string stamp = ChangedSince(request, ywlx);
            if (stamp == null)
            {
                return Ok(Stamp(string.Empty));
            }
            var rows = store.Where(table, "XMBM", xmbm)
                .Where(r => ywlx != "KJKMS" || F(request, "ND").Length == 0 || r.V("ND") == F(request, "ND"))
                .Select(r => new Rec(r.Where(c => c.Key != "USERBM" && c.Key != "SWSBM").ToDictionary(c => c.Key, c => c.Value)))
                .Select(r =>
                {
                    if (!r.ContainsKey("ND") && F(request, "ND").Length > 0)
                    {
                        r["ND"] = F(request, "ND");
                    }
                    return r;
                });
            return Ok(Stamp(stamp), Items(rows));
        }

        /// <summary>
        /// Per subject, the adjustments of each group company of a summary project (FZ1..FZn in
        /// project-list order, debit positive) and their total HJ.
        /// </summary>
        private XElement GroupFigures(XElement request)
        {
            var members = store.Where("projects", "KHDZXMBM", F(request, "XMBM"))
                .Where(p => p.V("XMLXFL") == "02" || p.V("XMLXFL") == "03").Select(p => p.V("XMBM")).ToList();
            var lines = store.Table("shtz").Where(l => members.Contains(l.V("XMBM"))).ToList();
            var rows = lines.Select(l => l.V("KM_DM")).Distinct().OrderBy(k => k, StringComparer.Ordinal).Select(km =>
            {
                var row = new Rec { { "XTKM_DM", km } };
                decimal total = 0m;
                for (int i = 0; i < members.Count; i++)
                {
                    decimal sum = lines.Where(l => l.V("XMBM") == members[i] && l.V("KM_DM") == km)
                        .Sum(l => l.V("KMXZ") == "D" ? -Amount(l.V("JE")) : Amount(l.V("JE")));
                    row["FZ" + (i + 1)] = sum.ToString(CultureInfo.InvariantCulture);
                    total += sum;
                }
                row["HJ"] = total.ToString(CultureInfo.InvariantCulture);
                return row;
            }).ToList();
            return Ok(Items(rows));
        }
    }
}
