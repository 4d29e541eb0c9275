// Stands in for the business server: project, customer, regulation, reference and signature services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CALRIDEX.Server
{
    public partial class Services
    {
        private static readonly string[] ProjectInfoColumns = { "XMBM", "QSRQ_Q", "QSRQ_Z", "YJQYSDS", "LRZE", "QYSDSJNFS_DM", "QYSDSHSFS_DM" };

        private static readonly string[] RegulationColumns = { "FGBM", "BT", "WH", "FWRQ", "JC", "FWDW", "YXX", "ZW" };

        private void AddProjectServices()
        {
            services["PRIVELIX_XM_01"] = r => Ok(Row("AttachMsg", store.Where("projectinfo", "XMBM", F(r, "XMBM")).FirstOrDefault() ?? new Rec { { "XMBM", F(r, "XMBM") } }, ProjectInfoColumns));
            services["PRIVELIX_XM_02"] = r => Upsert("projectinfo", Fields(r), ProjectInfoColumns, "XMBM");
            services["PRIVELIX_KH_01"] = r => Ok(Row("AttachMsg", store.Where("customers", "KHBM", F(r, "KHBM")).FirstOrDefault() ?? new Rec { { "KHBM", F(r, "KHBM") } }));
            services["PRIVELIX_KH_02"] = SaveCustomer;
            services["PRIVELIX_FG_01"] = SearchRegulations;
            services["PRIVELIX_FG_02"] = Regulation;
            services["PRIVELIX_YYYJ_01"] = References;
            services["PRIVELIX_YYYJ_02"] = SaveReferences;
            services["PRIVELIX_YYYJ_03"] = r => Ok(Items(store.Where("yyyj", "XMBM", F(r, "XMBM")), "YYBM"));
            services["PRIVELIX_YJQM_01"] = Signatures;
            services["PRIVELIX_YJQM_02"] = r => Ok(Items(store.Where("xmry", "XMBM", F(r, "XMBM")), "XMGWLX_DM", "CYXM"));
            services["PRIVELIX_YJQM_03"] = SaveSignatures;
        }

        /// <summary>
        /// Replaces the named columns of the row with the same keys, or adds it.
        /// </summary>
        private XElement Upsert(string table, Rec values, string[] columns, params string[] keys)
        {
            string[] pairs = keys.SelectMany(k => new[] { k, values.V(k) }).ToArray();
            Rec row = store.Where(table, pairs).FirstOrDefault();
            if (row == null)
            {
                row = new Rec();
                store.Table(table).Add(row);
            }
            foreach (string column in columns.Length > 0 ? columns : values.Keys.ToArray())
            {
                row[column] = values.V(column);
            }
            store.Save(table);
            return Ok();
        }

        private XElement SaveCustomer(XElement request)
        {
            Rec values = Fields(request);
            if (values.V("KHBM").Length == 0)
            {
                return Fail("01", "客户编码不能为空！");
            }
            values.Remove("USERBM");
            values.Remove("SWSBM");
            return Upsert("customers", values, new string[0], "KHBM");
        }

        /// <summary>
        /// TJLX 1 searches titles, 2 the full text, 3 document numbers.
        /// </summary>
        private XElement SearchRegulations(XElement request)
        {
            string text = F(request, "TJ");
            string column = F(request, "TJLX") == "2" ? "ZW" : F(request, "TJLX") == "3" ? "WH" : "BT";
            List<Rec> found = store.Table("regulations").Where(r => r.V(column).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return Page(request, found, RegulationColumns.Concat(new[] { "YYDZ" }).ToArray());
        }

        private XElement Regulation(XElement request)
        {
            Rec regulation = store.Where("regulations", "FGBM", F(request, "FGBM")).FirstOrDefault();
            return regulation == null ? Fail("01", "法规不存在！") : Ok(Row("AttachMsg", regulation, RegulationColumns));
        }

        /// <summary>
        /// The references of a project's button: regulations joined with the library, electronic
        /// files named from the file list, and the remark. Empty sections are left out.
        /// </summary>
        private XElement References(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string yybm = F(request, "YYBM");
            var regulations = store.Where("yyyjfg", "XMBM", xmbm, "YYBM", yybm).Select(link =>
            {
                var row = new Rec(store.Where("regulations", "FGBM", link.V("FGBM")).FirstOrDefault() ?? new Rec { { "FGBM", link.V("FGBM") } });
                row["YYDZ"] = link.V("YYDZ");
                return row;
            }).ToList();
            var files = store.Where("yyyjzl", "XMBM", xmbm, "YYBM", yybm).Select(link =>
            {
                Rec file = store.Where("files", "XMBM", xmbm, "ID", link.V("DZZLBM")).FirstOrDefault();
                return new Rec { { "DZZLBM", link.V("DZZLBM") }, { "DZZLMC", file == null ? string.Empty : file.V("DIR") } };
            }).ToList();
            Rec head = store.Where("yyyj", "XMBM", xmbm, "YYBM", yybm).FirstOrDefault() ?? new Rec();
            return Ok(
                regulations.Count > 0 ? new XElement("FGS", Items(regulations, RegulationColumns.Concat(new[] { "YYDZ" }).ToArray())) : null,
                files.Count > 0 ? new XElement("DZZLS", Items(files, "DZZLBM", "DZZLMC")) : null,
                new XElement("AttachMsg", new XElement("BZ", head.V("BZ"))));
        }

        private XElement SaveReferences(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string yybm = F(request, "YYBM");
            XElement yys = request.Element("YYS");
            foreach (string table in new[] { "yyyj", "yyyjfg", "yyyjzl" })
            {
                store.Delete(table, "XMBM", xmbm, "YYBM", yybm);
            }
            List<Rec> regulations = List(yys, "FGS");
            List<Rec> files = List(yys, "DZZLS");
            string remark = yys == null ? string.Empty : F(yys, "BZ");
            foreach (Rec row in regulations)
            {
                store.Table("yyyjfg").Add(new Rec { { "XMBM", xmbm }, { "YYBM", yybm }, { "FGBM", row.V("FGBM") }, { "YYDZ", row.V("YYDZ") } });
            }
            foreach (Rec row in files)
            {
                store.Table("yyyjzl").Add(new Rec { { "XMBM", xmbm }, { "YYBM", yybm }, { "DZZLBM", row.V("DZZLBM") } });
            }
            if (regulations.Count > 0 || files.Count > 0 || remark.Length > 0)
            {
                store.Table("yyyj").Add(new Rec { { "XMBM", xmbm }, { "YYBM", yybm }, { "BZ", remark } });
            }
            store.Save("yyyj");
            store.Save("yyyjfg");
            store.Save("yyyjzl");
            return Ok();
        }

        /// <summary>
        /// One row per working paper of the project (those it holds forms for or has chosen), in code order, with its
        /// stored signatures. A chosen group, whose code heads other chosen codes, is no paper.
        /// </summary>
        private XElement Signatures(XElement request)
        {
            string xmbm = F(request, "XMBM");
            var codes = store.Where("forms", "XMBM", xmbm).Select(f => f.V("BBZL_DM"))
                .Concat(store.Where("xmbb", "XMBM", xmbm).Select(m => m.V("BBZL")))
                .Concat(store.Where("yjqm", "XMBM", xmbm).Select(q => q.V("BBZL_DM"))).Distinct().ToList();
            var papers = codes.Where(c => !codes.Any(o => o.Length > c.Length && o.StartsWith(c, StringComparison.Ordinal))).OrderBy(c => c, StringComparer.Ordinal);
            return Ok(Items(papers.Select(p => store.Where("yjqm", "XMBM", xmbm, "BBZL_DM", p).FirstOrDefault() ?? new Rec { { "BBZL_DM", p } }).ToList(), "BBZL_DM", "BZR", "BZRQ", "FHR", "FHRQ"));
        }

        private XElement SaveSignatures(XElement request)
        {
            List<Rec> rows = List(request, "YJQM");
            foreach (Rec row in rows)
            {
                Upsert("yjqm", row, new[] { "XMBM", "BBZL_DM", "BZR", "BZRQ", "FHR", "FHRQ" }, "XMBM", "BBZL_DM");
            }
            foreach (string xmbm in rows.Select(r => r.V("XMBM")).Distinct())
            {
                Touch(xmbm, "PLQM");
            }
            return Ok();
        }
    }
}
