using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using CALRIDEX.PRIVELIX.CellFunctions;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using Xunit;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// The working-paper forms of app.db's catalogue, opened, extracted and saved the way
    /// HuaBiaoView and YJSCDGView do it (their steps without the WPF host), against the server
    /// stand-in and an imported ledger. Needs a display (Xvfb).
    /// </summary>
    [Collection("Server")]
    public class FormTests : IDisposable
    {
        // A project of its own, so its ledger file and its forms on the server are this test's alone.
        private readonly string Xmbm = "XF" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public FormTests(ServerFixture fixture)
        {
            ServerFixture.LogIn();
            LedgerData.OpenAndImport(Xmbm);
            // The to-do row as the project list gives it (the cell functions read these columns).
            LedgerData.SetTodo("XMBM,QSRQ_Q,QSRQ_Z,BJZR_SYDKJDM,BJZR_MC,XMLXFL,XMFZR",
                Xmbm, LedgerData.Nd + "-01-01", LedgerData.Nd + "-12-31", "01", "示例机械制造有限公司", "01", "张三");
        }

        public void Dispose()
        {
            LedgerData.Close(Xmbm);
        }

        /// <summary>The catalogue row as HuaBiaoView.GetFormInfo reads it.</summary>
        private DeclarationForm Info(string bbzlDm)
        {
            DataRow row = HbMgr.GetHuaBiaoInfo(new Hashtable { { "FQRQ", AppContext.CurrentProjectInfo.FQRQ }, { "CURRENT_DATE", DateTime.Now }, { "BBZL_DM", bbzlDm } }).Rows[0];
            DeclarationForm form = DeclarationService.CreateDeclarationFormInstance(row["BBDM"].ToString());
            form.BbDm = row["BBDM"].ToString();
            form.BbzlDm = row["BBZL_DM"].ToString();
            form.ParentBbzldm = row["PARENT_BBZLDM"].ToString();
            form.Title = row["TITLE"].ToString();
            form.CanAddRow = row["DYN_ADD_ROW"] != DBNull.Value && bool.Parse(row["DYN_ADD_ROW"].ToString());
            form.SaveServicesId = row["SAVESERVICES_ID"].ToString();
            form.QueryServicesId = row["QUERYSERVICES_ID"].ToString();
            form.TiQuServicesId = row["TIQUSERVICES_ID"].ToString();
            form.ZcfzmxKmdm = row["ZCFZMX_KMDM"].ToString();
            form.NeedSaveToDB = row["NEEDSAVETODB"] != DBNull.Value && bool.Parse(row["NEEDSAVETODB"].ToString());
            form.SyncReportCode = row["SYNCREPORTCODE"].ToString();
            AppContext.CurrentBBZLDM = bbzlDm;
            return form;
        }

        /// <summary>
        /// HuaBiaoView.cell_OnOpenForm: the saved data from the query service (none on RtnCode
        /// "10"), the synchronised cells of the forms it reads, the template, then the data.
        /// </summary>
        private ValidCell Open(DeclarationForm form, FtclCellData[] data = null)
        {
            var control = new CellControl(DB.Default);
            control.OnOpenForm += (s, e) =>
            {
                var rv = Utils.SendPacket<Hashtable>(form.QueryServicesId, new Hashtable { { "USERBM", AppContext.CurrentUser.UserID }, { "XMBM", Xmbm }, { "BBZL_DM", form.BbzlDm } });
                Assert.True(rv.Success || rv.MessageCode == "10", rv.Message);
                control.FormulaMemoTable = DB.Default.QueryForDataTable("getFormulaMemo", form.BbDm);
                if (!string.IsNullOrEmpty(form.SyncReportCode))
                    foreach (string code in form.SyncReportCode.Split(','))
                        HbMgr.Tbsj(code);
                FtbUsModalReport report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", form.BbDm).First();
                e.cell.ReadFromBuffer(report.CReportBlob);
                e.cell.report = report;
                e.cell.cellDatas = rv.Success ? PacketToData.getPacketDataFromXml(form.BbDm, rv.Data["XML"].ToString()) : data;
                e.cell.OpenReport(form.BbDm);
            };
            control.InitForm(form);
            return control.GetCell().cell;
        }

        /// <summary>
        /// HuaBiaoView.cell_OnBaoCunShuJu: the cells to the server's cell store and the ledger file
        /// when the form says so, then the form data built from its template to the save service.
        /// </summary>
        private static void Save(DeclarationForm form, ValidCell cell)
        {
            cell.SaveEdit();
            bool isChange;
            if (form.NeedSaveToDB)
            {
                var saved = HbMgr.SaveHBData(cell.GetCurrentReporSaveData(out isChange), form.BbDm);
                Assert.True(saved.Success);
                DB.ZtDBHelper.Delete("delCellData", form.BbDm);
                foreach (FtclCellData d in cell.GetCurrentReporSaveData(out isChange))
                    DB.ZtDBHelper.Insert("InsertCellData", new Hashtable { { "REPORTCODE", form.BbDm }, { "IROW", d.IRow }, { "ICOL", d.ICol }, { "IVALUE", d.CValue }, { "FLAG", d.CFlag } });
                HbMgr.UpdateTbsj(saved.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), form.BbDm);
            }
            form.CellDataArray = cell.GetCurrentReporSaveData(out isChange).Where(t => t.BudOrder != "SKIP").OrderBy(t => t.IRow).ThenBy(t => t.ICol).ToArray();
            form.IsChange = isChange;
            var sent = Utils.SendPacket<DataTable>(form.SaveServicesId, new BuildData().BuildXml(form));
            Assert.True(sent.Success, sent.Message);
        }

        [Fact]
        public void AFilledFormSavedToTheServerOpensAgainWithTheSameValues()
        {
            DeclarationForm form = Info("090102");
            ValidCell cell = Open(form);
            Assert.Equal(3, cell.GetRows(0));
            Assert.True(cell.InputCell(0, 2, "1") && cell.InputCell(1, 2, "存货盘点差异") && cell.InputCell(2, 2, "1200.5"));
            Assert.False(cell.InputCell(2, 2, "一千"));
            cell.AddNewActiveRow(2);
            Assert.True(cell.InputCell(0, 3, "2") && cell.InputCell(1, 3, "未决诉讼") && cell.InputCell(2, 3, "-300"));
            Save(form, cell);

            ValidCell reopened = Open(Info("090102"));
            Assert.Equal(4, reopened.GetRows(0));
            Assert.Equal(new[] { "存货盘点差异", "未决诉讼" }, new[] { reopened.GetCellString(1, 2, 0), reopened.GetCellString(1, 3, 0) });
            Assert.Equal(new[] { 1200.5, -300 }, new[] { reopened.GetCellDouble(2, 2, 0), reopened.GetCellDouble(2, 3, 0) });
            bool isChange;
            reopened.GetCurrentReporSaveData(out isChange);
            Assert.False(isChange);
            // The added row came back as one, so it can be deleted again.
            reopened.MoveToCell(1, 3);
            reopened.DeleteCurrentRow();
            Assert.Equal(3, reopened.GetRows(0));

            // A save that the server's rule check refuses comes back with the server's message,
            // which the save button shows instead of sending the form.
            var refused = HbMgr.SaveHBData(new[] { new FtclCellData { IRow = -1, ICol = 2, CValue = "1" } }, form.BbDm);
            Assert.False(refused.Success);
            Assert.Contains("业务规则校验未通过", refused.Message);
        }

        [Fact]
        public void AFormWithNothingSavedOpensWithItsFormulaValues()
        {
            ValidCell cell = Open(Info("090101"));
            Assert.Equal("示例机械制造有限公司", cell.GetCellString(1, 1, 0));
        }

        [Fact]
        public void AReplyWithoutFormDataGivesNoCells()
        {
            // YJSCDGView reads the query reply even when it was "10" (no data): the form then opens empty.
            Assert.Null(PacketToData.getPacketDataFromXml("090102", ""));
            Assert.Null(PacketToData.getPacketDataFromXml("090102", "<ROOT><RtnCode>00</RtnCode><RtnMsg/></ROOT>"));
            Assert.Empty(PacketToData.getPacketDataFromXml("090102", "<ROOT><RtnCode>00</RtnCode><BB_DATA><BZR/></BB_DATA></ROOT>"));
        }

        [Fact]
        public void ExtractFillsAFormFromTheLedgerThroughItsFormulasAndTheSaveKeepsThem()
        {
            Assert.True(KmdyMgr.AutoMapping(LedgerData.MappingKeys()));
            DeclarationForm form = Info("060101");
            ValidCell cell = Open(form);
            Assert.Equal("GetWss(\"1002\")", cell.GetFormula(2, 4, 0));

            // Extract in a project of type "01" without an extract service: recalculation over the
            // project's figures.
            AppContext.FormulaDataSources = DB.ZtDBHelper.QueryForDataTable("getDXXMFormulaDataSources", new Hashtable { { "KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz } });
            cell.CalculateAll();
            Assert.Equal("示例机械制造有限公司", cell.GetCellString(1, 1, 0));
            Assert.Equal(new[] { 1500.0, 9500.0, 0 }, new[] { 3, 4, 5 }.Select(r => cell.GetCellDouble(4, r, 0)));
            Assert.Equal("张三", cell.GetCellString(1, 7, 0));
            Assert.True(cell.InputCell(1, 6, "余额已函证"));
            Save(form, cell);
            Assert.Equal(9500m, CellAssicatFunc.GetCellDouble("060101", "4", "4"));

            ValidCell reopened = Open(Info("060101"));
            Assert.Equal(9500.0, reopened.GetCellDouble(4, 4, 0));
            Assert.Equal("余额已函证", reopened.GetCellString(1, 6, 0));
            Assert.Equal("张三", reopened.GetCellString(1, 7, 0));
        }

        [Fact]
        public void TheSyncBringsCellValuesSavedElsewhereIntoTheProjectsLedgerFile()
        {
            // Saved from another computer: the server has the cells, this ledger file has none.
            var elsewhere = new[] { new FtclCellData { IRow = 4, ICol = 4, CValue = "8800" }, new FtclCellData { IRow = 3, ICol = 4, CValue = "700" } };
            Assert.True(HbMgr.SaveHBData(elsewhere, "060101").Success);
            Assert.Equal(0m, CellAssicatFunc.GetCellDouble("060101", "4", "4"));

            // 070101 synchronises 060101 when it opens; its formula then reads the synchronised cell.
            ValidCell cell = Open(Info("070101"));
            Assert.Equal(8800m, CellAssicatFunc.GetCellDouble("060101", "4", "4"));
            Assert.False(string.IsNullOrEmpty((string)DB.ZtDBHelper.QueryForObject("getSJTBSJ", "060101")));
            AppContext.FormulaDataSources = null;
            cell.CalculateAll();
            Assert.Equal(8800.0, cell.GetCellDouble(1, 3, 0));

            // Nothing newer on the server: the next sync leaves the local cells alone.
            DB.ZtDBHelper.Delete("delCellData", "060101");
            HbMgr.Tbsj("060101");
            Assert.Equal(0m, CellAssicatFunc.GetCellDouble("060101", "4", "4"));
        }

        [Fact]
        public void OneClickGenerationSavesEveryPaperOfTheCatalogue()
        {
            DataTable menu = HbMgr.GetYJSCDGMenu(new Hashtable { { "FQRQ", AppContext.CurrentProjectInfo.FQRQ }, { "CURRENT_DATE", DateTime.Now }, { "KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz } });
            Assert.Equal(new[] { "060101", "060102", "070101", "090101", "090102" }, menu.Rows.Cast<DataRow>().Select(r => r["BBZL_DM"].ToString()));
            AppContext.FormulaDataSources = DB.ZtDBHelper.QueryForDataTable("getDXXMFormulaDataSources", new Hashtable { { "KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz } });
            // The ledger detail lines YJSCDGView.GetZCFZMX reads for the detail paper.
            var detail = new List<Zcfzmx>
            {
                new Zcfzmx { HC = "1", XM = "工行", QCYE = 10000m, JFJE = 1000m, DFJE = 1500m, QMYE = 9500m, SDS = 9500m },
                new Zcfzmx { HC = "2", XM = "农行", QCYE = 0m, JFJE = 200m, DFJE = 0m, QMYE = 200m, SDS = 200m }
            };
            foreach (DataRow row in menu.Rows)
            {
                DeclarationForm form = Info(row["BBZL_DM"].ToString());
                ValidCell cell = Open(form);
                if (!string.IsNullOrEmpty(form.TiQuServicesId) || !string.IsNullOrEmpty(form.ZcfzmxKmdm))
                    cell.ReadFromBuffer(cell.report.CReportBlob);
                if (!string.IsNullOrEmpty(form.TiQuServicesId))
                {
                    var rv = Utils.SendPacket<Hashtable>(form.TiQuServicesId, new Hashtable { { "USERBM", AppContext.CurrentUser.UserID }, { "XMBM", Xmbm }, { "BBZL_DM", form.BbzlDm } });
                    cell.cellDatas = rv.Success ? PacketToData.getPacketDataFromXml(form.BbDm, rv.Data["XML"].ToString()) : null;
                    cell.OpenReport(form.BbDm, true);
                }
                else if (!string.IsNullOrEmpty(form.ZcfzmxKmdm))
                {
                    cell.cellDatas = BuildData.getZcfzmxData(form.BbDm, detail);
                    cell.OpenReport(form.BbDm, true);
                }
                else
                {
                    cell.CalculateAll();
                }
                Save(form, cell);
            }

            DataTable saved = Utils.SendPacket<DataTable>("PRIVELIX_BBXX_01", new Hashtable { { "XMBM", Xmbm } }).Data;
            Assert.Equal(menu.Rows.Cast<DataRow>().Select(r => r["BBZL_DM"].ToString()).OrderBy(c => c), saved.Rows.Cast<DataRow>().Select(r => r["BBZL_DM"].ToString()).OrderBy(c => c));
            // The detail paper comes back with its second line in an added row.
            ValidCell reopened = Open(Info("060102"));
            Assert.Equal(new[] { "工行", "农行" }, new[] { 2, 3 }.Select(r => reopened.GetCellString(1, r, 0)));
            Assert.Equal(200.0, reopened.GetCellDouble(5, 3, 0));
        }
    }
}
