using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.Server;
using Xunit;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

// The program keeps its login and current project (AppContext) and its network settings in static
// fields, and its data files at fixed places of the base folder, so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALRIDEX.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free port of 127.0.0.1 with a fresh data folder and points
    /// NetParamsMgr at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "calridex-server-" + Guid.NewGuid().ToString("N"));
            Server = new StandInServer(FreePort(), DataDir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed"));
            Server.Start();
            string root = "http://127.0.0.1:" + Server.Port + "/privelix/";
            NetParamsMgr.NetParams = new NetParams
            {
                Server = root + "packet",
                UpgradeServer = root + "packet",
                UploadServer = root + "upload",
                DownloadServer = root + "download",
                UpgradeDownloadServer = root + "download"
            };
        }

        public StandInServer Server { get; private set; }

        public string DataDir { get; private set; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Logs in the seeded user (U0001) as the login screen does.</summary>
        public static void LogIn()
        {
            Assert.True(UserMgr.Login(new User { UserName = "zhangsan", Password = "123456", AuthCode = "" }).Success);
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(DataDir, true);
        }
    }

    /// <summary>The test classes that share the server stand-in.</summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// A project's files made from the build's encrypted templates, and a small ledger imported into
    /// them as the Excel import does it, with opening balances and the monthly balances the import
    /// derives (ZtMgr.JgKMYE). Year 2024, standard chart "01".
    /// Vouchers: 01-05 记-1 提现 1001 借 500 / 100201 贷 500; 02-10 记-1 销售 1122 借 2000 / 6001 贷 2000;
    /// 02-18 记-2 收款 100201 借 1000 / 1122 贷 1000; 03-03 记-1 付款 2202 借 1000 / 100201 贷 1000.
    /// Openings: 1001 1000 借, 1002 and 100201 10000 借, 2202 5000 贷.
    /// </summary>
    internal static class LedgerData
    {
        public const string Nd = "2024";
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        public static string ProjectFile(string name)
        {
            return Path.Combine(Base, "data\\projects\\" + name);
        }

        /// <summary>Makes a project current from a to-do row with these columns and values.</summary>
        public static void SetTodo(string columns, params object[] values)
        {
            AppContext.CurrentTODO = Table(columns, values).DefaultView[0];
        }

        /// <summary>
        /// Opens a project as TODOListViewModel.OpenProject does: current row, then both files from
        /// the templates (a new project when none is given).
        /// </summary>
        public static string Open(string xmbm = null)
        {
            xmbm = xmbm ?? "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Close(xmbm);
            SetTodo("XMBM,QSRQ_Q,BJZR_SYDKJDM", xmbm, Nd + "-01-01", "01");
            var result = DB.GenProjectDB();
            Assert.True(result.Success, result.Message);
            result = DB.GenProjectZTDB();
            Assert.True(result.Success, result.Message);
            return xmbm;
        }

        /// <summary>
        /// Makes a project current (a new one, or the given one for the logged-in user), with its
        /// files from the templates, and imports the ledger into it.
        /// </summary>
        public static string OpenAndImport(string xmbm = null)
        {
            // The program runs with a Chinese culture: the cell functions read the year from the
            // first four characters of the project's start date text.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            if (xmbm == null)
            {
                AppContext.CurrentUser = new User { UserID = "U0001", EnterpriseID = "SWS01", RealName = "张三" };
            }
            xmbm = Open(xmbm);

            ZtMgr.SaveExcelKMXX(Table("科目编码,科目名称,会计年度,科目性质",
                new object[] { "1001", "现金", Nd, "借" }, new object[] { "1002", "银行存款", Nd, "借" },
                new object[] { "100201", "工行", Nd, "借" }, new object[] { "1122", "应收款项", Nd, "借" },
                new object[] { "2202", "应付账款", Nd, "贷" }, new object[] { "6001", "主营业务收入", Nd, "贷" }), Nd);
            ZtMgr.SaveExcelPZXX(Table("日期,凭证字,凭证号,摘要,科目编码,金额,借贷方向",
                new object[] { Nd + "-01-05", "记", "1", "提现", "1001", "500", "借" },
                new object[] { Nd + "-01-05", "记", "1", "提现", "100201", "500", "贷" },
                new object[] { Nd + "-02-10", "记", "1", "销售", "1122", "2000", "借" },
                new object[] { Nd + "-02-10", "记", "1", "销售", "6001", "2000", "贷" },
                new object[] { Nd + "-02-18", "记", "2", "收款", "100201", "1000", "借" },
                new object[] { Nd + "-02-18", "记", "2", "收款", "1122", "1000", "贷" },
                new object[] { Nd + "-03-03", "记", "1", "付款", "2202", "1000", "借" },
                new object[] { Nd + "-03-03", "记", "1", "付款", "100201", "1000", "贷" }), Nd);
            // Period 1 as the backup file brings it (credit balances negative), periods 2-12 derived.
            foreach (object[] r in new[]
            {
                new object[] { "1001", "J", 1000m, 500m, 0m, 1500m }, new object[] { "1002", "J", 10000m, 0m, 500m, 9500m },
                new object[] { "100201", "J", 10000m, 0m, 500m, 9500m }, new object[] { "1122", "J", 0m, 0m, 0m, 0m },
                new object[] { "2202", "D", -5000m, 0m, 0m, -5000m }, new object[] { "6001", "D", 0m, 0m, 0m, 0m }
            })
            {
                DB.ZtDBHelper.Insert("InsertKMYE", new Hashtable { { "ND", Nd }, { "PZQJ", 1 }, { "KM_DM", r[0] }, { "QCJDBZ", r[1] }, { "QCJE", r[2] },
                    { "JFJE", r[3] }, { "DFJE", r[4] }, { "QMJDBZ", r[1] }, { "QMJE", r[5] }, { "BNLJJF", r[3] }, { "BNLJDF", r[4] } });
            }
            DeriveLevels();
            ZtMgr.JgKMYE(Nd, "000");
            return xmbm;
        }

        /// <summary>Account levels as ZtImpViewModel.CmpDataFun and ExcelZddzViewModel.Jgqykm derive them.</summary>
        public static void DeriveLevels()
        {
            DataTable cd = ZtMgr.GetQYKMCD();
            for (int i = 0; i < cd.Rows.Count; i++)
            {
                var ht = new Hashtable { { "JC", i + 1 }, { "CD", cd.Rows[i]["CD"] } };
                ZtMgr.UpdateKMJC(ht);
                if (i > 0)
                {
                    ht.Add("LT", cd.Rows[i - 1]["CD"]);
                    ZtMgr.UpdateSJKMDME(ht);
                }
            }
            for (int i = cd.Rows.Count - 1; i > 0; i--)
                ZtMgr.UpdateQYKMMJBZ(new Hashtable { { "JC", i + 1 }, { "CD", cd.Rows[i]["CD"] }, { "LT", cd.Rows[i - 1]["CD"] } });
            ZtMgr.UpdateQYKMMJBZ1();
            ZtMgr.UpdateQYKMQC();
            ZtMgr.UpdateDM_QYKM();
            ZtMgr.InsertDM_QYKM_ROOT(Nd);
            ZtMgr.UpdateJZ_PZRQ();
        }

        public static void Close(string xmbm)
        {
            AppContext.CurrentTODO = null;
            AppContext.FormulaDataSources = null;
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            foreach (string file in new[] { xmbm + ".db", xmbm + "ZT.db" })
                foreach (string suffix in new[] { "", "-wal", "-shm" })
                    File.Delete(ProjectFile(file) + suffix);
        }

        public static DataTable Table(string columns, params object[][] rows)
        {
            var table = new DataTable();
            foreach (string column in columns.Split(','))
                table.Columns.Add(column);
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        /// <summary>The keys the ledger views send: subject, year, period range.</summary>
        public static Hashtable Query(string kmdm, int from, int to)
        {
            var hs = new Hashtable { { "kjnd", Nd }, { "kjqjq", from }, { "kjqjz", to } };
            if (kmdm != null)
                hs.Add("kmdm", kmdm);
            return hs;
        }

        /// <summary>The journal's keys as XszViewModel.CxClick sends them, no filter given.</summary>
        public static Hashtable Journal(int from, int to)
        {
            var hs = Query(null, from, to);
            foreach (string key in new[] { "pzrqs", "pzrqe", "pzjes", "pzjee", "tdr", "zy" })
                hs.Add(key, string.Empty);
            return hs;
        }

        public static Hashtable MappingKeys()
        {
            return new Hashtable { { "XMBM", AppContext.CurrentTODO["XMBM"] }, { "ND", Nd }, { "SWSBM", "SWS01" }, { "KJZD_DM", "01" }, { "USERBM", "U0001" } };
        }

        public static string MappedTo(string qykm)
        {
            return KmdyMgr.GetQykm(new Hashtable { { "ND", Nd }, { "KJZD_DM", "01" } }).Select("KM_DM='" + qykm + "'")[0]["XTKM_DM"].ToString();
        }
    }
}
