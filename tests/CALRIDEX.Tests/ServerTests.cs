using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.BLL.FGK;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.BLL.Project;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.BLL.UnionModification;
using CALRIDEX.PRIVELIX.Application.BLL.Yyyj;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.PRIVELIX.Application.Entity.UnionModification;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using CALRIDEX.Server;
using Xunit;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using Utils = CALRIDEX.PRIVELIX.Application.Common.Utils;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// The business services through the application managers, against the server stand-in.
    /// </summary>
    [Collection("Server")]
    public class ServerTests
    {
        /// <summary>
        /// Gives the tests the running server's Store, for seeding and inspecting tables directly,
        /// and DataDir, where client-side and package files are written.
        /// </summary>
        private readonly ServerFixture fixture;

        public ServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// UserMgr.Login sets AppContext.CurrentUser on success, which the following tests rely on;
        /// authCode defaults to empty for users who need no key.
        /// </summary>
        private static ReturnValue<User> Login(string name, string password, string authCode = "")
        {
            return UserMgr.Login(new User { UserName = name, Password = password, AuthCode = authCode });
        }

        /// <summary>
        /// Logs in the seeded user and makes a project of the list current, as the project list does.
        /// </summary>
        private static void OpenProject(string xmbm)
        {
            // Must come first: GetTODOList is called with CurrentUser.UserID, and the managers
            // used afterwards act as this user.
            ServerFixture.LogIn();
            var list = TODOListMgr.GetTODOList(new Hashtable { { "USERBM", AppContext.CurrentUser.UserID }, { "PACKGENO", 1 }, { "PACKGESIZE", 20 } });
            AppContext.TODOList = list.Data.Tables["ITEM"];
            AppContext.CurrentTODO = AppContext.TODOList.DefaultView.Cast<DataRowView>().First(r => r["XMBM"].ToString() == xmbm);
        }

        [Fact]
        public void Login_ChecksPasswordAndKey()
        {
            // The seeded user zhangsan maps to user U0001 in enterprise S001.
            var ok = Login("zhangsan", "123456");
            Assert.True(ok.Success);
            Assert.Equal("U0001", AppContext.CurrentUser.UserID);
            Assert.Equal("S001", ok.Data.EnterpriseID);

            var wrong = Login("zhangsan", "wrong");
            Assert.False(wrong.Success);
            Assert.Equal("01", wrong.MessageCode);

            // lisi gets MessageCode "10" without an auth code and succeeds only when one is given.
            Assert.Equal("10", Login("lisi", "123456").MessageCode);
            Assert.True(Login("lisi", "123456", "0A1B2C").Success);
        }

        [Fact]
        public void FunctionList_GivesTheMenuTree()
        {
            ServerFixture.LogIn();
            DataTable menu = FunctionMgr.GetFunctionList().Data.Tables["ITEM"];
            var codes = menu.Rows.Cast<DataRow>().Select(r => r["MLBM"].ToString()).ToList();
            Assert.Contains(menu.Rows.Cast<DataRow>(), r => r["GNBM"].ToString() == "TODOListView" && r["SFZY"].ToString() == "Y");
            // Every FMLBM is either one of the two root codes or another row's MLBM, so no menu
            // row points at a parent that is missing from the list.
            Assert.All(menu.Rows.Cast<DataRow>(), r => Assert.True(r["FMLBM"].ToString() == "CP02009" || r["FMLBM"].ToString() == "XM" || codes.Contains(r["FMLBM"].ToString())));
        }

        [Fact]
        public void TodoList_PagesAndRefusesUnseenProjects()
        {
            ServerFixture.LogIn();
            // With a page size of 1, pages 1 and 2 each hold one project, and TOTALCOUNT still
            // reports both as the string "2".
            var first = TODOListMgr.GetTODOList(new Hashtable { { "USERBM", "U0001" }, { "PACKGENO", 1 }, { "PACKGESIZE", 1 } }).Data;
            var second = TODOListMgr.GetTODOList(new Hashtable { { "USERBM", "U0001" }, { "PACKGENO", 2 }, { "PACKGESIZE", 1 } }).Data;
            Assert.Equal("2", first.Tables["AttachMsg"].Rows[0]["TOTALCOUNT"]);
            Assert.Single(first.Tables["ITEM"].Select("KHDZXMBM=''"));
            Assert.NotEqual(first.Tables["ITEM"].Rows[0]["XMBM"], second.Tables["ITEM"].Rows[0]["XMBM"]);

            // U0002 asking for a project it cannot see still gets Success; the refusal shows only
            // as a missing ITEM table.
            var refused = TODOListMgr.GetXMXXByXMBM(new Hashtable { { "USERBM", "U0002" }, { "XMBM", "XM2025001" } });
            Assert.True(refused.Success);
            Assert.Null(refused.Data.Tables["ITEM"]);
            var seen = TODOListMgr.GetXMXXByXMBM(new Hashtable { { "USERBM", "U0002" }, { "XMBM", "XM2025002" } });
            Assert.Equal("KH002", seen.Data.Tables["ITEM"].Rows[0]["BJZR_KHBM"]);
        }

        [Fact]
        public void ChangePassword_ChecksTheOldOne()
        {
            // The login sets CurrentUser, which ChangePassword acts on; the last step restores
            // 123456 because the store is shared with other tests that log lisi in.
            Login("lisi", "123456", "0A");
            Assert.False(UserMgr.ChangePassword("wrong", "654321").Success);
            Assert.True(UserMgr.ChangePassword("123456", "654321").Success);
            Assert.False(Login("lisi", "123456", "0A").Success);
            Assert.True(Login("lisi", "654321", "0A").Success);
            Assert.True(UserMgr.ChangePassword("654321", "123456").Success);
        }

        [Fact]
        public void Upgrade_OffersANewerVersionAndItsPackage()
        {
            // Written straight into the server's versions table; LINK is the package name that
            // Download asks the server for.
            fixture.Server.Store.Table("versions").Add(new Rec { { "CPBM", "CP02009" }, { "CPMC", "税务鉴证系统" }, { "BBH", "99.1.0" }, { "SM", "修正" }, { "IS_UP", "Y" }, { "LINK", "CP02009-99.1.0" } });
            string zip = Path.Combine(fixture.DataDir, "client", "99.1.0.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            // The package file does not exist yet, so the download fails.
            Assert.False(UpgradeMgr.Download(zip, "CP02009-99.1.0").Success);

            string package = Path.Combine(fixture.DataDir, "packages", "CP02009-99.1.0.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            // Creates the package at packages/<LINK>.zip with one empty entry, which is enough to
            // check the bytes arrive intact.
            using (ZipArchive archive = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                archive.CreateEntry("setup.exe");
            }
            UpgradeInfo info = UpgradeMgr.GetNewVersionInfo().Data;
            Assert.Equal("99.1.0", info.BBH);
            Assert.Equal("Y", info.IS_UP);
            Assert.True(UpgradeMgr.Download(zip, info.LINK).Success);
            // The MD5 reported by GetNewVersionInfo must match the downloaded file, so the
            // server's hash and the transfer agree.
            Assert.True(MD5Helper.CompareFileMd5(zip, info.MD5));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.Contains(archive.Entries, e => e.FullName == "setup.exe");
            }
        }

        [Fact]
        public void ErrorReport_IsStored()
        {
            var sent = ExceptionMgr.SendErrorReport(new ErrorInfo { Message = "测试错误", Detail = "at Test()" }, DateTime.Now);
            Assert.True(sent.Success, sent.Message);
            // Message is stored as CWXX and Detail as DZGZ in the errors table.
            Assert.Contains(fixture.Server.Store.Table("errors"), r => r.V("CWXX") == "测试错误" && r.V("DZGZ") == "at Test()");
        }

        [Fact]
        public void TestNetwork_FailsWithoutAServer()
        {
            // Without arguments TestNetwork reaches the fixture's server; with a URL on an unused
            // port it reports false instead of throwing.
            Assert.True(Utils.TestNetwork());
            string url = "http://127.0.0.1:" + ServerFixture.FreePort() + "/privelix/packet";
            Assert.False(Utils.TestNetwork(url, null));
            // SendPacket also turns the refused connection into a failed result that carries the
            // connection error text.
            Assert.Equal("无法连接到远程服务器", Utils.SendPacket<object>("PRIVELIX_XT_00", null, url).Message);
        }

        [Fact]
        public void ProjectInfo_SavedThenRead()
        {
            OpenProject("XM2025001");
            // YJQYSDS is left unset; the read-back asserts it stays null instead of becoming zero.
            var saved = new ProjectInfo { QSRQ_Q = new DateTime(2025, 1, 1), QSRQ_Z = new DateTime(2025, 12, 31), LRZE = 1234.5m, QYSDSJNFS_DM = "1" };
            Assert.True(ProjectInfoMgr.SaveProjectInfo(saved).Success);
            ProjectInfo read = ProjectInfoMgr.GetProjectInfo().Data;
            Assert.Equal(saved.QSRQ_Z, read.QSRQ_Z);
            Assert.Equal(1234.5m, read.LRZE);
            Assert.Null(read.YJQYSDS);
            Assert.Equal("1", read.QYSDSJNFS_DM);
        }

        [Fact]
        public void Regulation_FoundByTitleAndOpened()
        {
            // TJLX "1" searches on the title text; Single requires exactly one matching
            // regulation.
            var found = FGKCXMgr.GetFGKList(new Hashtable { { "USERBM", "U0001" }, { "TJLX", "1" }, { "TJ", "实施条例" }, { "PACKGENO", 1 }, { "PACKGESIZE", 10 } });
            DataRow row = found.Data.Tables["ITEM"].Rows.Cast<DataRow>().Single();
            // GetFGMX returns a DataTable, while GetFGKList returns a DataSet with an ITEM table.
            DataRow detail = FGKCXMgr.GetFGMX(new Hashtable { { "USERBM", "U0001" }, { "FGBM", row["FGBM"] } }).Data.Rows[0];
            Assert.Equal(row["BT"], detail["BT"]);
            Assert.Equal(new DateTime(2007, 12, 6), Convert.ToDateTime(detail["FWRQ"]));
            // With no match, the ITEM table is absent rather than empty.
            Assert.Null(FGKCXMgr.GetFGKList(new Hashtable { { "TJLX", "3" }, { "TJ", "不存在" } }).Data.Tables["ITEM"]);
        }

        [Fact]
        public void References_SavedThenListedPerButton()
        {
            OpenProject("XM2025001");
            // Each cited regulation carries its FGBM and the cited article in YYDZ; the file table
            // only needs its DZZLBM column and is saved with no rows.
            var regulations = new DataTable();
            regulations.Columns.Add("FGBM");
            regulations.Columns.Add("YYDZ");
            regulations.Rows.Add("FG0003", "第九条");
            var files = new DataTable();
            files.Columns.Add("DZZLBM");
            Assert.True(YyyjMgr.SaveYyyj("BTN_07", regulations, files, "已核对").Success);

            string xml = YyyjMgr.GetYyyjData(new Hashtable { { "USERBM", "U0001" }, { "XMBM", "XM2025001" }, { "YYBM", "BTN_07" } }).Data;
            DataRow cited = DataObject.GetObject(xml, "FGS", System.Text.Encoding.UTF8).Tables["ITEM"].Rows[0];
            Assert.Equal("第九条", cited["YYDZ"]);
            // BT was never sent; the server fills it from regulation FG0003 when the reference is
            // read back.
            Assert.Equal("企业所得税税前扣除凭证管理办法", cited["BT"]);
            // GetYyyjByXmbm lists the references per button, so BTN_07 must appear for the
            // project.
            Assert.Contains(YyyjMgr.GetYyyjByXmbm("XM2025001").Data.Rows.Cast<DataRow>(), r => r["YYBM"].ToString() == "BTN_07");
        }

        [Fact]
        public void Signatures_SavedThenRead()
        {
            OpenProject("XM2025001");
            var person = new PaperPersonInfo { TypeID = "060101", Writer = "张三", WriteDate = "2026-01-05", Checker = "王五", CheckDate = "2026-01-06" };
            Assert.True(UnionModifyMgr.SavePaperPersons(new List<PaperPersonInfo> { person }).Success);
            PaperPersonInfo read = UnionModifyMgr.GetPaperPersions().Single(p => p.TypeID == "060101");
            Assert.Equal("王五", read.Checker);
            // 选择底稿 saves a ticked group with its forms; only the forms are papers to sign.
            Assert.True(HbMgr.Save(new List<HuaBiaoMenu> { new HuaBiaoMenu { BBZL_DM = "0601" }, new HuaBiaoMenu { BBZL_DM = "060102" } }, string.Empty).Success);
            // 060101 remains from the earlier save, and 060102 is added as a form; the group code
            // 0601 does not appear.
            Assert.Equal(new[] { "060101", "060102" }, UnionModifyMgr.GetPaperPersions().Select(p => p.TypeID).Where(c => c.StartsWith("06")));
            Assert.Contains(UnionModifyMgr.GetPersions(), p => p != null);
        }

        [Fact]
        public void AdjustmentsAndOffsets_KeptNumberedAndBalanced()
        {
            OpenProject("XM2025002");
            // A debit (J) and a credit (D) of 100 each balance the voucher, so the first save is
            // accepted.
            var lines = new List<Pztz>
            {
                new Pztz { Pzfsrq = "2025-12-31", KmDm = "1122", Zy = "调增应收", Kmxz = "J", Je = 100m },
                new Pztz { Pzfsrq = "2025-12-31", KmDm = "6001", Zy = "调增收入", Kmxz = "D", Je = 100m }
            };
            Assert.True(ShtzMgr.SaveShtz(lines, "BTN_01").Success);
            DataTable voucher = ShtzMgr.GetShtzData(new Hashtable { { "XMBM", "XM2025002" }, { "PZH", "1" } }).Data;
            Assert.Equal(4, voucher.Rows.Count);
            // Cutting the debit to 50 unbalances the voucher, and the save is refused.
            lines[0].Je = 50m;
            Assert.False(ShtzMgr.SaveShtz(lines, "BTN_01").Success);

            // Deletion is by XH, and every returned row is removed, so reading the project back
            // afterwards yields null Data.
            var remove = voucher.Rows.Cast<DataRow>().Select(r => new Pztz { Xh = r["XH"].ToString() }).ToList();
            Assert.True(ShtzMgr.DeleteData(remove).Success);
            Assert.Null(ShtzMgr.GetShtzData(new Hashtable { { "XMBM", "XM2025002" } }).Data);

            Assert.True(OffsetSummaryMgr.SaveSummaryList(new List<OffsetSummaryInfo> { new OffsetSummaryInfo { Number = "1122", AmountOffsetDebtor = 30, AmountOffsetCreditor = 0, AmountDirection = "J" } }).Success);
            // Reading the summaries back gives the single saved entry with its debit offset of 30.
            Assert.Equal(30, OffsetSummaryMgr.GetOffsetSummaries().Single().AmountOffsetDebtor);
        }

        [Fact]
        public void FormData_SavedThenQueried()
        {
            OpenProject("XM2025001");
            // Utils.SendPacket also accepts a ready XML body, so the form data under BB_DATA is
            // sent as is.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ROOT><USERBM>U0001</USERBM><XMBM>XM2025001</XMBM><SWSBM>S001</SWSBM><BBMBBM>T1</BBMBBM><ISCHANGE>True</ISCHANGE><BBZL_DM>100003</BBZL_DM><BB_DATA><HJ>88</HJ><BZR>张三</BZR></BB_DATA></ROOT>";
            Assert.True(Utils.SendPacket<DataTable>("PRIVELIX_KJBB_01", xml).Success);
            var query = new Hashtable { { "USERBM", "U0001" }, { "XMBM", "XM2025001" }, { "BBZL_DM", "100003" } };
            Hashtable read = Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_02", query).Data;
            Assert.Equal("T1", read["BBMBBM"]);
            Assert.Equal("张三", read["BZR"]);
            Assert.Contains("<HJ>88</HJ>", read["XML"].ToString());
            // Saving form 100003 with ISCHANGE True leaves form 100005 marked changed in the table
            // states.
            Assert.Contains(HbMgr.GetAllTableDataState(), t => t.NumberType == "100005" && t.IsChange);
            // MessageCode "10" is what PRIVELIX_KJBB_11 returns for this query, and what KJBB_02
            // returns for XM2025002, which has no form saved in this test.
            Assert.Equal("10", Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_11", query).MessageCode);
            query["XMBM"] = "XM2025002";
            Assert.Equal("10", Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_02", query).MessageCode);
        }

        [Fact]
        public void SharedLedger_UploadedFoundAndDownloaded()
        {
            OpenProject("XM2025002");
            // Requires that nothing has been uploaded yet for XM2025002 in the shared store, so
            // this assertion depends on test order within the collection.
            Assert.False(ZtMgr.ExistSharedZT().Data);
            string zip = Path.Combine(fixture.DataDir, "client", "XM2025002ZT.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.WriteAllText(zip, "ledger");
            var args = new Dictionary<string, string> { { "USERBM", "U0001" }, { "SWSBM", "S001" }, { "XMBM", "XM2025002" }, { "DZZLMC", "XM2025002ZT.zip" } };
            // Upload and download take the same arguments; DZZLMC names the stored file, and
            // matching MD5 hashes show the bytes came back unchanged.
            Assert.True(Utils.UploadFile("PRIVELIX_DZZL_06", zip, args).Success);
            Assert.True(ZtMgr.ExistSharedZT().Data);
            string copy = Path.Combine(fixture.DataDir, "client", "shared.zip");
            Assert.True(Utils.DownloadFile("PRIVELIX_DZZL_05", copy, args).Success);
            Assert.Equal(MD5Helper.GetMd5Hash(zip), MD5Helper.GetMd5Hash(copy));
        }
    }
}
