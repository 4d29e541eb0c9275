// Stands in for the business server: report-form data, cell data, electronic files and the shared ledger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace CALRIDEX.Server
{
    public partial class Services
    {
        private void AddFormServices()
        {
            services["PRIVELIX_HBDATA_SJTB_02"] = SaveCells;
            services["PRIVELIX_HBDATA_SJTB_01"] = Cells;
            services["PRIVELIX_SBB_QYSDS_0000"] = RegenerateReturn;
            services["PRIVELIX_JZBG_01"] = ReviewData;
            services["PRIVELIX_BBXX_01"] = r => Ok(Items(store.Where("forms", "XMBM", F(r, "XMBM")), "BBZL_DM", "ISCHANGE"));
            services["PRIVELIX_MENUS_01"] = r => Ok(Items(store.Where("xmbb", "XMBM", F(r, "XMBM")), "BBZL", "TYPE"));
            services["PRIVELIX_MENUS_02"] = SaveFormChoice;
            services["PRIVELIX_DZZL_01"] = r => Ok(Items(store.Where("files", "XMBM", F(r, "XMBM")).OrderBy(f => f.V("PATH"), StringComparer.Ordinal), FileColumns));
            services["PRIVELIX_DZZL_04"] = r => DeleteFile(Fields(r));
            services["PRIVELIX_DZZL_07"] = r => Ok(new XElement("AttachMsg", new XElement("SFCZ", File.Exists(SharedLedger(F(r, "XMBM"))) ? "Y" : "N")));
        }

        #region report forms

        /// <summary>
        /// A report-form service by the role its id has in the report catalogue (seed table
        /// reportforms, the same ids as the program's catalogue): a request carrying BB_DATA saves
        /// the form; an extract id (TIQUSERVICES_ID) fills from earlier data; a save id with "10"
        /// for its last two characters and PRIVELIX_KJBB_11/12 give what the enterprise uploaded;
        /// any other id with a BBZL_DM is a query. BB_DATA carries the preparer and reviewer
        /// (BZR, BZRQ, FHR, FHRQ) from PRIVELIX_YJQM_03 where the form has none.
        /// </summary>
        private XElement Form(string serviceId, XElement request)
        {
            if (request.Element("BB_DATA") != null)
            {
                return SaveForm(serviceId, request);
            }
            if (request.Element("BBZL_DM") == null)
            {
                return Fail("99", "服务不存在：" + serviceId);
            }
            string xmbm = F(request, "XMBM");
            string bbzl = F(request, "BBZL_DM");
            Rec form;
            bool enterprise = store.Table("reportforms").Select(r => r.V("SAVESERVICES_ID")).Any(id => id.Length > 2 && id.Substring(0, id.Length - 2) + "10" == serviceId);
            if (serviceId == "PRIVELIX_KJBB_11" || serviceId == "PRIVELIX_KJBB_12" || enterprise)
            {
                form = store.Where("qyforms", "XMBM", xmbm, "BBZL_DM", bbzl).FirstOrDefault();
            }
            else if (store.Where("reportforms", "TIQUSERVICES_ID", serviceId).Any())
            {
                form = Extract(xmbm, bbzl);
            }
            else
            {
                form = store.Where("forms", "XMBM", xmbm, "BBZL_DM", bbzl).FirstOrDefault();
            }
            if (form == null)
            {
                return Fail("10", "没有报表数据");
            }
            XElement data = XElement.Parse("<BB_DATA>" + form.V("BB_DATA") + "</BB_DATA>");
            Rec signature = store.Where("yjqm", "XMBM", xmbm, "BBZL_DM", bbzl).FirstOrDefault();
            foreach (string column in new[] { "BZR", "BZRQ", "FHR", "FHRQ" })
            {
                if (data.Element(column) == null)
                {
                    data.Add(new XElement(column, signature == null ? string.Empty : signature.V(column)));
                }
            }
            return Ok(Row("AttachMsg", form, "XMBM", "BBZL_DM", "BBMBBM"), data);
        }

        /// <summary>
        /// Stores the form as BuildData sends it, one per project and report code.
        /// </summary>
        private XElement SaveForm(string serviceId, XElement request)
        {
            string xmbm = F(request, "XMBM");
            string bbzl = F(request, "BBZL_DM");
            if (xmbm.Length == 0 || bbzl.Length == 0)
            {
                return Fail("01", "项目编码和报表编码不能为空！");
            }
            XElement data = request.Element("BB_DATA");
            Rec form = Fields(request);
            form["BB_DATA"] = string.Concat(data.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
            form["FWID"] = serviceId;
            form["BCSJ"] = store.NewStamp();
            store.Delete("forms", "XMBM", xmbm, "BBZL_DM", bbzl);
            store.Table("forms").Add(form);
            store.Save("forms");
            return Ok();
        }

        /// <summary>
        /// Prefill for a form: the same form last saved in another project of the same customer,
        /// else what the enterprise uploaded for this project.
        /// </summary>
        private Rec Extract(string xmbm, string bbzl)
        {
            Rec project = store.Where("projects", "XMBM", xmbm).FirstOrDefault();
            string customer = project == null ? null : project.V("BJZR_KHBM");
            var others = store.Where("projects", "BJZR_KHBM", customer).Select(p => p.V("XMBM")).Where(p => p != xmbm).ToList();
            return store.Table("forms").Where(f => others.Contains(f.V("XMBM")) && f.V("BBZL_DM") == bbzl)
                       .OrderByDescending(f => f.V("BCSJ"), StringComparer.Ordinal).FirstOrDefault()
                   ?? store.Where("qyforms", "XMBM", xmbm, "BBZL_DM", bbzl).FirstOrDefault();
        }

        /// <summary>
        /// Replaces the forms chosen for the project, per menu type (TYPE) sent.
        /// </summary>
        private XElement SaveFormChoice(XElement request)
        {
            string xmbm = F(request, "XMBM");
            List<Rec> chosen = List(request, "MENUS");
            foreach (string type in chosen.Select(m => m.V("TYPE")).Distinct().ToList())
            {
                store.Delete("xmbb", "XMBM", xmbm, "TYPE", type);
            }
            store.Table("xmbb").AddRange(chosen.Select(m => new Rec { { "XMBM", xmbm }, { "BBZL", m.V("BBZL") }, { "TYPE", m.V("TYPE") } }));
            store.Save("xmbb");
            return Ok();
        }

        /// <summary>
        /// Replaces the cells of a report (YWLX) of the project after checking each names a cell.
        /// </summary>
        private XElement SaveCells(XElement request)
        {
            string xmbm = F(request, "XMBM");
            string ywlx = F(request, "YWLX");
            List<Rec> cells = List(request, "DATAS");
            int number;
            Rec bad = cells.FirstOrDefault(c => !int.TryParse(c.V("IROW"), out number) || number < 0 || !int.TryParse(c.V("ICOL"), out number) || number < 0);
            if (ywlx.Length == 0 || bad != null)
            {
                return Fail("01", "业务规则校验未通过：单元格行列号无效");
            }
            store.Delete("hbdata", "XMBM", xmbm, "YWLX", ywlx);
            foreach (Rec cell in cells)
            {
                cell["XMBM"] = xmbm;
                cell["YWLX"] = ywlx;
                store.Table("hbdata").Add(cell);
            }
            store.Save("hbdata");
            return Ok(Stamp(Touch(xmbm, "HB:" + ywlx)));
        }

        private XElement Cells(XElement request)
        {
            string ywlx = F(request, "YWLX");
            string stamp = ChangedSince(request, "HB:" + ywlx);
            if (stamp == null)
            {
                return Ok(Stamp(string.Empty));
            }
            return Ok(Stamp(stamp), Items(store.Where("hbdata", "XMBM", F(request, "XMBM"), "YWLX", ywlx), "REPORTCODE", "IROW", "ICOL", "IVALUE", "FLAG"));
        }

        /// <summary>
        /// Regenerates the project's return data from its stored cells: every report gets a new
        /// stamp, so each client pulls it again.
        /// </summary>
        private XElement RegenerateReturn(XElement request)
        {
            string xmbm = F(request, "XMBM");
            var reports = store.Where("hbdata", "XMBM", xmbm).Select(c => c.V("YWLX")).Distinct().ToList();
            foreach (string ywlx in reports)
            {
                Touch(xmbm, "HB:" + ywlx);
            }
            return new XElement("ROOT", new XElement("RtnCode", "00"), new XElement("RtnMsg", string.Format("已重新生成{0}张报表的数据", reports.Count)));
        }

        /// <summary>
        /// Gathers the review data of a project, shown by the report page.
        /// </summary>
        private XElement ReviewData(XElement request)
        {
            string xmbm = F(request, "XMBM");
            store.Delete("jzbg", "XMBM", xmbm);
            store.Table("jzbg").Add(new Rec
            {
                { "XMBM", xmbm },
                { "BBS", store.Where("forms", "XMBM", xmbm).Count().ToString() },
                { "TZPZS", store.Where("shtz", "XMBM", xmbm).Select(l => l.V("PZH")).Distinct().Count().ToString() },
                { "BCPZS", store.Where("bcpz", "XMBM", xmbm).Count().ToString() },
                { "JCBS", store.Where("pzjcmx", "XMBM", xmbm).Count().ToString() },
                { "SCSJ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
            });
            store.Save("jzbg");
            return Ok();
        }

        public string ReportPage(string xmbm)
        {
            Rec project = store.Where("projects", "XMBM", xmbm).FirstOrDefault() ?? new Rec();
            Rec data = store.Where("jzbg", "XMBM", xmbm).FirstOrDefault();
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>鉴证报告</title></head><body>");
            html.AppendFormat("<h2>{0} {1}</h2>", WebUtility.HtmlEncode(xmbm), WebUtility.HtmlEncode(project.V("BJZR_MC")));
            if (data == null)
            {
                html.Append("<p>尚未生成报告数据。</p>");
            }
            else
            {
                html.AppendFormat("<table><tr><td>报表</td><td>{0}</td></tr><tr><td>调整凭证</td><td>{1}</td></tr><tr><td>补充凭证</td><td>{2}</td></tr><tr><td>凭证检查</td><td>{3}</td></tr><tr><td>生成时间</td><td>{4}</td></tr></table>",
                    data.V("BBS"), data.V("TZPZS"), data.V("BCPZS"), data.V("JCBS"), data.V("SCSJ"));
            }
            return html.Append("</body></html>").ToString();
        }

        #endregion

        #region files

        private static readonly string[] FileColumns = { "ID", "DIR", "PATH", "TYPE", "TIME", "FATHER", "JC", "QYBZ", "MD5" };

        private string SharedLedger(string xmbm)
        {
            return Path.Combine(store.DataDir, "shared", xmbm + "ZT.zip");
        }

        /// <summary>
        /// A project's file on disk; PATH is '/'-separated and relative to the project's folder.
        /// </summary>
        private string ProjectFile(string xmbm, string path)
        {
            return Path.Combine(new[] { store.DataDir, "files", xmbm }.Concat(Parts(path)).ToArray());
        }

        private static string Normal(string path)
        {
            return "/" + string.Join("/", Parts(path));
        }

        private static IEnumerable<string> Parts(string path)
        {
            return path.Replace('\\', '/').Split('/').Where(p => p.Length > 0 && p != "." && p != "..");
        }

        /// <summary>
        /// The list entry of a path, made with its parent folders when missing.
        /// </summary>
        private Rec Entry(string xmbm, string path, bool isFile)
        {
            path = Normal(path);
            Rec entry = store.Where("files", "XMBM", xmbm, "PATH", path).FirstOrDefault();
            if (entry == null)
            {
                int cut = path.LastIndexOf('/');
                string parent = path.Substring(0, cut);
                string father = parent.Length == 0 ? "0" : Entry(xmbm, parent, false).V("ID");
                entry = new Rec
                {
                    { "ID", store.NextNumber("files", "ID") }, { "XMBM", xmbm }, { "DIR", path.Substring(cut + 1) }, { "PATH", path },
                    { "TYPE", isFile ? "1" : "0" }, { "FATHER", father }, { "JC", path.Count(c => c == '/').ToString() }, { "QYBZ", "Y" }, { "MD5", string.Empty }
                };
                store.Table("files").Add(entry);
            }
            entry["TIME"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return entry;
        }

        /// <summary>
        /// Form upload: the shared ledger zip (PRIVELIX_DZZL_06), otherwise a project file or, with
        /// no file part, a folder, at requestJson's XMBM and PATH.
        /// </summary>
        public XElement Upload(string serviceName, Rec args, List<byte[]> files)
        {
            string xmbm = args.V("XMBM");
            if (xmbm.Length == 0)
            {
                return Fail("01", "项目编码不能为空！");
            }
            if (serviceName == "PRIVELIX_DZZL_06")
            {
                if (files.Count == 0)
                {
                    return Fail("01", "没有上传的文件！");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(SharedLedger(xmbm)));
                File.WriteAllBytes(SharedLedger(xmbm), files[0]);
                return Ok(new XElement("AttachMsg", new XElement("MD5", Md5(SharedLedger(xmbm)))));
            }
            string path = args.V("PATH");
            if (Normal(path) == "/")
            {
                return Fail("01", "文件路径不能为空！");
            }
            Rec entry = Entry(xmbm, path, files.Count > 0);
            if (files.Count > 0)
            {
                string target = ProjectFile(xmbm, path);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, files[0]);
                entry["MD5"] = Md5(target);
            }
            store.Save("files");
            return Ok(Row("AttachMsg", entry, "ID", "PATH", "MD5"));
        }

        /// <summary>
        /// Form download: the file's path on disk, or null when there is none.
        /// </summary>
        public string Download(string serviceName, Rec args)
        {
            if (serviceName == "UPDATE_02")
            {
                string link = args.V("LINK");
                return store.Where("versions", "LINK", link).Any() ? Package(link) : null;
            }
            if (serviceName == "PRIVELIX_DZZL_05")
            {
                return SharedLedger(args.V("XMBM"));
            }
            Rec entry = store.Where("files", "XMBM", args.V("XMBM"), "PATH", Normal(args.V("PATH")), "TYPE", "1").FirstOrDefault();
            return entry == null ? null : ProjectFile(args.V("XMBM"), args.V("PATH"));
        }

        /// <summary>
        /// Deletes a file or a folder with everything under it.
        /// </summary>
        private XElement DeleteFile(Rec args)
        {
            string xmbm = args.V("XMBM");
            string path = Normal(args.V("PATH"));
            if (path == "/" || !store.Where("files", "XMBM", xmbm, "PATH", path).Any())
            {
                return Fail("01", "文件不存在！");
            }
            store.Table("files").RemoveAll(f => f.V("XMBM") == xmbm && (f.V("PATH") == path || f.V("PATH").StartsWith(path + "/", StringComparison.Ordinal)));
            store.Save("files");
            string target = ProjectFile(xmbm, path);
            if (Directory.Exists(target))
            {
                Directory.Delete(target, true);
            }
            else if (File.Exists(target))
            {
                File.Delete(target);
            }
            return Ok();
        }

        #endregion
    }
}
