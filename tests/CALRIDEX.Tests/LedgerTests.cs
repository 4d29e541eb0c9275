/*
 * Tests the ledger views, subject mapping, adjustment figures and cell functions on a ledger that
 * LedgerData.OpenAndImport prepares, then the server-kept jobs that are synchronised back into it.
 * LedgerTests imports a fresh project in its field initializer for every test and closes it in
 * Dispose. LedgerServerTests logs in and imports under the fixed code XM2025001 before each test.
 * The assertions rest on the imported figures; for example, 1002 opens at 10000, takes 1000 in
 * debits and 1500 in credits, and closes at 9500. The Server collection keeps the server tests
 * from running in parallel with one another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CALRIDEX.PRIVELIX.Application.BLL.Pzjc;
using CALRIDEX.PRIVELIX.Application.BLL.Sjtb;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using CALRIDEX.PRIVELIX.CellFunctions;
using Xunit;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// Ledger views, subject mapping, adjustments' figures and cell functions on an imported ledger,
    /// through the managers as the view models call them.
    /// </summary>
    public class LedgerTests : IDisposable
    {
        /// <summary>
        /// Runs for each test, because xUnit builds a new instance per test. The code is kept so
        /// Dispose can close the project.
        /// </summary>
        private readonly string xmbm = LedgerData.OpenAndImport();
        private const string Nd = LedgerData.Nd;

        public void Dispose()
        {
            LedgerData.Close(this.xmbm);
        }

        /// <summary>
        /// DBNull cells count as zero, so sums over rows with empty amounts do not throw.
        /// </summary>
        private static decimal Sum(IEnumerable<DataRow> rows, string column)
        {
            return rows.Sum(r => r[column] == DBNull.Value ? 0m : Convert.ToDecimal(r[column]));
        }

        [Fact]
        public void BalanceGeneralAndDetailLedgerOfASubjectAgreeWithItsVouchers()
        {
            // The LIKE '1002%' filter takes 1002 together with its sub-accounts across periods 1
            // to 12. The lines total 1000 debit and 1500 credit.
            DataRow[] vouchers = ZtViewMgr.GetXszJcxx(LedgerData.Journal(1, 12)).Select("KM_DM LIKE '1002%'");
            Assert.Equal(new[] { 1000m, 1500m }, new[] { Sum(vouchers, "JFJE"), Sum(vouchers, "DFJE") });

            // The balance row agrees: an opening debit of 10000 plus 1000 minus 1500 gives a
            // closing debit of 9500. xswfs is a bool here but the text False in the next test.
            var yezKeys = LedgerData.Query("1002", 1, 12);
            yezKeys.Add("xswfs", false);
            DataRow yez = ZtViewMgr.GetYezJcxx(yezKeys).Rows.Cast<DataRow>().Single();
            Assert.Equal(new[] { 10000m, 0m, 1000m, 1500m, 9500m, 0m },
                new[] { "QCJF", "QCDF", "JFJE", "DFJE", "QMJF", "QMDF" }.Select(c => Convert.ToDecimal(yez[c])));

            var zzKeys = LedgerData.Query("1002", 1, 12);
            zzKeys.Add("xswfs", false);
            // The general ledger has one 本期合计 row per period, twelve in all, summing to the same
            // 1000 and 1500. Its last row is the 本年累计 total, and December's period row shows 借
            // 9500.
            DataTable zz = ZtViewMgr.GetZzJcxx(zzKeys);
            DataRow[] periods = zz.Select("ZY='本期合计'");
            Assert.Equal(12, periods.Length);
            Assert.Equal(new[] { 1000m, 1500m }, new[] { Sum(periods, "JFJE"), Sum(periods, "DFJE") });
            DataRow lastTotal = zz.Rows[zz.Rows.Count - 1];
            Assert.Equal(new object[] { "本年累计", 1000m, 1500m }, new object[] { lastTotal["ZY"], Convert.ToDecimal(lastTotal["JFJE"]), Convert.ToDecimal(lastTotal["DFJE"]) });
            Assert.Equal(new object[] { "借", 9500m }, new object[] { periods.Last()["QMJDBZ"], Convert.ToDecimal(periods.Last()["QMJE"]) });

            // After a 上年结转 row of 借 10000, the detail ledger lists three voucher lines (PZXH > 0)
            // with running YE 9500, 10500, 9500. That traces a 500 credit, a 1000 debit and a 1000
            // credit, and the last row totals the year.
            DataTable mxz = ZtViewMgr.GetMxzJcxx(LedgerData.Query("1002", 1, 12));
            Assert.Equal(3u, Convert.ToUInt32(ZtViewMgr.GetMxzJcxxCount(LedgerData.Query("1002", 1, 12))));
            Assert.Equal(new object[] { "上年结转", "借", 10000m }, new object[] { mxz.Rows[0]["ZY"], mxz.Rows[0]["JDFX"], Convert.ToDecimal(mxz.Rows[0]["YE"]) });
            Assert.Equal(new[] { 9500m, 10500m, 9500m }, mxz.Select("PZXH > 0").Select(r => Convert.ToDecimal(r["YE"])));
            DataRow year = mxz.Rows[mxz.Rows.Count - 1];
            Assert.Equal(new object[] { "本年累计", 1000m, 1500m, 9500m }, new object[] { year["ZY"], Convert.ToDecimal(year["JFJE"]), Convert.ToDecimal(year["DFJE"]), Convert.ToDecimal(year["YE"]) });

            // The Excel exports remove and rename these columns by name.
            foreach (string column in new[] { "PZXH", "PZQJ", "PZFSRQ", "PZZH", "ZY", "KM_DM", "DFKM", "JFJE", "DFJE", "JDFX", "YE" })
                Assert.True(mxz.Columns.Contains(column), column);
            foreach (string column in new[] { "QCJE", "BNLJJF", "BNLJDF", "PZRQJ", "PZHQJ", "KM_DM", "KM_MC", "PZQJ", "ZY", "JFJE", "DFJE", "QMJDBZ", "QMJE" })
                Assert.True(zz.Columns.Contains(column), column);
        }

        [Fact]
        public void ACreditSubjectShowsItsBalanceOnTheCreditSideAndTheBalanceSheetHidesEmptySubjects()
        {
            // A null subject code queries every subject, and xswfs is passed as the text False.
            var keys = LedgerData.Query(null, 1, 12);
            keys.Add("xswfs", "False");
            DataTable yez = ZtViewMgr.GetYezJcxx(keys);
            // For credit subject 2202, an opening credit of 5000 less the 1000 debit leaves 4000
            // in QMDF and nothing on the debit side.
            DataRow ap = yez.Select("KM_DM='2202'")[0];
            Assert.Equal(new[] { 0m, 5000m, 1000m, 0m, 0m, 4000m },
                new[] { "QCJF", "QCDF", "JFJE", "DFJE", "QMJF", "QMDF" }.Select(c => Convert.ToDecimal(ap[c])));

            // A new subject whose period-12 row has P on both sides and no amounts is hidden while
            // xswfs is the text False. It is shown once xswfs is set to the bool true.
            DB.ZtDBHelper.Insert("InsertDMQYKMEX", new Hashtable { { "ND", Nd }, { "KM_DM", "1221" }, { "KM_MC", "其他应收款" }, { "KMXZ", "J" } });
            DB.ZtDBHelper.Insert("InsertKMYE", new Hashtable { { "ND", Nd }, { "PZQJ", 12 }, { "KM_DM", "1221" }, { "QCJDBZ", "P" }, { "QMJDBZ", "P" } });
            Assert.Empty(ZtViewMgr.GetYezJcxx(keys).Select("KM_DM='1221'"));
            keys["xswfs"] = true;
            Assert.Single(ZtViewMgr.GetYezJcxx(keys).Select("KM_DM='1221'"));
        }

        [Fact]
        public void TheJournalListsAPeriodsVouchersInOrderAndFilters()
        {
            // Period 2 alone holds two vouchers of two lines each, listed by voucher number with
            // the 借 line before the 贷 line.
            DataTable journal = ZtViewMgr.GetXszJcxx(LedgerData.Journal(2, 2));
            Assert.Equal(new[] { "记-1", "记-1", "记-2", "记-2" }, journal.Rows.Cast<DataRow>().Select(r => r["PZZH"].ToString()));
            Assert.Equal(new[] { "借", "贷", "借", "贷" }, journal.Rows.Cast<DataRow>().Select(r => r["PZZL"].ToString()));
            // IsCheck comes back as the text False on every line.
            Assert.All(journal.Rows.Cast<DataRow>(), r => Assert.Equal("False", r["IsCheck"]));
            Assert.Equal(4u, Convert.ToUInt32(ZtViewMgr.GetXszJcxxCount(LedgerData.Journal(2, 2))));

            // The filters combine: summary 收款, amount 1000 and date Nd-02-01 leave two lines. lmt
            // 1 and oft 1 then page the result down to its second line, 1122, while the count
            // ignores the paging.
            var filtered = LedgerData.Journal(1, 12);
            filtered["zy"] = "收款";
            filtered["pzjes"] = "1000";
            filtered["pzrqs"] = Nd + "-02-01";
            filtered.Add("lmt", 1);
            filtered.Add("oft", 1);
            Assert.Equal(2u, Convert.ToUInt32(ZtViewMgr.GetXszJcxxCount(filtered)));
            DataRow paged = ZtViewMgr.GetXszJcxx(filtered).Rows.Cast<DataRow>().Single();
            Assert.Equal("1122", paged["KM_DM"]);

            // PzViewModel: one voucher by the number and date the journal shows.
            DataTable voucher = ZtViewMgr.GetPzxx(new Hashtable { { "PZH", paged["PZZH"].ToString() }, { "PZFSRQ", paged["PZFSRQ"].ToString() } });
            Assert.Equal(new[] { "银行存款-工行", "应收款项" }, voucher.Rows.Cast<DataRow>().Select(r => r["KM_MC"].ToString()));
        }

        [Fact]
        public void TheVoucherEntryScreensListTheLedgersSubjects()
        {
            // The subject list gives 100201 its short name 工行 and parent 1002, while the lookup
            // through KM_QC returns the joined name.
            Assert.Contains(PzbcMgr.GetQykmList(Nd), d => d.DM == "100201" && d.MC == "工行" && d.FDM == "1002");
            Assert.Equal("银行存款-工行", PzbcMgr.GetDictionaryNameById(Nd, "DM_QYKM", "KM_QC", "KM_DM", "100201"));
            // The system chart has 222101 under 2221, and 1001 carries the keyword 现金 that the
            // mapping test matches.
            Assert.Contains(ShtzMgr.GetXtkmList(), d => d.DM == "222101" && d.FDM == "2221");
            Assert.Equal("现金", ShtzMgr.GetXtkm().Select("DISPLAY_XTKM_DM='1001'")[0]["KEYWORDS"]);
            // The auxiliary category 客户 is listed for year Nd and code 006.
            Assert.Contains(PzbcMgr.GetFzflData(Nd, "006").Rows.Cast<DataRow>(), r => r["FZXM_FLMC"].ToString() == "客户");
        }

        [Fact]
        public void AnAuxiliaryLedgerSumsByItem()
        {
            // Two top-level items, then three 1122 rows: K01 with a 1200 debit in period 2 and a
            // zero row in period 3, and K02 with 800 debit and 1000 credit in period 2.
            foreach (string[] item in new[] { new[] { "K01", "甲公司" }, new[] { "K02", "乙公司" } })
                DB.ZtDBHelper.Insert("InsertFZXMXX", new Hashtable { { "ND", Nd }, { "FZXX_DM", item[0] }, { "FZXX_MC", item[1] }, { "SJ_FZXX_DM", "0" }, { "FZXXJC", 1 }, { "MJBZ", "Y" } });
            foreach (object[] line in new[] { new object[] { 2, "K01", 1200m, 0m }, new object[] { 2, "K02", 800m, 1000m }, new object[] { 3, "K01", 0m, 0m } })
                DB.ZtDBHelper.Insert("InsertFZXMYEXX", new Hashtable { { "ND", Nd }, { "PZQJ", line[0] }, { "KM_DM", "1122" }, { "KHDM", line[1] }, { "JFJE", line[2] }, { "DFJE", line[3] }, { "QCJDBZ", "J" }, { "QMJDBZ", "J" } });

            // The text FzzViewModel2.CxClickNew builds for the customer category (NM KHDM), all items.
            Assert.Contains(ZtViewMgr.GetFZFL().Rows.Cast<DataRow>(), r => r["NM"].ToString() == "KHDM");
            // 平 is shown for any side flag other than J or D, and rows with an empty KHDM are
            // excluded.
            string sql = "select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ,KHDM as FZDM1,c.FZXX_MC as FZMC1,'' as FZDM2,'' as FZMC2,"
                + "CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE,JFJE,DFJE,"
                + "CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE"
                + " from JZ_FZZ a,DM_QYKM b, DM_FZXX c where a.km_dm=b.KM_DM and a.KHDM=c.FZXX_DM and KHDM !='' and PZQJ BETWEEN 1 and 12 and a.ND='" + Nd + "'";
            DataTable fzz = ZtViewMgr.GetFzz(new Hashtable { { "sql", sql } });
            // The count reuses the query text from "from" onward behind select count(1), which
            // gives the three inserted rows.
            Assert.Equal(3u, Convert.ToUInt32(ZtViewMgr.GetFzzZs(new Hashtable { { "sql", "select count(1) " + sql.Substring(sql.IndexOf("from")) } })));
            // Debits less credits per item: K01 is 1200-0+0 = 1200, and K02 is 800-1000 = -200.
            var byItem = fzz.Rows.Cast<DataRow>().GroupBy(r => r["FZMC1"].ToString()).ToDictionary(g => g.Key, g => Sum(g, "JFJE") - Sum(g, "DFJE"));
            Assert.Equal(1200m, byItem["甲公司"]);
            Assert.Equal(-200m, byItem["乙公司"]);
        }

        [Fact]
        public void AutomaticMappingByKeywordAndRuleThenManualMappingAndClearing()
        {
            // ShiFouDuiYing is false before any mapping exists, and again after ResetDyjg at the
            // end.
            Assert.False(KmdyMgr.ShiFouDuiYing());
            // AutoMapping maps 1001 by keyword and 1002 by name. 1122, named 应收款项 in the ledger
            // and 应收账款 in the standard chart, stays unmapped.
            Assert.True(KmdyMgr.AutoMapping(LedgerData.MappingKeys()));
            Assert.Equal("1001", LedgerData.MappedTo("1001"));   // 现金: the standard subject's keyword
            Assert.Equal("1002", LedgerData.MappedTo("1002"));   // 银行存款: its name
            Assert.Equal(string.Empty, LedgerData.MappedTo("1122"));

            // KmdyViewModel.RuleMapping: the rules file shipped beside the program, then the parser per standard subject.
            var ht = new Hashtable { { "ND", Nd }, { "KJZD_DM", "01" } };
            // Both subject lists are loaded for Nd under chart 01.
            List<SubjectInfo> standard = KmdyMgr.LoadStandardSubjects(ht);
            List<SubjectInfo> enterprise = KmdyMgr.LoadEnterpriseSubjects(ht);
            // Only the class rows (资产类 ...) hang under '0', which MappingData refuses; a level-1 subject sits under its class.
            SubjectInfo assets = standard.Single(s => s.Number == standard.Single(c => c.Number == "1001").ParentNumber);
            Assert.Equal(new object[] { "0", "资产类", 0 }, new object[] { assets.ParentNumber, assets.Name, assets.Level });
            // The rules file holds a rule for 1122 with color LightSkyBlue at opacity 0.5.
            List<SubjectInfo> rules = KmdyMgr.LoadRules(Path.Combine(LedgerData.Base, "Rules.txt"));
            Assert.Contains(rules, r => r.Number == "1122" && r.Color == "LightSkyBlue" && r.Opacity == 0.5);
            var parser = new Parser(rules);
            SubjectInfo receivable = standard.Single(s => s.Number == "1122");
            // For 1122 the parser finds exactly one enterprise subject, the ledger's own 1122.
            Assert.True(parser.Analyze(receivable, enterprise));
            SubjectInfo found = parser.GetMappingSubjects().Single();
            Assert.Equal("1122", found.Number);
            var mappings = new List<SubjectInfo>();
            foreach (var pair in new[] { Tuple.Create(standard.Single(s => s.Number == "1001"), enterprise.Single(e => e.Number == "1001")), Tuple.Create(receivable, found) })
            {
                // Each mapping clones the standard subject and carries the enterprise code, name
                // and type. A match without a color falls back to Transparent at opacity 1;
                // otherwise the match's color and opacity are kept.
                SubjectInfo m = pair.Item1.Clone();
                m.NumberEnterprise = pair.Item2.Number;
                m.NameEnterprise = pair.Item2.Name;
                m.TypeEnterprise = pair.Item2.Type;
                m.Color = pair.Item2.Color ?? "Transparent";
                m.Opacity = pair.Item2.Color == null ? 1 : pair.Item2.Opacity;
                mappings.Add(m);
            }
            // Saving the rule mappings replaces the automatic ones: 1122 is now mapped, and 1002,
            // absent from this list, no longer is.
            Assert.True(KmdyMgr.SaveRuleMappings(LedgerData.MappingKeys(), mappings));
            Assert.Equal("1122", LedgerData.MappedTo("1122"));
            Assert.Equal(string.Empty, LedgerData.MappedTo("1002"));
            // The mapping result row for 1122 reads back the standard name 应收账款 and the side 借.
            DataRow row = KmdyMgr.GetQykmDzjg(new Hashtable { { "QYKM_MC", "应收款项" }, { "QYKM_DM", "1122" }, { "ND", Nd }, { "KJZD_DM", "01" } }).Rows[0];
            Assert.Equal(new object[] { "应收账款", "借" }, new[] { row["XTKM_MC"], row["KMXZ"] });
            // A code rule that meets a parent and its children keeps the children; a name rule
            // matches the name as written.
            enterprise.Add(new SubjectInfo { Number = "100202", ParentNumber = "1002", Name = "中行usd" });
            var bank = new Parser(new List<SubjectInfo> { new SubjectInfo { Number = "1002", Rule = "[1S=1002]" } });
            // The code rule returns both children and not 1002 itself, and the name rule returns
            // only 100202, the subject named 中行usd.
            Assert.True(bank.Analyze(standard.Single(s => s.Number == "1002"), enterprise));
            Assert.Equal(new[] { "100201", "100202" }, bank.GetMappingSubjects().Select(s => s.Number).OrderBy(n => n));
            var dollar = new Parser(new List<SubjectInfo> { new SubjectInfo { Number = "1002", Rule = "[2c=usd]" } });
            Assert.True(dollar.Analyze(standard.Single(s => s.Number == "1002"), enterprise));
            Assert.Equal("100202", dollar.GetMappingSubjects().Single().Number);

            // Manual mapping (KmdyViewModel.Mapping), then clearing it restores the subject.
            Assert.True(KmdyMgr.Mapping(new List<Hashtable> { new Hashtable { { "ND", Nd }, { "XMBM", xmbm }, { "QYBM", "" }, { "XTKM_DM", "1002" }, { "QYKM_DM", "100201" },
                { "QYKM_MC", "工行" }, { "QYKMLB", "1" }, { "KMXZ", "J" }, { "COLOR", "Transparent" }, { "OPACITY", 1 } } }));
            Assert.Equal("1002", LedgerData.MappedTo("100201"));
            Assert.Equal("100201", KmdyMgr.GetXtkm(ht).Select("XTKM_DM='1002'")[0]["QYKM_DM"]);
            // KmdyViewModel.MappingData stores the direction from the standard subject's 借/贷.
            Assert.Equal(new[] { "借", "贷" }, KmdyMgr.GetXtkm(ht).Select("XTKM_DM IN ('1002', '2202')", "XTKM_DM").Select(r => r["KMXZ"].ToString()));
            // Deleting by enterprise code returns true when rows were removed, and false on the
            // repeat call when nothing is left.
            Assert.True(KmdyMgr.DeleteDzjgByQykm(new Hashtable { { "ND", Nd }, { "QYKM_DM", "100201" } }));
            Assert.Equal(string.Empty, LedgerData.MappedTo("100201"));
            Assert.False(KmdyMgr.DeleteDzjgByQykm(new Hashtable { { "ND", Nd }, { "QYKM_DM", "100201" } }));

            // Copying another enterprise's mapping (KmdyViewModel after SelectEnterpriseView).
            DataTable other = LedgerData.Table("XTKM_DM,QYKM_DM,QYKM_MC,QYKMLB,KMXZ,Color,Opacity", new object[] { "1002", "1002", "银行存款", "1", "J", "Red", "0.8" });
            // The copied row sets 1002's XTKM_DM, Color Red and Opacity 0.8, and the text 0.8
            // comes back as a double.
            KmdyMgr.BaoCunDuiZhaoGuanXi(other, Nd);
            DataRow copied = KmdyMgr.GetQykm(ht).Select("KM_DM='1002'")[0];
            Assert.Equal(new object[] { "1002", "Red", 0.8 }, new[] { copied["XTKM_DM"], copied["Color"], copied["Opacity"] });

            // ResetDyjg for the year returns 3 and leaves nothing mapped, so ShiFouDuiYing is
            // false again.
            Assert.Equal(3, KmdyMgr.ResetDyjg(new Hashtable { { "ND", Nd } }));
            Assert.False(KmdyMgr.ShiFouDuiYing());
        }

        [Fact]
        public void CellFunctionsGiveTheFiguresOfTheImportedLedger()
        {
            // The cell functions read mapped figures, so AutoMapping runs first. Clearing
            // FormulaDataSources leaves no figures preloaded.
            Assert.True(KmdyMgr.AutoMapping(LedgerData.MappingKeys()));
            AppContext.FormulaDataSources = null;

            // For 1002: opening 10000, debits 1000, credits 1500, closing 9500, and GetWss equal
            // to the closing balance while no adjustment exists.
            Assert.Equal(10000m, CellAssicatFunc.GetQcye("1002"));
            Assert.Equal(1000m, CellAssicatFunc.GetBqjf("1002"));
            Assert.Equal(1500m, CellAssicatFunc.GetBqdf("1002"));
            Assert.Equal(9500m, CellAssicatFunc.GetQmye("1002"));
            Assert.Equal(9500m, CellAssicatFunc.GetWss("1002"));
            // A project of type 01 takes its December figure from the ledger when no sources are loaded.
            LedgerData.SetTodo("XMBM,QSRQ_Q,BJZR_SYDKJDM,XMLXFL", xmbm, Nd + "-01-01", "01", "01");
            Assert.Equal(9500m, CellAssicatFunc.GetFYWss("1002", "12"));
            Assert.Equal(4000m, CellAssicatFunc.GetQmye("2202"));
            Assert.Equal(2000m, CellAssicatFunc.GetWss("6001"));
            // 1002 closes at 9500, so the 11000 for prefix 1 leaves 1500 for 1001.
            Assert.Equal(11000m, CellAssicatFunc.GetQmye("1"));   // a prefix sums the mapped subjects under it
            Assert.Equal(0m, CellAssicatFunc.GetTzs("1002"));
            // A credit subject of the project's chart 01 that chart 02 has as a debit one.
            DB.ZtDBHelper.Insert("InsertKMYE", new Hashtable { { "ND", Nd }, { "PZQJ", 1 }, { "KM_DM", "4001" }, { "QMJDBZ", "D" }, { "QMJE", -75000m } });
            DB.ZtDBHelper.Insert("insertKmdyJg", new Hashtable { { "ND", Nd }, { "XTKM_DM", "4001" }, { "QYKM_DM", "4001" } });
            // The 4001 row stored at -75000 on side D, mapped to itself, gives GetWss 75000.
            Assert.Equal(75000m, CellAssicatFunc.GetWss("4001"));

            // An adjustment synchronised from the server (SjtbMgr.SavePztz writes it with InsertPztz).
            DB.ZtDBHelper.Insert("InsertPztz", new Hashtable { { "XH", "1" }, { "PZFSRQ", Nd + "-12-31" }, { "PZH", "1" }, { "KM_DM", "1002" }, { "ZY", "调整" }, { "KMXZ", "J" }, { "JE", "300" } });
            // The 300 debit adjustment raises 1002's closing balance to 9800 and GetTzs to 300,
            // while GetWss stays at 9500. GetQmye includes adjustments and GetWss does not.
            Assert.Equal(300m, CellAssicatFunc.GetTzs("1002"));
            Assert.Equal(9800m, CellAssicatFunc.GetQmye("1002"));
            Assert.Equal(9500m, CellAssicatFunc.GetWss("1002"));
            // HuaBiaoView loads the same figures once per report (here as for a land VAT project).
            AppContext.FormulaDataSources = DB.ZtDBHelper.QueryForDataTable("getDXXMFormulaDataSources", new Hashtable { { "KJZD_DM", "01" } });
            // The preloaded sources give the same 9800 and 300, and 11300 for prefix 1 (11000 plus
            // 300). They are reset to null afterwards so later calls query the ledger again.
            Assert.Equal(new object[] { 9800m, 300m, 11300m }, new[] { CellAssicatFunc.GetQmye("1002"), CellAssicatFunc.GetTzs("1002"), CellAssicatFunc.GetQmye("1") });
            AppContext.FormulaDataSources = null;

            // The report cells saved by HuaBiaoView.SaveToDB.
            foreach (object[] cell in new[] { new object[] { 3, 2, "12.5", "D1" }, new object[] { 4, 2, "7.5", "D1" } })
                DB.ZtDBHelper.Insert("InsertCellData", new Hashtable { { "REPORTCODE", "R01" }, { "IROW", cell[0] }, { "ICOL", cell[1] }, { "IVALUE", cell[2] }, { "FLAG", cell[3] } });
            // Cell R01 row 3 column 2 reads 12.5 and an absent cell reads 0. GetDthjCellsEX sums
            // the cells flagged D1: 12.5 + 7.5 = 20.
            Assert.Equal(12.5m, CellAssicatFunc.GetCellDouble("R01", "3", "2"));
            Assert.Equal(0m, CellAssicatFunc.GetCellDouble("R01", "9", "9"));
            Assert.Equal(20m, CellAssicatFunc.GetDthjCellsEX("R01", "D1"));

            // Before a signature row exists for report kind 0601, GetBzr returns a preset value.
            // After inserPLQM for 0601, GetBzr and GetBzrq return the inserted BZR and BZRQ.
            AppContext.CurrentBBZLDM = "0601";
            Assert.Equal("张三", CellAssicatFunc.GetBzr());
            DB.ZtDBHelper.Insert("inserPLQM", new Hashtable { { "BBZL_DM", "0601" }, { "BZR", "李四" }, { "BZRQ", Nd + "-12-31" } });
            Assert.Equal("李四", CellAssicatFunc.GetBzr());
            Assert.Equal(Nd + "-12-31", CellAssicatFunc.GetBzrq());
        }

        [Fact]
        public void TheFormulaSourcesAndTheAdjustmentSummaryCarryAnAdjustment()
        {
            // Three adjustment lines: 300 debit on 1002, 300 credit on 6001, and a 300 debit on
            // 6001 flagged SFZDJZ Y.
            Assert.True(KmdyMgr.AutoMapping(LedgerData.MappingKeys()));
            DB.ZtDBHelper.Insert("InsertPztz", new Hashtable { { "XH", "1" }, { "PZH", "1" }, { "KM_DM", "1002" }, { "ZY", "调整" }, { "KMXZ", "J" }, { "JE", 300m } });
            DB.ZtDBHelper.Insert("InsertPztz", new Hashtable { { "XH", "2" }, { "PZH", "1" }, { "KM_DM", "6001" }, { "ZY", "调整" }, { "KMXZ", "D" }, { "JE", 300m } });
            DB.ZtDBHelper.Insert("InsertPztz", new Hashtable { { "XH", "3" }, { "PZH", "1" }, { "KM_DM", "6001" }, { "ZY", "损益类自动结转" }, { "KMXZ", "J" }, { "JE", 300m }, { "SFZDJZ", "Y" } });

            // 1002 ends at 9800 with 9500 unchecked. 6001 ends at 2300 with 2000, rising by the
            // 300 credit alone, which fits the flagged line being left out of the summary.
            SubjectSummaryInfoCheck(OffsetSummaryMgr.GetSubjectSummaries().Single(s => s.Number == "1002"), 9800, 9500);
            SubjectSummaryInfoCheck(OffsetSummaryMgr.GetSubjectSummaries().Single(s => s.Number == "6001"), 2300, 2000);

            // The adjustment summary by system code counts the flagged line too: 6001 shows 300 on
            // each side and 1002 shows 300 debit, with KMXZ given as 借 and 贷.
            DataTable sum = TzshzbMgr.GetTzshzb(new Hashtable { { "ND", Nd }, { "KJZD_DM", "01" } });
            Assert.Equal(new[] { 300m, 0m }, new[] { "JFJE", "DFJE" }.Select(c => decimal.Parse(sum.Select("XTKM_DM='1002'")[0][c].ToString())));
            Assert.Equal(new[] { 300m, 300m }, new[] { "JFJE", "DFJE" }.Select(c => decimal.Parse(sum.Select("XTKM_DM='6001'")[0][c].ToString())));
            Assert.Equal(new[] { "借", "贷" }, new[] { "1002", "6001" }.Select(k => sum.Select("XTKM_DM='" + k + "'")[0]["KMXZ"].ToString()));
        }

        /// <summary>
        /// The doubles are compared exactly, and every expected figure is a whole number.
        /// </summary>
        private static void SubjectSummaryInfoCheck(CALRIDEX.PRIVELIX.Application.Entity.Zwtz.SubjectSummaryInfo info, double ending, double nonChecked)
        {
            Assert.Equal(ending, info.AmountEnding);
            Assert.Equal(nonChecked, info.DataNonChecked);
        }
    }
    /// <summary>
    /// The ledger jobs whose data the server keeps: supplementary vouchers, adjustments, subject
    /// mappings and voucher check samples, saved through the managers and synchronised into the
    /// imported ledger.
    /// </summary>
    [Collection("Server")]
    public class LedgerServerTests : IDisposable
    {
        /// <summary>
        /// A fixed code under which the server's vouchers, adjustments and mappings are saved, read
        /// back and deleted by XMBM.
        /// </summary>
        private const string Xmbm = "XM2025001";
        private const string Nd = LedgerData.Nd;

        /// <summary>
        /// Logs in before each test's import under Xmbm.
        /// </summary>
        public LedgerServerTests(ServerFixture fixture)
        {
            ServerFixture.LogIn();
            LedgerData.OpenAndImport(Xmbm);
        }

        public void Dispose()
        {
            LedgerData.Close(Xmbm);
        }

        /// <summary>
        /// Journal lines of periods 1 to 12, filtered by summary text.
        /// </summary>
        private static DataRow[] Journal(string zy)
        {
            var keys = LedgerData.Journal(1, 12);
            keys["zy"] = zy;
            return ZtViewMgr.GetXszJcxx(keys).Rows.Cast<DataRow>().ToArray();
        }

        /// <summary>Closing balances (debit positive) of the balance sheet for these subjects.</summary>
        private static decimal[] Closing(params string[] kmdms)
        {
            var keys = LedgerData.Query(null, 1, 12);
            keys.Add("xswfs", true);
            DataTable yez = ZtViewMgr.GetYezJcxx(keys);
            // Sums QMJF minus QMDF over every row of each code, so a credit balance comes out
            // negative and an absent code gives 0.
            return kmdms.Select(k => yez.Select("KM_DM='" + k + "'").Sum(r => Convert.ToDecimal(r["QMJF"]) - Convert.ToDecimal(r["QMDF"]))).ToArray();
        }

        [Fact]
        public void SupplementaryVouchersSavedReachTheLedgerAndADeletedOneLeavesIt()
        {
            var bcpz = new List<Bcpz>
            {
                new Bcpz { Pzfsrq = Nd + "-03-31", Pzz = "记", Pzh = "9", KmDm = "1001", Kmmc = "现金", Zy = "补记收入", Pzzl = "J", Je = 12m },
                new Bcpz { Pzfsrq = Nd + "-03-31", Pzz = "记", Pzh = "9", KmDm = "6001", Kmmc = "主营业务收入", Zy = "补记收入", Pzzl = "D", Je = 12m }
            };
            // SaveBcpz stores the voucher with the server data. Each save and delete is followed
            // by GetBcPzxx before the ledger is read.
            Assert.True(PzbcMgr.SaveBcpz(bcpz, Nd).Success);
            bcpz = new List<Bcpz>
            {
                new Bcpz { Pzfsrq = Nd + "-03-31", Pzz = "记", Pzh = "10", KmDm = "100201", Kmmc = "工行", Zy = "存现", Pzzl = "J", Je = 30m },
                new Bcpz { Pzfsrq = Nd + "-03-31", Pzz = "记", Pzh = "10", KmDm = "1001", Kmmc = "现金", Zy = "存现", Pzzl = "D", Je = 30m }
            };
            Assert.True(PzbcMgr.SaveBcpz(bcpz, Nd).Success);
            ZtMgr.GetBcPzxx();
            DataRow[] lines = Journal("补记收入");
            Assert.Equal(new[] { "记-9", "记-9" }, lines.Select(r => r["PZZH"].ToString()));
            Assert.Equal("主营业务收入", lines[0]["DFKM"]);
            // 1001 starts at 1500: 记-9 adds 12 and 记-10 takes 30, giving 1482. 记-10's 30 lifts
            // 100201 and its parent 1002 from 9500 to 9530.
            Assert.Equal(new[] { 1482m, 9530m, 9530m }, Closing("1001", "1002", "100201"));

            DataTable saved = PzbcMgr.GetBcpzData(new Hashtable { { "XMBM", Xmbm }, { "ND", Nd } }).Data;
            Assert.True(PzbcMgr.DeleteBcpzData(saved.Select("PZH='9'").Select(r => new Bcpz { Id = r["XH"].ToString() }).ToList(), Nd).Success);
            ZtMgr.GetBcPzxx();
            Assert.Empty(Journal("补记收入"));
            // Deleting 记-9 removes its 12 from 1001, leaving 1470, and leaves 6001 at -2000, its
            // credit balance as Closing signs it.
            Assert.Equal(new[] { 1470m, 9530m, 9530m, -2000m }, Closing("1001", "1002", "100201", "6001"));

            // 2202's credit balance is stored signed, as JgKMYE keeps it; 记-12 takes 1001 across zero.
            Action<string, string, string> save = (pzh, debit, credit) =>
            {
                Assert.True(PzbcMgr.SaveBcpz(new List<Bcpz>
                {
                    new Bcpz { Pzfsrq = Nd + "-12-31", Pzz = "记", Pzh = pzh, KmDm = debit, Zy = "补记", Pzzl = "J", Je = pzh == "11" ? 500m : 2000m },
                    new Bcpz { Pzfsrq = Nd + "-12-31", Pzz = "记", Pzh = pzh, KmDm = credit, Zy = "补记", Pzzl = "D", Je = pzh == "11" ? 500m : 2000m }
                }, Nd).Success);
                ZtMgr.GetBcPzxx();
            };
            Action<string> delete = pzh =>
            {
                DataTable kept = PzbcMgr.GetBcpzData(new Hashtable { { "XMBM", Xmbm }, { "ND", Nd } }).Data;
                Assert.True(PzbcMgr.DeleteBcpzData(kept.Select("PZH='" + pzh + "'").Select(r => new Bcpz { Id = r["XH"].ToString() }).ToList(), Nd).Success);
                ZtMgr.GetBcPzxx();
            };
            // 记-11 debits 1001 and credits 2202 by 500: 1470+500 = 1970 and -4000-500 = -4500.
            save("11", "1001", "2202");
            Assert.Equal(new[] { 1970m, -4500m }, Closing("1001", "2202"));
            // 记-12 debits 1122 and credits 1001 by 2000: 1970-2000 = -30 and 1000+2000 = 3000. The
            // two deletes then restore the earlier figures.
            save("12", "1122", "1001");
            Assert.Equal(new[] { -30m, 3000m }, Closing("1001", "1122"));
            delete("12");
            Assert.Equal(new[] { 1970m, 1000m }, Closing("1001", "1122"));
            delete("11");
            Assert.Equal(new[] { 1470m, -4000m }, Closing("1001", "2202"));

            // A red-ink correction has debit lines only, and no opposite subject.
            Assert.True(PzbcMgr.SaveBcpz(new List<Bcpz>
            {
                new Bcpz { Pzfsrq = Nd + "-12-31", Pzz = "记", Pzh = "13", KmDm = "1001", Zy = "更正", Pzzl = "J", Je = 50m },
                new Bcpz { Pzfsrq = Nd + "-12-31", Pzz = "记", Pzh = "13", KmDm = "1001", Zy = "更正", Pzzl = "J", Je = -50m }
            }, Nd).Success);
            // The +50 and -50 debit lines on 1001 net to zero, so both lines appear under 记-13 and
            // 1001 stays at 1470.
            ZtMgr.GetBcPzxx();
            Assert.Equal(new[] { "记-13", "记-13" }, Journal("更正").Select(r => r["PZZH"].ToString()));
            Assert.Equal(new[] { 1470m }, Closing("1001"));
        }

        [Fact]
        public void AnAdjustmentSavedChangesTheAdjustedBalanceOfTheOffsetSummary()
        {
            Assert.True(KmdyMgr.AutoMapping(LedgerData.MappingKeys()));
            // Reads 1002's AmountEnding afresh from the summary on every call.
            Func<double> ending = () => OffsetSummaryMgr.GetSubjectSummaries().Single(s => s.Number == "1002").AmountEnding;
            Assert.Equal(9500, ending());
            var lines = new List<Pztz>
            {
                new Pztz { Pzfsrq = Nd + "-12-31", KmDm = "1002", Zy = "调增存款", Kmxz = "J", Je = 300m },
                new Pztz { Pzfsrq = Nd + "-12-31", KmDm = "2202", Zy = "调增应付", Kmxz = "D", Je = 300m }
            };
            // Tbsj with PZTZS brings the saved adjustments into the ledger, which lifts 1002 from
            // 9500 to 9800 and GetTzs of 2202 to 300.
            Assert.True(ShtzMgr.SaveShtz(lines, "BTN_09").Success);
            try
            {
                SjtbMgr.Tbsj("PZTZS");
                Assert.Equal(9800, ending());
                Assert.Equal(300m, CellAssicatFunc.GetTzs("2202"));
            }
            finally
            {
                // The finally block deletes every adjustment saved for Xmbm, even after a failed
                // assertion, because all server tests share that code. The Tbsj that follows
                // brings 1002 back to 9500.
                DataTable voucher = ShtzMgr.GetShtzData(new Hashtable { { "XMBM", Xmbm } }).Data;
                Assert.True(ShtzMgr.DeleteData(voucher.Rows.Cast<DataRow>().Select(r => new Pztz { Xh = r["XH"].ToString() }).ToList()).Success);
            }
            SjtbMgr.Tbsj("PZTZS");
            Assert.Equal(9500, ending());
        }

        [Fact]
        public void ASubjectMappingUploadedIsOfferedToNextYearAndOtherProjects()
        {
            // One mapping row for 1001 in Red is saved for Nd and then uploaded.
            KmdyMgr.BaoCunDuiZhaoGuanXi(LedgerData.Table("XTKM_DM,QYKM_DM,QYKM_MC,QYKMLB,KMXZ,Color,Opacity", new object[] { "1001", "1001", "现金", "1", "J", "Red", "1" }), Nd);
            Assert.True(KmdyMgr.UploadData(Nd).Success);

            // The prior-year lookup for BJZR_KHBM KH001 and SWSBM S001 in 2024 returns it with
            // Color Red, while for KH002 Data is null.
            DataTable prior = KmdyMgr.GetQynKmdy(new Hashtable { { "BJZR_KHBM", "KH001" }, { "SWSBM", "S001" }, { "ND", 2024 } }).Data;
            Assert.Equal("Red", prior.Rows[0]["Color"]);
            Assert.Null(KmdyMgr.GetQynKmdy(new Hashtable { { "BJZR_KHBM", "KH002" }, { "SWSBM", "S001" }, { "ND", 2024 } }).Data);

            // With the current project switched to XM2025002, the first mapping offered from other
            // enterprises is Xmbm's.
            LedgerData.SetTodo("XMBM", "XM2025002");
            Assert.Equal(Xmbm, KmdyMgr.GetOtherEnterpriseMapping().Data.Rows[0]["XMBM"]);
        }

        [Fact]
        public void AVoucherCheckSampleFromTheJournalIsSavedAndReadBack()
        {
            // PzjcViewModel.InitQykm: the subject tree, asked for with the fixed year the screen passes.
            Assert.Contains(ZtViewMgr.GetDtQykm("2009", "006").Tables[0].Rows.Cast<DataRow>(), r => r["KM_DM"].ToString() == "100201");
            // PzjcViewModel: the journal lines picked as the sample become the paper's lines.
            DataRow picked = Journal("收款").First();
            // The first 收款 journal line becomes one paper line with its date, voucher number,
            // summary, side, subjects and amounts. XH is empty for a new row, and SSJE, NSTZJE and
            // BZ are left blank.
            var line = new Hashtable { { "XH", "" }, { "RQ", picked["PZFSRQ"] }, { "PZH", picked["PZZH"] }, { "ZY", picked["ZY"] }, { "KMXZ", picked["PZZL"] },
                { "KMMC", picked["KM_MC"] }, { "DFKM", picked["DFKM"] }, { "JFJE", picked["JFJE"] }, { "DFJE", picked["DFJE"] }, { "SSJE", "" }, { "NSTZJE", "" }, { "BZ", "" } };
            var data = new Hashtable { { "SHJL", "抽查无异常" }, { "PZS", new List<Hashtable> { line } } };
            // Saved under user U0001 and report kind 0699, with the review text and the lines in
            // BB_DATA.
            Assert.True(PzjcMgr.SavePzjcNet(new Hashtable { { "USERBM", "U0001" }, { "XMBM", Xmbm }, { "BBZL_DM", "0699" }, { "BB_DATA", data } }).Success);
            DataTable read = PzjcMgr.GetPzjcNet("0699").Data.Tables["ITEM"];
            // Reading table ITEM of 0699 back gives the line dated Nd-02-18, 记-2, 收款, 借. Its XH
            // from the read is then used to delete the line.
            Assert.Equal(new[] { Nd + "-02-18", "记-2", "收款", "借" }, new[] { "RQ", "PZH", "ZY", "KMXZ" }.Select(c => read.Rows[0][c].ToString()));
            Assert.True(PzjcMgr.DeletePzje(new Hashtable { { "XMBM", Xmbm }, { "BBZL_DM", "0699" }, { "PZS", new List<Hashtable> { new Hashtable { { "XH", read.Rows[0]["XH"] } } } } }).Success);
        }
    }
}
