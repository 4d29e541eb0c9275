/*
 * Drives the application's managers end to end: network settings written to netparam.config and
 * read back as a proxy, project database creation and re-keying, customer details saved and read
 * back, and electronic file lists compared, uploaded and downloaded. Each project test first sets
 * the current project through SetTodo, and the customer and file tests log in through
 * ServerFixture.LogIn before calling managers. The network settings and template tests put back
 * the files they change in finally blocks, so later tests in the "Server" collection see them as
 * before.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using CALRIDEX.PRIRORIO.Core.Http;
using CALRIDEX.PRIVELIX.Application.BLL.Customer;
using CALRIDEX.PRIVELIX.Application.BLL.FileManager;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Customer;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using Xunit;
using static CALRIDEX.Tests.LedgerData;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// Network settings, project databases, customer details and electronic files through the
    /// application managers, against the server stand-in.
    /// </summary>
    [Collection("Server")]
    public class ApplicationTests
    {
        /// <summary>
        /// Shared fixture of the "Server" collection; only its DataDir is used here, as the root
        /// for the electronic files test.
        /// </summary>
        private readonly ServerFixture fixture;

        public ApplicationTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void NetworkSettings_SavedReadBackAndGiveTheirProxy()
        {
            string file = Path.Combine(Base, "netparam.config");
            // Snapshot of the settings file, or null when there is none, so the finally block can
            // restore the exact bytes or delete a file the test created.
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            // In-memory settings before the test, saved and assigned back afterwards so other
            // tests keep their network configuration.
            NetParams current = NetParamsMgr.NetParams;
            try
            {
                // Server has spaces on both sides; after Reset the test expects it back trimmed.
                Assert.True(NetParamsMgr.Save(new NetParams
                {
                    Server = " http://127.0.0.1:9/privelix/packet ", ProxyEnabled = true, ProxyType = "http代理",
                    ProxyServer = "http://127.0.0.1/", ProxyPort = "8080", UserName = "u1", Password = "p1", Domain = "d1"
                }));
                // Only NetParams' own properties are written: the entity base adds nothing.
                var written = XDocument.Load(file).Root.Elements().Select(e => e.Name.LocalName);
                // Properties are filtered by DeclaringType, so any element whose name is not a
                // property declared on NetParams itself fails the subset check.
                Assert.Subset(new System.Collections.Generic.HashSet<string>(typeof(NetParams).GetProperties().Where(p => p.DeclaringType == typeof(NetParams)).Select(p => p.Name)),
                    new System.Collections.Generic.HashSet<string>(written));

                // After Reset the settings are expected to come back from the saved file, which
                // proves the round trip.
                NetParamsMgr.Reset();
                Assert.Equal("http://127.0.0.1:9/privelix/packet", NetParamsMgr.NetParams.Server);
                WebProxyInfo proxy = NetParamsMgr.WebProxyInfo;
                Assert.Equal(ProxyType.Specified, proxy.ProxyType);
                Assert.Equal(new Uri("http://127.0.0.1:8080"), proxy.Address);
                var credential = (NetworkCredential)proxy.Credentials;
                // Joining the three parts with "|" checks user name, password and domain in one
                // assertion.
                Assert.Equal("u1|p1|d1", credential.UserName + "|" + credential.Password + "|" + credential.Domain);
            }
            finally
            {
                // Order matters: Save rewrites the file, then the old bytes overwrite it or the
                // new file is deleted, then the in-memory value is put back.
                NetParamsMgr.Save(current);
                if (before == null) File.Delete(file); else File.WriteAllBytes(file, before);
                NetParamsMgr.NetParams = current;
            }

            // No proxy when it is off; the browser's proxy when chosen. Converting settings (as the
            // settings window's test does) leaves the proxy in use alone.
            WebProxyInfo inUse = NetParamsMgr.WebProxyInfo;
            // With ProxyEnabled false no proxy is expected, whatever ProxyType holds.
            Assert.Null(NetParamsMgr.ToWebProxyInfo(new NetParams { Server = "http://127.0.0.1/", ProxyEnabled = false, ProxyType = "http代理" }));
            // The browser choice ignores ProxyServer: no address and no credentials are expected.
            WebProxyInfo browser = NetParamsMgr.ToWebProxyInfo(new NetParams { Server = "http://127.0.0.1/", ProxyEnabled = true, ProxyType = "使用浏览器代理", ProxyServer = "http://127.0.0.1/" });
            Assert.Equal(ProxyType.BrowserSetting, browser.ProxyType);
            Assert.Null(browser.Address);
            Assert.Null(browser.Credentials);
            // Converting settings must not replace the proxy the manager already hands out, so the
            // same object is expected.
            Assert.Same(inUse, NetParamsMgr.WebProxyInfo);
        }

        [Fact]
        public void GenProjectDB_WithoutTemplate_ReportsIt()
        {
            string template = Path.Combine(Base, "data\\template\\template.db");
            // Moving the template aside rather than deleting it lets the finally block put it back
            // even when an assertion fails.
            File.Move(template, template + ".away");
            try
            {
                // A random project code keeps this run apart from files left by other runs.
                SetTodo("XMBM,BJZR_KHBM", "T" + Guid.NewGuid().ToString("N"), "KH001");
                var result = DB.GenProjectDB();
                Assert.False(result.Success);
                Assert.Equal("项目模板数据库不存在", result.Message);
            }
            finally
            {
                File.Move(template + ".away", template);
            }
        }

        [Fact]
        public void ChangeDbPwd_RekeysAnEncryptedLedgerForTheProject()
        {
            // A fresh code per run gives a ledger file that no other test uses.
            string xmbm = "T" + Guid.NewGuid().ToString("N");
            // The path as DB.ZtDBHelper builds it ('\' is no separator under Mono: then it is one file name).
            string file = ProjectFile(xmbm + "ZT.db");
            SetTodo("XMBM,BJZR_KHBM", xmbm, "KH001");
            try
            {
                // A new file keyed with the older password (SQLCipher keys a file only before it holds data).
                DB.Encrypt(file);
                // While the file still holds the older key, reading the ledger is expected to
                // fail.
                Assert.ThrowsAny<Exception>(() => ZtMgr.GetZtxx());

                DB.ChangeDbPwd(file);
                DB.ZtDBHelper.ExecuteSQL("CREATE TABLE JZ_ZTXX (ZTBM TEXT, ZTMC TEXT, ND TEXT, CWRJ TEXT, DRSJ TEXT, ZZKMCD TEXT, PZLXCD TEXT, PZHCD TEXT, NDJZBZ TEXT, YYBZ TEXT)");
                DB.ZtDBHelper.ExecuteSQL("INSERT INTO JZ_ZTXX (ZTBM, ZTMC, ND) VALUES ('001', '示例账套', '2025')");
                Assert.Equal("示例账套", ZtMgr.GetZtxx().Rows[0]["ZTMC"]);
                // Opening the file with no password must fail on the first read, which shows the
                // re-keyed file is still encrypted.
                using (var plain = new SQLiteConnection("Data Source=" + file))
                {
                    plain.Open();
                    var count = plain.CreateCommand();
                    count.CommandText = "SELECT COUNT(*) FROM sqlite_master";
                    Assert.Throws<SQLiteException>(() => count.ExecuteScalar());
                }
                // A file already on the current key is left as it is.
                SQLiteConnection.ClearAllPools();
                DB.ChangeDbPwd(file);
                // The one inserted row is still readable, so the second call kept the file and its
                // data as they were.
                Assert.Equal(1, ZtMgr.GetZtxx().Rows.Count);
            }
            finally
            {
                Close(xmbm);
            }
        }

        [Fact]
        public void Customer_SavedThenReadThroughTheManager()
        {
            ServerFixture.LogIn();
            SetTodo("XMBM,BJZR_KHBM", "XM2025002", "KH002");
            // Values chosen to test conversion: a date, a head count read back as an unsigned 30,
            // and a decimal with a fractional part.
            var saved = new CustomerInfo { KHBM = "KH002", KHMC = "示例商贸有限公司", DJZCLX_DM = "160", KYSLRQ = new DateTime(2010, 5, 1), CYRS = 30, ZCZB = 5000000.5m };
            Assert.True(CustomerMgr.SaveCustomerInfo(saved).Success);

            CustomerInfo read = CustomerMgr.GetCustomerInfo().Data;
            Assert.Equal(saved.KHMC, read.KHMC);
            Assert.Equal(saved.KYSLRQ, read.KYSLRQ);
            Assert.Equal(30u, read.CYRS);
            Assert.Equal(5000000.5m, read.ZCZB);
            // A property left empty is sent as an empty field and read back as empty.
            Assert.Null(read.JZC);
            // The master row is read through another manager; the saved type code is expected to
            // come back with its matching name.
            DataRow master = TODOListMgr.GetKHXXByKHBM(new Hashtable { { "KHBM", "KH002" } }).Data.Tables["KHXX"].Rows[0];
            Assert.Equal("股份有限公司", master["DJZCLX_MC"]);
        }

        [Fact]
        public void ElectronicFiles_DifferencesUploadedThenDownloaded()
        {
            ServerFixture.LogIn();
            string xmbm = "T" + Guid.NewGuid().ToString("N");
            SetTodo("XMBM,BJZR_KHBM", xmbm, "KH001");
            // The test stops here if the project database cannot be generated.
            Assert.True(DB.GenProjectDB().Success);
            // A unique folder under the fixture's data directory holds this run's local files.
            string root = Path.Combine(fixture.DataDir, "dzzl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "a"));
            File.WriteAllText(Path.Combine(root, "a", "b.txt"), "审计底稿");

            // The local list as the file screen's rescan writes it: relative "/" paths, MD5 "00".
            DataTable local = DzzlMgr.GetLocalEmptyTable();
            // Fields follow the column order of the empty table; the first row is folder a, the
            // second the file b.txt inside it.
            local.Rows.Add("1", "a", "/a", "0", "", 1, "0", "Y", "00");
            local.Rows.Add("2", "b.txt", "/a/b.txt", "1", "", 2, "1", "Y", "00");
            // Cleared before each save, as again below, so the stored list holds only the rows of
            // the local table.
            DB.DBHelper.Delete("delLocalDir", null);
            DzzlMgr.SaveLocalNewZlqd(local);
            // Backslashes become '/' so the root has the same form as the stored relative paths.
            DzzlMgr.SaveLocFileMd5(root.Replace("\\", "/"));
            DzzlMgr.SaveRemoteDir(DzzlMgr.GetDzzlQd(), 0);

            // Before upload both entries are expected in the list, folder first.
            DataTable up = DzzlMgr.GetCYDirectoryxx(2).Tables[0];
            Assert.Equal(new[] { "/a", "/a/b.txt" }, up.Rows.Cast<DataRow>().Select(r => r["PATH"].ToString()));
            Assert.True(DzzlMgr.UploadDirectory("/a", Path.Combine(root, "a")).Success);
            var file = DzzlMgr.UploadFile("/a/b.txt", Path.Combine(root, "a", "b.txt"));
            // The MD5 the upload returns is copied into the row so the saved remote list matches
            // the local file; after that nothing is left to upload.
            up.Rows[1]["MD5"] = file.Data.Tables["AttachMsg"].Rows[0]["MD5"].ToString();
            DzzlMgr.SaveRemoteDir(up, 1);
            Assert.Equal(0, DzzlMgr.GetCYDirectoryxx(2).Tables[0].Rows.Count);

            // Without the local file, the download list offers it again, and the download restores it.
            local.Rows.RemoveAt(1);
            DB.DBHelper.Delete("delLocalDir", null);
            DzzlMgr.SaveLocalNewZlqd(local);
            DzzlMgr.SaveRemoteDir(DzzlMgr.GetDzzlQd(), 0);
            // Single: only the file dropped from the local list differs, the folder still matches.
            DataRow down = DzzlMgr.GetCYDirectoryxx(1).Tables[0].Rows.Cast<DataRow>().Single();
            string copy = Path.Combine(root, "copy.txt");
            Assert.True(DzzlMgr.DownloadFile(down["PATH"].ToString(), copy).Success);
            Assert.Equal("审计底稿", File.ReadAllText(copy));

            // Removing the remote folder empties the list, leaving no remote entries behind.
            DzzlMgr.DelRemoteDir("/a");
            Assert.Empty(DzzlMgr.GetDzzlQd().Rows);
            Close(xmbm);
        }
    }
}
