/*
 * Checks project opening, ledger import from a backup zip and from Excel sheets, the subject level
 * repair and the data check, by calling the managers and SQL statements one step at a time. Each
 * test opens its project through OpenProject or OpenAndImport and records the project code in a
 * per-instance list. xUnit builds a new instance for every test and calls Dispose afterwards, and
 * Dispose closes every recorded project. MapFields and ImportExcel replay the Excel path: headers
 * are matched to standard fields, each sheet row becomes a Hashtable that a per-sheet callback
 * completes, and all rows go in through one transaction. Assertions then read the ledger back
 * through the query statements the views use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application.BLL.Project;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using Xunit;
using static CALRIDEX.Tests.LedgerData;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// The ledger jobs on the encrypted files the build makes (data\sys\app.db and the two templates):
    /// opening a project, importing a ledger from a backup zip and from Excel, the level repair and the
    /// data check, through the managers and statements in the order the view models call them.
    /// </summary>
    public class LedgerImportTests : IDisposable
    {
        /// <summary>
        /// Project codes opened by this instance, in opening order. The backup test depends on
        /// index 0 being the source project and index 1 the target.
        /// </summary>
        private readonly List<string> projects = new List<string>();

        /// <summary>
        /// Runs after each test, even a failing one, so projects opened before a failed assertion
        /// are still closed. Close is called once per list entry.
        /// </summary>
        public void Dispose()
        {
            foreach (string xmbm in this.projects)
                Close(xmbm);
        }

        /// <summary>
        /// The code is recorded before it is returned, so Dispose closes the project even when the
        /// caller ignores the result.
        /// </summary>
        private string OpenProject()
        {
            string xmbm = Open();
            this.projects.Add(xmbm);
            return xmbm;
        }

        /// <summary>
        /// Reads an SQL script embedded in the assembly that holds this class, named by the fixed
        /// prefix plus name plus .sql, and returns its lines in order without line endings. A
        /// missing resource makes GetManifestResourceStream return null, and the StreamReader
        /// constructor then throws.
        /// </summary>
        private static List<string> Resource(string name)
        {
            var lines = new List<string>();
            using (var reader = new StreamReader(typeof(LedgerImportTests).Assembly.GetManifestResourceStream("CALRIDEX.PRIVELIX.Desktop.Sqls." + name + ".sql")))
                while (!reader.EndOfStream)
                    lines.Add(reader.ReadLine());
            return lines;
        }

        /// <summary>
        /// Takes the first row that matches a DataTable.Select filter. When nothing matches,
        /// indexing the empty array throws IndexOutOfRangeException, so the test fails instead of
        /// reading a zero.
        /// </summary>
        private static decimal Amount(DataTable table, string filter, string column)
        {
            return Convert.ToDecimal(table.Select(filter)[0][column]);
        }

        /// <summary>
        /// Reads the NUM column of the first row, the shape the count statements return. An empty
        /// table throws instead of giving 0.
        /// </summary>
        private static int Num(DataTable count)
        {
            return Convert.ToInt32(count.Rows[0]["NUM"]);
        }

        [Fact]
        public void OpeningAProjectMakesItsFilesFromTheTemplatesAtTheScriptVersion()
        {
            string xmbm = OpenProject();

            Assert.True(File.Exists(ProjectFile(xmbm + ".db")));
            Assert.True(File.Exists(ProjectFile(xmbm + "ZT.db")));
            // The expected version is the text after the 10-character prefix --Version: on the
            // last such line of the update script, so the expectation follows the script as it
            // grows.
            string scriptVersion = File.ReadAllLines(Path.Combine(Base, "data\\projects\\updateSql.sql"))
                .Where(l => l.StartsWith("--Version:")).Last().Substring(10);
            // A freshly opened ledger is already current, so Update returns false and the stored
            // version equals the script's.
            Assert.False(DBUpdater.Update());
            Assert.Equal(scriptVersion, DBUpdater.GetDBVersion());
            // The template seeds the KJZD list with 01, 02 and 03 in that order and the HYDM list
            // with code C under FDM 000000. The header table starts empty and the check item list
            // has two rows.
            Assert.Equal(new[] { "01", "02", "03" }, DMMgr.GetCommonList("KJZD").Select(d => d.DM));
            Assert.Contains(DMMgr.GetHYDMList(), d => d.DM == "C" && d.FDM == "000000");
            Assert.Empty(ZtMgr.GetZtxx(1).Rows);
            Assert.Equal(2, DataCheck.GetCheckXm().Rows.Count);

            // A ledger of an older kind, without the version table, is brought to the script version.
            foreach (string table in new[] { "XT_VERSION", "JZ_SJJC", "DM_XTKM", "DM_KMLB", "JZ_XTKM_QYKM" })
                DB.ZtDBHelper.ExecuteSQL("DROP TABLE " + table);

            // With the five tables dropped, Update returns true, the version reads 1.0.1, and the
            // check item count is two again.
            Assert.True(DBUpdater.Update());
            Assert.Equal("1.0.1", DBUpdater.GetDBVersion());
            Assert.Equal(2, DataCheck.GetCheckXm().Rows.Count);
        }

        [Fact]
        public void ALedgerFromABackupZipShowsItsSubjectsBalancesAndVouchers()
        {
            // The backup: a ledger file of an older kind, without the system chart and the check items.
            this.projects.Add(OpenAndImport());
            // OpenAndImport's code is recorded so Dispose closes that project. The assertion
            // expects InsertZTXXEX to return false, yet the header name 测试账套 is read back later
            // from the copied file, so the row is written.
            Assert.False(ZtMgr.InsertZTXXEX(new Hashtable { { "ZTBM", "001" }, { "ZTMC", "测试账套" }, { "ND", Nd }, { "CWRJ", "" }, { "DRSJ", Nd + "-12-31" }, { "YYBZ", 'Y' } }));
            foreach (string table in new[] { "DM_XTKM", "DM_KMLB", "JZ_SJJC", "XT_VERSION" })
                DB.ZtDBHelper.ExecuteSQL("DROP TABLE " + table);
            // Connections of the helpers stay open until their commands are finalized, so the last pages may
            // still be in the write-ahead log: they are written into the file before it is copied.
            DB.ZtDBHelper.ExecuteSQL("PRAGMA wal_checkpoint(TRUNCATE)");
            // The source is the first project's ZT file. It is copied under the name XM.DB because
            // the import step copies exactly that entry out of the unpacked zip.
            string source = ProjectFile(this.projects[0] + "ZT.db");
            // A GUID-named folder under the temp path keeps the zip work separate. It is deleted
            // after the import steps.
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            // Zipping a file that does not exist returns text that starts with Error instead of
            // throwing.
            Assert.StartsWith("Error", ZipHelper.ZipFile(Path.Combine(work, "none.db"), Path.Combine(work, "none.zip")));
            File.Copy(source, Path.Combine(work, "XM.DB"));
            string zip = Path.Combine(work, "backup.zip");
            // A successful zip returns exactly Success.
            Assert.Equal("Success", ZipHelper.ZipFile(Path.Combine(work, "XM.DB"), zip));

            // ZtImpViewModel: LoadFile unpacks, ImpData copies XM.DB over the project's ledger and runs the scripts.
            OpenProject();
            // Files are unpacked into unZip under Base. A folder left from an earlier run is
            // removed first, so the XM.DB copied next comes from this zip.
            string unZip = Path.Combine(Base, "unZip");
            if (Directory.Exists(unZip))
                Directory.Delete(unZip, true);
            ZipHelper.UnZip(zip, unZip, null);
            // The overwrite flag is required because OpenProject has just created the second
            // project's ZT file.
            File.Copy(Path.Combine(unZip, "XM.DB"), ProjectFile(this.projects[1] + "ZT.db"), true);
            // The steps follow the order ImpData calls them in. Each table is created before it is
            // filled, the additional tables come before the version and subject class tables, and
            // the subject, date and auxiliary fixes all run before JgKMYE for year Nd and code
            // 001.
            ZtMgr.CreateDM_XTKM();
            ZtMgr.InitDM_XTKM(Resource("DM_XTKM"));
            ZtMgr.ExcuteSqls(Resource("Additional_Tables"));
            ZtMgr.InitXT_VERSION(Resource("XT_VERSION"));
            ZtMgr.InitDM_KMLB(Resource("DM_KMLB"));
            ZtMgr.CreateJZ_SJJC();
            ZtMgr.InsertJZ_SJJC(Resource("JZ_SJJC"));
            ZtMgr.UpdateJC();
            ZtMgr.UpdateDM_QYKM();
            ZtMgr.InsertDM_QYKM_ROOT(Nd);
            ZtMgr.UpdateJZ_PZRQ();
            ZtMgr.UpdateDM_FZXX_ROOT();
            ZtMgr.JgKMYE(Nd, "001");
            // The temporary folder with the source copy and the zip is removed once the ledger has
            // been imported.
            Directory.Delete(work, true);

            DataTable ztxx = ZtMgr.GetZtxx(1);
            // Each value is compared through ToString, so the year and IsCheck are matched as
            // text.
            Assert.Equal(new[] { "测试账套", Nd, "False" }, new[] { ztxx.Rows[0]["ZTMC"], ztxx.Rows[0]["ND"], ztxx.Rows[0]["IsCheck"] }.Select(v => v.ToString()));
            // The backup holds six Qykm rows and eight Pzxx lines, and all three Sfdr checks for
            // Nd must be true after the import.
            Assert.Equal(6, Num(ZtMgr.GetQykmNum(1)));
            Assert.Equal(8, Num(ZtMgr.GetPzxxNum(1)));
            Assert.True(ZtMgr.QykmSfdr(Nd) && ZtMgr.PzxxSfdr(Nd) && ZtMgr.KmyebSfdr(Nd));
            Assert.Equal("1.0.1", DBUpdater.GetDBVersion());

            DataTable qykm = ZtMgr.GetQykmData(Nd);
            // After the import, the six-digit code 100201 has its four-digit prefix 1002 as
            // SJ_KM_DM.
            Assert.Equal("1002", qykm.Select("KM_DM='100201'")[0]["SJ_KM_DM"]);
            DataTable kmye = DB.ZtDBHelper.QueryForDataTable("getNDKMYE", new Hashtable { { "ND", Nd } });
            // February: the receipt reaches the bank's parent account through its sub-account.
            Assert.Equal(1000m, Amount(kmye, "PZQJ=2 AND KM_DM='1002'", "JFJE"));
            // The figures are consistent: QCJE 9500 plus JFJE 1000 gives QMJE 10500 for 1002 in
            // period 2, and 1122 carries the matching 1000 in DFJE.
            Assert.Equal(9500m, Amount(kmye, "PZQJ=2 AND KM_DM='1002'", "QCJE"));
            Assert.Equal(10500m, Amount(kmye, "PZQJ=2 AND KM_DM='1002'", "QMJE"));
            Assert.Equal(1000m, Amount(kmye, "PZQJ=2 AND KM_DM='1122'", "DFJE"));
            DataTable pzxx = DB.ZtDBHelper.QueryForDataTable("getPZXX");
            // Dates are sorted as text before comparing. The yyyy-MM-dd form makes text order
            // equal date order, and each of the four dates appears on two lines.
            Assert.Equal(new[] { Nd + "-01-05", Nd + "-01-05", Nd + "-02-10", Nd + "-02-10", Nd + "-02-18", Nd + "-02-18", Nd + "-03-03", Nd + "-03-03" }, pzxx.Rows.Cast<DataRow>().Select(r => r["PZFSRQ"].ToString()).OrderBy(s => s));
        }
        /// <summary>
        /// The field mapping of ExcelZddzViewModel.autoMappedFields: an Excel column maps to the
        /// standard field (getBzzd) of the same name or keyword. Gives the mapping (Excel column to
        /// zdmc) and the names of the required fields left unmapped.
        /// </summary>
        private static KeyValuePair<Dictionary<string, string>, List<string>> MapFields(string zdlx, IEnumerable<string> headers)
        {
            DataTable standard = ExcelImpMgr.GetBzzdByType(zdlx);
            var map = new Dictionary<string, string>();
            // Only the part of a header before the first backquote is matched. The rest carries a
            // sample value, as in the headers that AnImportMissingARequiredFieldIsRefused passes.
            foreach (string header in headers.Select(h => h.Split('`')[0]))
            {
                // A header matches a standard field when it equals mc ignoring case, or equals one
                // of the field's keywords split on 、 (a case-sensitive comparison). Null keywords
                // are skipped, and the first matching field in table order wins.
                DataRow field = standard.Rows.Cast<DataRow>().FirstOrDefault(f => string.Equals(f["mc"].ToString(), header, StringComparison.OrdinalIgnoreCase)
                    || (f["keywords"] != DBNull.Value && f["keywords"].ToString().Split('、').Contains(header)));
                // Each standard field is mapped at most once. A later header that matches an
                // already mapped zdmc is dropped, so with two date columns only the first is used.
                if (field != null && !map.ContainsValue(field["zdmc"].ToString()))
                    map[header] = field["zdmc"].ToString();
            }
            // Required fields are those whose Sfbd parses as true. bool.Parse accepts only True or
            // False text, in any case, and throws on anything else, including the empty text of a
            // null cell.
            var missing = standard.Rows.Cast<DataRow>().Where(f => bool.Parse(f["Sfbd"].ToString()) && !map.ContainsValue(f["zdmc"].ToString()))
                .Select(f => f["mc"].ToString()).ToList();
            // Key maps each Excel header to its zdmc, and Value lists the unmapped required names
            // in table order.
            return new KeyValuePair<Dictionary<string, string>, List<string>>(map, missing);
        }

        /// <summary>
        /// One Excel file imported as ExcelZddzViewModel.ImpExcelData does: every row's mapped fields,
        /// completed by fill, inserted by statement, and the ledger header rewritten, in one transaction.
        /// </summary>
        private static void ImportExcel(string zdlx, DataTable sheet, string statement, Action<Hashtable> fill)
        {
            // The sheet is written to a temporary .xls and read back, so the mapping sees the
            // headers as GetExcelHeader returns them.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            ExcelHelper.Export(sheet, file);
            try
            {
                var excel = new ExcelHelper(file);
                var mapping = MapFields(zdlx, excel.GetExcelHeader(0, 0));
                // Any unmapped required field fails the test here, before a transaction is opened.
                Assert.Empty(mapping.Value);
                IDBHelper db = DB.ZtDBHelper;
                // All row inserts and the header rewrite share one transaction. If a fill callback
                // or an insert throws, CommitTransaction is skipped and the finally block only
                // removes the file.
                db.BeginTransaction();
                DataTable rows = excel.GetDataTableFromExcel(1);
                foreach (DataRow row in rows.Rows)
                {
                    var ht = new Hashtable();
                    foreach (var field in mapping.Key)
                        ht[field.Value] = row[field.Key].ToString();
                    fill(ht);
                    db.Insert(statement, ht);
                }
                // The header for Nd is deleted before Excel账套 is inserted under code 000, so the
                // three sheet imports do not pile up header rows. The test later reads Excel账套
                // from the first header row.
                db.Delete("delZTXX", Nd);
                db.Insert("InsertZtxx", new Hashtable { { "ZTMC", "Excel账套" }, { "ND", Nd }, { "YYBZ", 'Y' }, { "ZTBM", "000" }, { "CWRJ", "" } });
                db.CommitTransaction();
            }
            finally
            {
                // The temporary file is removed whether or not the import succeeded.
                File.Delete(file);
            }
        }

        [Fact]
        public void ALedgerFromExcelWithFieldMappingShowsItsSubjectsBalancesAndVouchers()
        {
            OpenProject();
            // The direction text becomes J when it contains 借 and D otherwise, so 贷 and any other
            // text both become D.
            ImportExcel("QIYEKEMU", Table("科目代码,会计科目名称,余额方向",
                new object[] { "1001", "库存现金", "借" }, new object[] { "1002", "银行存款", "借" },
                new object[] { "100201", "工行", "借" }, new object[] { "2202", "应付账款", "贷" }),
                "InsertDMQYKMEX", ht => { ht["ND"] = Nd; ht["KMXZ"] = ht["KMXZ"].ToString().Contains("借") ? "J" : "D"; });
            // DeriveLevels fills the level fields of the chart just imported. The results asserted
            // below are KMJC 2, SJ_KM_DM 1002 and MJBZ Y for 100201, and A0 with MJBZ N for 1002.
            DeriveLevels();
            ImportExcel("XUSHIZHANG_HANJIEDAIFANGJINE", Table("凭证日期,凭证字,凭证号,摘要,科目编码,科目名称,借方,贷方",
                new object[] { Nd + "0105", "记", "1", "付货款", "2202", "应付账款", "500", "" },
                new object[] { Nd + "0105", "记", "1", "付货款", "100201", "工行", "", "500" }),
                "InsertPZXXEX", ht =>
                {
                    // The date cell holds yyyyMMdd text. ND and PZQJ come from its year and month,
                    // and PZFSRQ is rewritten as yyyy-MM-dd, so Nd0105 gives period 1 and
                    // Nd-01-05. A malformed date throws FormatException before the commit.
                    DateTime date = DateTime.ParseExact(ht["RQ"].ToString(), "yyyyMMdd", null);
                    ht["ND"] = date.Year;
                    ht["PZQJ"] = date.Month;
                    ht["PZFSRQ"] = date.ToString("yyyy-MM-dd");
                    // Empty amount cells count as zero. A line is J when its debit is nonzero and
                    // D otherwise, and DFJE is zeroed on J lines, so a line with both amounts
                    // keeps only the debit. The first sample line becomes J 500/0 and the second D
                    // 0/500.
                    decimal jf = ht["JFJE"].ToString().Length == 0 ? 0 : decimal.Parse(ht["JFJE"].ToString());
                    decimal df = ht["DFJE"].ToString().Length == 0 ? 0 : decimal.Parse(ht["DFJE"].ToString());
                    ht["JDFX"] = jf != 0 ? "J" : "D";
                    ht["JFJE"] = jf;
                    ht["DFJE"] = jf != 0 ? 0 : df;
                });
            // The chart is read once, before the balance import, so the callback can look up KMXZ.
            // A KM_DM missing from the chart leaves Select empty, and [0] throws.
            DataTable qykm = ZtMgr.GetQykmData(Nd);
            ImportExcel("YUEBIAO_HANJIEDAIFANGYUE", Table("科目编码,科目名称,期初借方余额,期初贷方余额,本期借方,本期贷方,期末借方余额,期末贷方余额",
                new object[] { "1001", "库存现金", "1000", "0", "0", "0", "1000", "0" },
                new object[] { "100201", "工行", "2000", "0", "0", "500", "1500", "0" },
                new object[] { "2202", "应付账款", "0", "3000", "500", "0", "0", "2500" }),
                "InsertKMYEEX", ht =>
                {
                    bool debit = qykm.Select("KM_DM='" + ht["KM_DM"] + "'")[0]["KMXZ"].ToString() == "J";
                    Func<string, decimal> d = k => decimal.Parse(ht[k].ToString());
                    // Every balance row is stored as period 12 of Nd.
                    ht["PZQJ"] = "12";
                    ht["ND"] = Nd;
                    ht["QCJDBZ"] = ht["QMJDBZ"] = debit ? "J" : "D";
                    // Balances are netted on the subject's own side. For debit subject 100201,
                    // 2000-0 gives QCJE 2000 and 1500-0 gives QMJE 1500. For credit subject 2202,
                    // 3000-0 gives QCJE 3000 and 2500-0 gives QMJE 2500, which matches the later
                    // assertion of 2500 with QMJDBZ D.
                    ht["QCJE"] = debit ? d("QCJF") - d("QCDF") : d("QCDF") - d("QCJF");
                    ht["QMJE"] = debit ? d("QMJF") - d("QMDF") : d("QMDF") - d("QMJF");
                    ht["JFJE"] = d("JFJE");
                    ht["DFJE"] = d("DFJE");
                });

            // There is one row per imported kind, with its MS label and NUM count, in the order
            // chart, journal, balances: 4 subjects, 2 journal lines and 3 balance rows.
            Assert.Equal(new[] { "企业科目`4", "序时账`2", "余额表`3" }, ZtMgr.GetImportDataCount(Nd).Rows.Cast<DataRow>().Select(r => r["MS"] + "`" + r["NUM"]));
            Assert.Equal("Excel账套", ZtMgr.GetZtxx(1).Rows[0]["ZTMC"]);
            qykm = ZtMgr.GetQykmData(Nd);
            // KMJC comes back as a long, so the expected value is written as 2L for the object
            // comparison.
            Assert.Equal(new object[] { 2L, "1002", "Y" }, new[] { qykm.Select("KM_DM='100201'")[0]["KMJC"], qykm.Select("KM_DM='100201'")[0]["SJ_KM_DM"], qykm.Select("KM_DM='100201'")[0]["MJBZ"] });
            Assert.Equal(new object[] { "A0", "N" }, new[] { qykm.Select("KM_DM='1002'")[0]["SJ_KM_DM"], qykm.Select("KM_DM='1002'")[0]["MJBZ"] });
            DataTable kmye = DB.ZtDBHelper.QueryForDataTable("getNDKMYE", new Hashtable { { "ND", Nd } });
            Assert.Equal(2500m, Amount(kmye, "KM_DM='2202'", "QMJE"));
            Assert.Equal("D", kmye.Select("KM_DM='2202'")[0]["QMJDBZ"]);
            DataTable pzxx = DB.ZtDBHelper.QueryForDataTable("getPZXX");
            // The two journal lines total 500 in JFJE, because the credit line's debit was stored
            // as zero.
            Assert.Equal(500m, pzxx.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["JFJE"])));
            Assert.Equal(Nd + "-01-05", pzxx.Rows[0]["PZFSRQ"]);
        }

        [Fact]
        public void AnImportMissingARequiredFieldIsRefused()
        {
            OpenProject();
            // No direction column: the mapping leaves the required field unmapped, so the import is not started.
            Assert.Equal(new[] { "科目方向" }, MapFields("QIYEKEMU", new[] { "科目代码`1001", "科目名称`库存现金" }).Value);
            // For the journal layout with a direction column, only the date, voucher number and
            // subject headers are given. The missing required names are therefore 借贷方向 and 金额, in
            // the standard table's order.
            Assert.Equal(new[] { "借贷方向", "金额" }, MapFields("XUSHIZHANG_HANFANGXIANG", new[] { "日期`", "凭证号`", "科目编码`", "科目名称`" }).Value);

            // A journal line without its date: the whole sheet is rolled back with the code's message.
            var e = Assert.Throws<FormatException>(() => ZtMgr.SaveExcelPZXX(Table("日期,凭证字,凭证号,摘要,科目编码,金额,借贷方向",
                new object[] { Nd + "-01-05", "记", "1", "付货款", "2202", "500", "借" },
                new object[] { "", "记", "1", "付货款", "100201", "500", "贷" }), Nd));
            // PzxxSfdr being false shows that the first, valid line was not kept either.
            Assert.EndsWith("存在数据格式错误，请检查修正", e.Message);
            Assert.False(ZtMgr.PzxxSfdr(Nd));
        }

        [Fact]
        public void TheDataCheckFindsAnUnbalancedVoucherAndABalanceThatDoesNotMatchItsVouchers()
        {
            OpenProject();
            ZtMgr.SaveExcelKMXX(Table("科目编码,科目名称,会计年度,科目性质",
                new object[] { "1001", "库存现金", Nd, "借" }, new object[] { "1122", "应收账款", Nd, "借" }, new object[] { "2202", "应付账款", Nd, "贷" }), Nd);
            // Voucher 7 balances at 100 against 100, voucher 8 does not (100 debit, 60 credit),
            // and voucher 9 balances 50 against 50 on 1403, a code outside the chart.
            ZtMgr.SaveExcelPZXX(Table("日期,凭证字,凭证号,摘要,科目编码,金额,借贷方向",
                new object[] { Nd + "-03-01", "记", "7", "收款", "1001", "100", "借" },
                new object[] { Nd + "-03-01", "记", "7", "收款", "1122", "100", "贷" },
                new object[] { Nd + "-03-02", "记", "8", "付款", "2202", "100", "借" },
                new object[] { Nd + "-03-02", "记", "8", "付款", "1001", "60", "贷" },
                new object[] { Nd + "-03-03", "记", "9", "转账", "1403", "50", "借" },
                new object[] { Nd + "-03-03", "记", "9", "转账", "1403", "50", "贷" }), Nd);
            // 1403 is not in the chart: its mismatch is reported without a name.
            foreach (object[] row in new[] { new object[] { "1001", 100m, 60m }, new object[] { "1122", 0m, 100m }, new object[] { "2202", 90m, 0m }, new object[] { "1403", 40m, 50m } })
                DB.ZtDBHelper.Insert("InsertKMYE", new Hashtable { { "ND", Nd }, { "PZQJ", 3 }, { "KM_DM", row[0] }, { "JFJE", row[1] }, { "DFJE", row[2] } });

            // The stored period-3 balances disagree with the vouchers for 2202 (JFJE 90 against
            // 100) and for 1403 (40 against 50), and agree for 1001 (100/60) and 1122 (0/100).
            // Check receives the item table as read, and its IsCheck column must be typed bool.
            DataTable items = DataCheck.GetCheckXm();
            Assert.Equal(typeof(bool), items.Columns["IsCheck"].DataType);
            DataCheck.Check(items);

            // The items are re-read after Check so the persisted JCZT and JCRZ are asserted,
            // sorted by ID. ID 1 carries the voucher imbalance log and ID 2 the balance mismatch
            // log.
            DataRow[] saved = DataCheck.GetCheckXm().Select("ID='1' OR ID='2'", "ID");
            Assert.Equal(new[] { "不平", "不平" }, saved.Select(r => r["JCZT"].ToString()));
            Assert.Contains("凭证号=8对应凭证金额合计不平", saved[0]["JCRZ"].ToString());
            Assert.DoesNotContain("凭证号=7", saved[0]["JCRZ"].ToString());
            Assert.Contains("科目=2202应付账款", saved[1]["JCRZ"].ToString());
            // A subject absent from the chart is logged with its code followed directly by the
            // line break, with no name between them.
            Assert.Contains("科目=1403\r\n 序时账本期借方发生额合计=50", saved[1]["JCRZ"].ToString());
            Assert.DoesNotContain("科目=1122", saved[1]["JCRZ"].ToString());
        }

        [Fact]
        public void RepairingTheHierarchySetsLevelsParentsAndLeafFlags()
        {
            OpenProject();
            // Codes use a dot between levels, so 1002.01.03 is three levels deep.
            ZtMgr.SaveExcelKMXX(Table("科目编码,科目名称,会计年度,科目性质",
                new object[] { "1002", "银行存款", Nd, "借" }, new object[] { "1002.01", "工行", Nd, "借" },
                new object[] { "1002.01.03", "工行三支行", Nd, "借" }, new object[] { "2202", "应付账款", Nd, "贷" }), Nd);
            int nd = int.Parse(Nd);

            // RepairQykmViewModel.Jgqykm with separator ".".
            Assert.Equal(0, Convert.ToInt32(DB.ZtDBHelper.QueryForObject("getQYKMCount", new Hashtable { { "ND", nd }, { "FGF", "-" } })));
            var ht = new Hashtable { { "ND", nd }, { "FGF", "." } };
            Assert.Equal(2, Convert.ToInt32(DB.ZtDBHelper.QueryForObject("getQYKMCount", ht)));
            // A row's level is its count of dot-separated parts and its parent is the code up to
            // the last dot. A top-level row gets level 1 as text, parent A0 and KM_QC equal to its
            // name. For 1002.01.03 that gives level 3, parent 1002.01 and an empty KM_QC, which
            // UpdateQYKMQC fills later.
            var items = DB.ZtDBHelper.QueryForDataTable("getQYKMS", ht).Rows.Cast<DataRow>().Select(dr =>
            {
                string km = dr["KM_DM"].ToString();
                string[] parts = km.Split('.');
                return new Hashtable
                {
                    { "ND", dr["ND"] }, { "KM_DM", km }, { "KM_MC", dr["KM_MC"] }, { "KMXZ", dr["KMXZ"] },
                    { "KMJC", parts.Length > 1 ? (object)parts.Length : "1" },
                    { "SJ_KM_DM", parts.Length > 1 ? km.Substring(0, km.LastIndexOf('.')) : "A0" },
                    { "KM_QC", parts.Length > 1 ? (object)"" : dr["KM_MC"] }
                };
            }).ToList();
            foreach (Hashtable item in items)
            {
                // MJBZ is N when any row in the batch names this code as its parent, and Y
                // otherwise. 1002.01 is N because 1002.01.03 points at it.
                item["MJBZ"] = items.Any(t => t["SJ_KM_DM"].Equals(item["KM_DM"])) ? "N" : "Y";
                IDBHelper db = DB.ZtDBHelper;
                // Each row is updated and committed in its own transaction.
                db.BeginTransaction();
                db.Update("UpdateQykms", item);
                db.CommitTransaction();
            }
            // KM_QC joins the names down the parent chain with -, which gives 银行存款-工行-工行三支行 for
            // 1002.01.03.
            ZtMgr.UpdateQYKMQC();

            DataTable qykm = ZtMgr.GetQykmData(Nd);
            // show joins KMJC, SJ_KM_DM, MJBZ and KM_QC of one code with |.
            Func<string, string> show = km => string.Join("|", new[] { "KMJC", "SJ_KM_DM", "MJBZ", "KM_QC" }.Select(c => qykm.Select("KM_DM='" + km + "'")[0][c].ToString()));
            Assert.Equal("1|A0|N|银行存款", show("1002"));
            Assert.Equal("2|1002|N|银行存款-工行", show("1002.01"));
            Assert.Equal("3|1002.01|Y|银行存款-工行-工行三支行", show("1002.01.03"));
            Assert.Equal("1|A0|Y|应付账款", show("2202"));
        }
    }
}
