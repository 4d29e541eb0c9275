// Stands in for the business server: dispatch, reply shapes and the system and login services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace CALRIDEX.Server
{
    /// <summary>
    /// The services by id. Each takes the request &lt;ROOT&gt; and answers the business reply
    /// &lt;ROOT&gt;&lt;RtnCode/&gt;&lt;RtnMsg/&gt;[AttachMsg][BB_DATA][ITEM...]&lt;/ROOT&gt;.
    /// </summary>
    public partial class Services
    {
        /// <summary>
        /// Columns of a project row as the project list and the project window read them.
        /// </summary>
        private static readonly string[] TodoColumns =
        {
            "XMBM", "KHDZXMBM", "BJZR_KHBM", "BJZR_MC", "WTYW", "XMLX_FLMC", "XMLXFL", "XMFZR", "BJZR_SYDKJDM", "YWLX_MC",
            "BJZR_ZCDZ", "BJZR_NSRSBH", "BGBS_SWJG_MC", "BJZR_FRDBR", "BJZR_LXR", "BJZR_DH", "STF_MC", "STF_FRDBR", "BJZR_HY_DM", "BJZR_ZCZB"
        };

        private readonly Store store;
        private readonly Dictionary<string, Func<XElement, XElement>> services;

        public Services(Store store)
        {
            this.store = store;
            services = new Dictionary<string, Func<XElement, XElement>>
            {
                { "PRIVELIX_XT_00", r => Ok() },
                { "PRIVELIX_XT_01", Login },
                { "PRIVELIX_XT_02", Menu },
                { "PRIVELIX_XT_03", ProjectList },
                { "PRIVELIX_XT_04", ChangePassword },
                { "PRIVELIX_XT_05", ProjectByCode },
                { "PRIVELIX_XT_06", CustomerMaster },
                { "PRIVELIX_CZLC_01", r => Append("oplog", r) },
                { "UPDATE_01", NewVersions },
                { "UPDATE_03", r => Append("errors", r) },
            };
            AddProjectServices();
            AddLedgerServices();
            AddFormServices();
        }

        public XElement Run(string serviceId, XElement request)
        {
            Func<XElement, XElement> service;
            if (services.TryGetValue(serviceId, out service))
            {
                return service(request);
            }
            return Form(serviceId, request);
        }

        #region reply and request shapes

        public static XElement Ok(params object[] content)
        {
            return new XElement("ROOT", new XElement("RtnCode", "00"), new XElement("RtnMsg", string.Empty), content);
        }

        public static XElement Fail(string code, string message)
        {
            return new XElement("ROOT", new XElement("RtnCode", code), new XElement("RtnMsg", message));
        }

        /// <summary>
        /// A one-row table element; with no columns named, every column of the row.
        /// </summary>
        private static XElement Row(string name, Rec row, params string[] columns)
        {
            IEnumerable<string> names = columns.Length > 0 ? columns : row.Keys.ToArray();
            return new XElement(name, names.Select(c => new XElement(c, row.V(c))));
        }

        private static IEnumerable<XElement> Items(IEnumerable<Rec> rows, params string[] columns)
        {
            return rows.Select(r => Row("ITEM", r, columns)).ToList();
        }

        /// <summary>
        /// The simple child values of an element.
        /// </summary>
        private static Rec Fields(XElement element)
        {
            var rec = new Rec();
            foreach (XElement child in element.Elements().Where(c => !c.HasElements))
            {
                rec[child.Name.LocalName] = child.Value;
            }
            return rec;
        }

        /// <summary>
        /// The rows of a list sent as &lt;NAME&gt;&lt;ITEM&gt;...&lt;/ITEM&gt;...&lt;/NAME&gt;.
        /// </summary>
        private static List<Rec> List(XElement element, string name)
        {
            XElement list = element == null ? null : element.Element(name);
            return list == null ? new List<Rec>() : list.Elements("ITEM").Select(Fields).ToList();
        }

        private static string F(XElement request, string name)
        {
            XElement e = request.Element(name);
            return e == null ? string.Empty : e.Value;
        }

        private static int Int(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) && value > 0 ? value : fallback;
        }

        /// <summary>
        /// One page of rows with its AttachMsg TOTALCOUNT; PACKGENO counts from 1.
        /// </summary>
        private static XElement Page(XElement request, List<Rec> rows, params string[] columns)
        {
            int size = Int(F(request, "PACKGESIZE"), 20);
            int page = Int(F(request, "PACKGENO"), 1);
            return Ok(new XElement("AttachMsg", new XElement("TOTALCOUNT", rows.Count)), Items(rows.Skip((page - 1) * size).Take(size), columns));
        }

        private XElement Append(string table, XElement request)
        {
            Rec row = Fields(request);
            foreach (XElement nested in request.Elements().Where(c => c.HasElements))
            {
                row[nested.Name.LocalName] = string.Concat(nested.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
            }
            row["JSSJ"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            store.Table(table).Add(row);
            store.Save(table);
            return Ok();
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        #endregion

        #region system and login

        private XElement Login(XElement request)
        {
            Rec user = store.Where("users", "YHM", F(request, "YHM")).FirstOrDefault();
            if (user == null || user.V("MM") != F(request, "MM"))
            {
                return Fail("01", "用户名或密码错误！");
            }
            string authCode = F(request, "AUTHCODE");
            if (user.V("SFSYKEY") == "Y" && (authCode.Length == 0 || !authCode.All(Uri.IsHexDigit)))
            {
                return Fail("10", "该用户必须使用安全盘登录！");
            }
            return Ok(Row("ITEM", user, "USERBM", "MC", "SWSBM", "SWSMC"));
        }

        private Rec User(XElement request)
        {
            return store.Where("users", "USERBM", F(request, "USERBM")).FirstOrDefault();
        }

        private XElement Menu(XElement request)
        {
            if (User(request) == null)
            {
                return Fail("01", "用户不存在！");
            }
            return Ok(Items(store.Table("menus"), "GNBM", "GNMC", "MLMC", "SFZY", "FMLBM", "MLBM", "SXH"));
        }

        /// <summary>
        /// Projects the user works on: the project's YHBM lists its users, comma separated.
        /// </summary>
        private List<Rec> Visible(string userId)
        {
            return store.Table("projects").Where(p => p.V("YHBM").Split(',').Contains(userId)).ToList();
        }

        private XElement ProjectList(XElement request)
        {
            return Page(request, Visible(F(request, "USERBM")), TodoColumns);
        }

        private XElement ProjectByCode(XElement request)
        {
            return Ok(Items(Visible(F(request, "USERBM")).Where(p => p.V("XMBM") == F(request, "XMBM")), TodoColumns));
        }

        private XElement ChangePassword(XElement request)
        {
            Rec user = User(request);
            if (user == null || user.V("MM") != F(request, "YMM"))
            {
                return Fail("01", "原密码不正确！");
            }
            if (F(request, "NEW_PASSWORD").Length == 0)
            {
                return Fail("02", "新密码不能为空！");
            }
            user["MM"] = F(request, "NEW_PASSWORD");
            store.Save("users");
            return Ok();
        }

        /// <summary>
        /// The customer master record as table KHXX, with the name of its registration type.
        /// </summary>
        private XElement CustomerMaster(XElement request)
        {
            Rec customer = store.Where("customers", "KHBM", F(request, "KHBM")).FirstOrDefault();
            if (customer == null)
            {
                return Ok();
            }
            var row = new Rec(customer);
            Rec type = store.Where("djzclx", "DM", customer.V("DJZCLX_DM")).FirstOrDefault();
            row["DJZCLX_MC"] = type == null ? string.Empty : type.V("MC");
            return Ok(Row("KHXX", row));
        }

        /// <summary>
        /// For each product sent, the published versions above the one the client runs, newest
        /// first, with the size and MD5 of the package file.
        /// </summary>
        private XElement NewVersions(XElement request)
        {
            var items = new List<XElement>();
            foreach (Rec product in List(request, "BBXX"))
            {
                Version running = ParseVersion(product.V("CPBB"));
                var newer = store.Where("versions", "CPBM", product.V("CPBM"))
                    .Where(v => ParseVersion(v.V("BBH")) > running)
                    .OrderByDescending(v => ParseVersion(v.V("BBH")));
                foreach (Rec version in newer)
                {
                    string package = Package(version.V("LINK"));
                    var row = new Rec(version);
                    row["MD5"] = package == null ? "" : Md5(package);
                    row["SIZE"] = package == null ? "0" : new FileInfo(package).Length.ToString();
                    items.Add(Row("ITEM", row, "CPBM", "CPMC", "BBH", "SM", "IS_UP", "LINK", "MD5", "SIZE"));
                }
            }
            return Ok(items);
        }

        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse(text, out version) ? version : new Version(0, 0);
        }

        /// <summary>
        /// The package file of a version in the data folder's packages/, or null when none was published.
        /// </summary>
        private string Package(string link)
        {
            string file = Path.Combine(store.DataDir, "packages", link + ".zip");
            return File.Exists(file) ? file : null;
        }

        #endregion
    }
}
