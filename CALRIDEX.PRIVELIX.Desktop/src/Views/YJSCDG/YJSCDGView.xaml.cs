/*
 * Generates the working papers listed by a menu query one after another. The generate button syncs
 * data, checks what must exist first and sets the formula data sources on AppContext. LoadData
 * then walks DtMenu using the shared index num. For each row, showControl builds a CellControl,
 * and its OnOpenForm handler runs a BackgroundWorker that loads the saved data, fills or
 * recalculates the sheet, saves it through the form's services and reports progress; on completion
 * it calls LoadData for the next row. The static helpers GetFormInfo, LoadPaper, PaperKeys and
 * PaperYear are also used by PrintPapers, which loads and prints selected forms without this
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.EventAggregations;
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.BLL.Sjtb;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;
using Utils = CALRIDEX.PRIVELIX.Application.Common.Utils;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.YJSCDG;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.Views.YJSCDG
{
    /// <summary>
    /// YJSCDGview.xaml 的交互逻辑
    /// </summary>
    public partial class YJSCDGView : MVVMWindow
    {
        private YJSCDGViewModel CurrentViewModel;
        /// <summary>
        /// Menu rows that drive generation: one row per form, read by its BBZL_DM column; the row
        /// count is also the divisor for the progress percentage.
        /// </summary>
        private DataTable DtMenu;
        private string firstBBDM = string.Empty;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Control for the form being generated; LoadData disposes it before the next form is
        /// shown.
        /// </summary>
        private CellControl cellControl;
        /// <summary>
        /// Form description shared by showControl, the worker body, SaveToDB and GetZCFZMX; it is
        /// replaced for each menu row.
        /// </summary>
        private DeclarationForm currentBbInfo;
        /// <summary>
        /// Index of the next menu row to process. It is incremented in cell_OnOpenForm before the
        /// work runs and reset to 0 when the run finishes or is cancelled, so the next click starts
        /// from the first row.
        /// </summary>
        private int num;
        /// <summary>
        /// Worker for the current form; a new one is created per form, and the cancel button acts
        /// on whichever is current.
        /// </summary>
        private BackgroundWorker bgw;

        public YJSCDGView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel构造函数
        /// </summary>
        /// <param name="vm"></param>
        public YJSCDGView(YJSCDGViewModel vm)
            : base(vm)
        {
            InitializeComponent();
            // The menu is loaded once here, so rows added later are only seen by a new window.
            CurrentViewModel = vm;
            DtMenu = InitMenuData();
            // The first hint, which asks for data import and account mapping, is shown only when
            // XMLXFL is not "01", matching the checks Button_Click makes in that case.
            if (AppContext.CurrentTODO["XMLXFL"].ToString() != "01")
            {
                lblShuoMing.Content = "提示：\r\n          1、自动生成底稿之前请确保完成了【数据导入】及【科目对照】的操作。\r\n          2、如果已经编制了底稿，本操作可能会删除已经编制底稿的数据。\r\n          3、自动生成底稿耗时较长，请耐心等待。";
            }
            else
            {
                lblShuoMing.Content = "提示：\r\n          1、如果已经编制了底稿，本操作可能会删除已经编制底稿的数据。\r\n          2、自动生成底稿耗时较长，请耐心等待。";
            }
            // Used by the worker to publish SaveTableEvent once each form is saved.
            _eventAggregator = IocContainer.Current.Resolve<IEventAggregator>();
        }

        /// <summary>
        /// 根据入参条件获取子系统列表
        /// </summary>
        /// <returns>子系统列表</returns>
        private DataTable InitMenuData()
        {
            //查询生成底稿的菜单信息
            var hsCondition = new Hashtable
                                  {
                                      { "FQRQ", AppContext.CurrentProjectInfo.FQRQ },
                                      { "CURRENT_DATE", AppContext.CurrentProjectInfo.CURRENTDATE },
									  { "KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz }
                                  };
            // The filter is the project's FQRQ, current date and KJZD_DM; the returned rows become
            // DtMenu and set both the order and the number of forms generated.
            return HbMgr.GetYJSCDGMenu(hsCondition);
        }

        /// <summary>
        /// 生成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Three data sets are synced before any check, so even a click that stops at a prompt
            // below has already run these syncs.
            SjtbMgr.Tbsj("PZTZS");
            SjtbMgr.Tbsj("KJKMS");
            SjtbMgr.Tbsj("OFFSET");
            //如果项目类型不是单项项目，就必须要求同步账套表数据
            if (AppContext.CurrentTODO["XMLXFL"].ToString() != "01")
            {
                // GetJznd is "" when the project or QSRQ_Q is missing, and that empty year is
                // passed to this check and shown in the message.
                if (!ZtMgr.QykmSfdr(GetJznd()))
                {
                    MessageDialog.Show("请先导入数据" + GetJznd() + "年度帐套数据！", "提示信息", MessageBoxButton.OK, MessageBoxImage.None, this);
                    return;
                }
                if (!KmdyMgr.ShiFouDuiYing())
                {
                    MessageDialog.Show("请先进行科目对应！", "提示信息", MessageBoxButton.OK, MessageBoxImage.None, this);
                    return;
                }
            }
            // Formula data sources are stored on AppContext before LoadData starts, because the
            // forms are filled after this method returns. A project with XMLXFL "01" uses only the
            // KJZD_DM-based source; any other project also gets the FYWss source for the year.
            if (AppContext.CurrentTODO["XMLXFL"].ToString() == "01")
            {
                AppContext.FormulaDataSources = GetDXXMFormulaDataSources();
            }
            else
            {
                var hs = new Hashtable();
                hs.Add("ND", GetJznd());
                hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
                AppContext.FormulaDataSources = GetFormulaDataSources(hs);
                AppContext.FYWssFormulaDataSources = GetFywssFormulaDataSources(GetJznd());
            }
            // Reset progress, show the panel, and disable generate and close; LoadData turns them
            // back on when the last row is done, and the cancel path in cell_OnOpenForm does the
            // same.
            prgExportAndPrint.Value = 0;
            lblPercent.Content = "";
            PrgPanel.Visibility = Visibility.Visible;
            lblPercent.Visibility = Visibility.Visible;
            btnShengCheng.IsEnabled = false;
            btnGuanBi.IsEnabled = false;
            // Starts the chain: LoadData → showControl → OnOpenForm handler → worker →
            // RunWorkerCompleted → LoadData, until num reaches the row count.
            LoadData();
        }

        /// <summary>
        /// 数据加载
        /// </summary>
        private void LoadData()
        {
            if (cellControl != null)
            {
                // The previous form's control is disposed each time the chain returns here,
                // including after the last form.
                cellControl.Dispose();
            }
            // End of the run: when num has passed the last row, or right away when DtMenu is
            // empty, it shows the completion message and puts the window back in its idle state.
            if (num >= DtMenu.Rows.Count)
            {
                MessageDialog.Show("底稿自动生成完毕！", "提示信息", MessageBoxButton.OK, MessageBoxImage.None, this);
                num = 0;
                PrgPanel.Visibility = Visibility.Collapsed;
                lblPercent.Visibility = Visibility.Collapsed;
                btnShengCheng.IsEnabled = true;
                btnGuanBi.IsEnabled = true;
                return;
            }
            LoadDataImpl();
        }

        /// <summary>
        /// 数据加载
        /// </summary>
        private void LoadDataImpl()
        {
            // num here is the row not yet processed; cell_OnOpenForm increments it once this form
            // opens.
            showControl(DtMenu.Rows[num]["BBZL_DM"].ToString());
        }

        /// <summary>
        /// 加载Cell表样
        /// </summary>
        /// <param name="bbzlDm"></param>
        public void showControl(string bbzlDm)
        {
            // GetFormInfo returns null when the form has no description row.
            currentBbInfo = GetFormInfo(bbzlDm);
            cellControl = new CellControl(DB.Default);
            // The handler is attached before InitForm, so the worker for this form can start once
            // the control raises OnOpenForm.
            cellControl.OnOpenForm += cell_OnOpenForm;
            cellControl.InitForm(currentBbInfo);
            cellControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // The WinForms control is placed in the cellFormsHost container.
            cellFormsHost.Controls.Add(cellControl);
        }

        /// <summary>
        /// 获取报表信息
        /// </summary>
        /// <returns></returns>
        private static DeclarationForm GetFormInfo(string bbzlDm)
        {
            // Reads the first matching description row for the project period and BBZL_DM and
            // copies its columns onto a form created for the row's BBDM; it returns null when
            // there are no rows.
            DeclarationForm declarationForm = null;
            DataTable dt = HbMgr.GetHuaBiaoInfo(new Hashtable() { 
                                            { "FQRQ",AppContext.CurrentProjectInfo.FQRQ }, 
                                            { "CURRENT_DATE",AppContext.CurrentProjectInfo.CURRENTDATE }, 
                                            { "BBZL_DM",bbzlDm }
            });
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                declarationForm = DeclarationService.CreateDeclarationFormInstance(dr["BBDM"].ToString());
                declarationForm.BbDm = dr["BBDM"].ToString();
                declarationForm.BbzlDm = dr["BBZL_DM"].ToString();
                // A DBNull parent becomes "", which the worker later compares with "0601".
                declarationForm.ParentBbzldm = dr["PARENT_BBZLDM"] == DBNull.Value ? "" : dr["PARENT_BBZLDM"].ToString();
                declarationForm.Title = dr["TITLE"].ToString();
                // DBNull means false; any other value must be text that bool.Parse accepts, or it
                // throws.
                declarationForm.CanAddRow = dr["DYN_ADD_ROW"] != DBNull.Value && bool.Parse(dr["DYN_ADD_ROW"].ToString());
                declarationForm.ShowBtnCp = dr["SHOW_BTN_CP"].ToString();
                declarationForm.ShowBtnTq = dr["SHOW_BTN_TQ"].ToString();
                declarationForm.SaveServicesId = dr["SAVESERVICES_ID"].ToString();
                declarationForm.QueryServicesId = dr["QUERYSERVICES_ID"].ToString();
                declarationForm.TiQuServicesId = dr["TIQUSERVICES_ID"].ToString();
                declarationForm.ZcfzmxKmdm = dr["ZCFZMX_KMDM"].ToString();
                // NeedSaveToDB decides whether the worker also writes the cells through HbMgr and
                // SaveToDB.
                declarationForm.NeedSaveToDB = dr["NEEDSAVETODB"] != DBNull.Value && bool.Parse(dr["NEEDSAVETODB"].ToString());
            }
            return declarationForm;
        }

        /// <summary>
        /// 表样初始化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cell_OnOpenForm(object sender, CellControlEventArgs e)
        {
            ValidCell cell = e.cell;
            string xml = "";
            // Values are taken on the UI thread before the worker starts; the lambda also captures
            // cell and currentBbInfo.
            string bbmbDm = currentBbInfo.BbDm;
            int jznd = PaperYear();
            bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            bgw.WorkerSupportsCancellation = true;
            // Counting the form here means the progress figure includes this form. For example,
            // the third of 8 rows gives 3 * 100 / 8 = 37 with integer division.
            num++;
            bgw.DoWork += (sender1, e1) =>
            {
                if (bgw.CancellationPending)
                {
                    e1.Cancel = true;
                }
                FtbUsModalReport report;
                // When no template exists, the body returns early: nothing is saved or reported,
                // but RunWorkerCompleted still calls LoadData, so the run moves on to the next
                // row.
                if (!LoadPaper(cell, currentBbInfo, jznd, out xml))
                {
                    return;
                }
                //提取调整
                ReturnValue<Hashtable> rv;
                // Exactly one of three fill paths runs: data from the extraction service, data
                // built from GetZCFZMX, or a recalculation of the sheet loaded by LoadPaper.
                if (!string.IsNullOrEmpty(currentBbInfo.TiQuServicesId))
                {
                    // If the extraction fails, xml keeps the data LoadPaper queried, and the
                    // template is reopened with that.
                    rv = Utils.SendPacket<Hashtable>(currentBbInfo.TiQuServicesId, PaperKeys(currentBbInfo));
                    if (rv.Success)
                    {
                        xml = rv.Data["XML"].ToString();
                        // Data saved under a different template code is discarded, so it is not
                        // laid over this template's cells.
                        if (!string.IsNullOrEmpty(rv.Data["BBMBBM"].ToString()) && bbmbDm != rv.Data["BBMBBM"].ToString())
                        {
                            xml = "";
                        }
                    }

                    //加载表样
                    report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", bbmbDm).FirstOrDefault();
                    if (report == null)
                    {
                        return;
                    }
                    report.Jznd = jznd;
                    cell.ReadFromBuffer(report.CReportBlob);
                    cell.report = report;
                    cell.cellDatas = PacketToData.getPacketDataFromXml(bbmbDm, xml);
                    cell.OpenReport(bbmbDm, true);
                }
                else if (!string.IsNullOrEmpty(currentBbInfo.ZcfzmxKmdm))
                {
                    //取数取值表
                    report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", bbmbDm).FirstOrDefault();
                    if (report == null)
                    {
                        return;
                    }
                    report.Jznd = jznd;
                    cell.ReadFromBuffer(report.CReportBlob);
                    cell.report = report;
                    // Rows from GetZCFZMX fill the sheet in place of any saved XML.
                    cell.cellDatas = BuildData.getZcfzmxData(bbmbDm, GetZCFZMX());
                    cell.OpenReport(bbmbDm, true);
                }
                else
                {
                    cell.CalculateAll();
                }

                cell.SaveEdit();

                bool IsChange = false;
                //保存生成的表样
                if (currentBbInfo.NeedSaveToDB)
                {
                    // The save data is taken again for the local write because each
                    // GetCurrentReporSaveData call also sets IsChange, and the later call on the
                    // CellDataArray line decides its final value.
                    var rv1 = HbMgr.SaveHBData(cell.GetCurrentReporSaveData(out IsChange), currentBbInfo.BbDm);
                    if (rv1.Success)
                    {
                        SaveToDB(cell.GetCurrentReporSaveData(out IsChange));
                        //更新同步时间
                        if (!string.IsNullOrEmpty(rv1.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString()))
                        {
                            HbMgr.UpdateTbsj(rv1.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), currentBbInfo.BbDm);
                        }
                    }
                }

                // Cells marked "SKIP" are left out, and the rest are ordered by row then column
                // before being built into XML.
                currentBbInfo.CellDataArray = cell.GetCurrentReporSaveData(out IsChange).Where(t => t.BudOrder != "SKIP").OrderBy(t => t.IRow).ThenBy(t => t.ICol).ToArray();
                var bd = new BuildData();
                // A form whose parent is "0601" is always sent as changed, whatever the cell data
                // reported.
                if (currentBbInfo.ParentBbzldm == "0601")
                {
                    IsChange = true;
                }
                currentBbInfo.IsChange = IsChange;
                xml = bd.BuildXml(currentBbInfo);

                // Subscribers get the form's title, code and change flag as soon as it is built,
                // before the save packet below is sent.
                _eventAggregator.GetEvent<SaveTableEvent>().Publish(new TableArg() { Name = currentBbInfo.Title, Number = currentBbInfo.BbzlDm, IsChange = currentBbInfo.IsChange });

                // The save service receives the built XML; its result is not checked, so a failed
                // save does not stop the run.
                Utils.SendPacket<DataTable>(currentBbInfo.SaveServicesId, xml); //数据保存。表样代码，表样xml,用户代码，项目代码

                var percent = (num * 100 / DtMenu.Rows.Count);
                var strPercent = "正在生成: " + currentBbInfo.Title;
                bgw.ReportProgress(percent, string.Format(strPercent + " ,已完成：{0} %", percent));
                // The handler is attached after the first ReportProgress call, from inside the
                // worker body.
                bgw.ProgressChanged += new ProgressChangedEventHandler(bgw_ProgressChanged);
                // A cancel requested during the work is reported as Cancelled only if it is seen
                // here; RunWorkerCompleted then stops the chain.
                if (bgw.CancellationPending)
                {
                    e1.Cancel = true;
                }
                return;
            };
            bgw.RunWorkerCompleted += (sender1, e1) =>
            {
                if (e1.Cancelled)
                {
                    // On cancel, num goes back to 0 and the buttons are re-enabled; the progress
                    // panel was already hidden by btnQuXiao_Click, and LoadData is not called, so
                    // no further forms run.
                    MessageDialog.Show("操作已取消！", "提示信息", MessageBoxButton.OK, MessageBoxImage.None, this);
                    btnShengCheng.IsEnabled = true;
                    btnGuanBi.IsEnabled = true;
                    num = 0;
                    return;
                }
                if (e1.Error != null)
                {
                    // An exception from the worker body, such as a failed SaveToDB, is rethrown
                    // here; BackgroundWorker raises this event on the UI context that started it.
                    throw e1.Error;
                }
                // Continues with the next menu row; num was already advanced.
                LoadData();
                return;
            };
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// 加载底稿：查询服务取服务器保存的数据 (xml)，读入表样，填入数据后打开报表；没有表样时返回 false
        /// </summary>
        private static bool LoadPaper(ValidCell cell, DeclarationForm info, int jznd, out string xml)
        {
            // xml stays "" when the query fails or returns data for another template, so the
            // template then opens empty.
            xml = "";
            var hs = new Hashtable();
            var rvQuery = Utils.SendPacket<Hashtable>(info.QueryServicesId, PaperKeys(info));
            if (!rvQuery.Success)
            {
                // A failed query with MessageCode "10" is treated the same as one with no saved
                // data: it just leaves xml empty.
                if (rvQuery.MessageCode != "10")
                {
                    hs.Add("ERROR", "数据加载失败，请稍后再试！");
                }
            }
            else
            {
                xml = rvQuery.Data["XML"].ToString();
                if (!string.IsNullOrEmpty(rvQuery.Data["BBMBBM"].ToString()) && info.BbDm != rvQuery.Data["BBMBBM"].ToString())
                {
                    xml = "";
                }
            }
            //加载表样
            var report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", info.BbDm).FirstOrDefault();
            if (report == null)
            {
                return false;
            }
            report.Jznd = jznd;
            cell.ReadFromBuffer(report.CReportBlob);
            cell.report = report;
            cell.cellDatas = PacketToData.getPacketDataFromXml(info.BbDm, xml);
            // This opens the report without the true second argument that the worker passes when
            // it reopens after extraction or GetZCFZMX.
            cell.OpenReport(info.BbDm);
            return true;
        }

        /// <summary>
        /// 打印：每张勾选的表格像一键生成那样加载后，在选定的打印机上打印
        /// </summary>
        internal static void PrintPapers(string printerName, List<HuaBiaoMenu> menus)
        {
            // Each menu gets its own control, disposed by using, so nothing carries over between
            // forms.
            foreach (HuaBiaoMenu menu in menus)
            {
                DeclarationForm info = GetFormInfo(menu.BBZL_DM);
                bool loaded = false;
                using (var control = new CellControl(DB.Default))
                {
                    control.OnOpenForm += (sender, e) =>
                    {
                        string xml;
                        // The loaded flag is set only inside this handler. It stays false if the
                        // handler does not run before InitForm returns, and that form is skipped.
                        loaded = LoadPaper(e.cell, info, PaperYear(), out xml);
                    };
                    control.InitForm(info);
                    // Forms with no template are skipped silently rather than printed blank.
                    if (loaded)
                    {
                        control.PrintReport(printerName);
                    }
                }
            }
        }

        /// <summary>
        /// 底稿查询与提取服务的参数
        /// </summary>
        private static Hashtable PaperKeys(DeclarationForm info)
        {
            // The same keys (user, project code and BBZL_DM) are sent to both the query and the
            // extraction services, so both look up the data for this user and project.
            var hsPacket = new Hashtable();
            hsPacket.Add("USERBM", AppContext.CurrentUser.UserID);
            hsPacket.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            hsPacket.Add("BBZL_DM", info.BbzlDm);
            return hsPacket;
        }

        /// <summary>
        /// 表样的会计年度
        /// </summary>
        private static int PaperYear()
        {
            // The year is the first four characters of QSRQ_Q parsed as an int. It is 0 when the
            // project or QSRQ_Q is null, and Substring throws if the text is shorter than four
            // characters.
            int jznd = 0;
            if (AppContext.CurrentProjectInfo != null && AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            }
            return jznd;
        }

        /// <summary>
        /// 存储数据
        /// </summary>
        /// <param name="data"></param>
        private void SaveToDB(FtclCellData[] data)
        {
            // All rows for the report code are deleted and then reinserted in one transaction; any
            // failure rolls back so the old rows stay, and the exception is rethrown to the
            // worker.
            var db = DB.ZtDBHelper;
            try
            {
                db.BeginTransaction();
                db.Delete("delCellData", currentBbInfo.BbDm);
                foreach (var cd in data)
                {
                    var ht = new Hashtable();
                    ht.Add("REPORTCODE", currentBbInfo.BbDm);
                    ht.Add("IROW", cd.IRow);
                    ht.Add("ICOL", cd.ICol);
                    // The cell's CValue is stored in the IVALUE column.
                    ht.Add("IVALUE", cd.CValue);
                    ht.Add("FLAG", cd.CFlag);
                    db.Insert("InsertCellData", ht);
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 获取数据来源
        /// </summary>
        /// <returns></returns>
        private DataTable GetFormulaDataSources(Hashtable hs)
        {
            // Filtered by the year and KJZD_DM that Button_Click passes in.
            var dt = DB.ZtDBHelper.QueryForDataTable("getFormulaDataSources", hs);
            return dt;
        }

        /// <summary>
        /// 获取数据来源
        /// </summary>
        /// <returns></returns>
        private DataTable GetFywssFormulaDataSources(string ND)
        {
            // Filtered only by the year string, which may be "" when the project year is unknown.
            var dt = DB.ZtDBHelper.QueryForDataTable("getFYWssDataSources", ND);
            return dt;
        }

        /// <summary>
        /// 获取数据来源
        /// </summary>
        /// <returns></returns>
        private DataTable GetDXXMFormulaDataSources()
        {
            // Only KJZD_DM is used, because this source is for the XMLXFL "01" case, which has no
            // year check.
            var hs = new Hashtable();
            hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            var dt = DB.ZtDBHelper.QueryForDataTable("getDXXMFormulaDataSources", hs);
            return dt;
        }

        /// <summary>
        /// 取资产负债明细数据
        /// </summary>
        /// <returns></returns>
        private List<Zcfzmx> GetZCFZMX()
        {
            var list = new List<Zcfzmx>();
            // hc is a running line number across all output rows; it only advances when a row is
            // added, so numbering has no gaps when an account has no amounts.
            int hc = 1;
            int nd = 0;
            if (AppContext.CurrentProjectInfo != null && AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                nd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            }
            //首先查询项目下轧差信息
            var ht = new Hashtable();
            ht.Add("XTKM_DM", currentBbInfo.ZcfzmxKmdm);
            ht.Add("ND", nd);
            var dt = DB.ZtDBHelper.QueryForDataTable("getQykmsByXtkm", ht);
            // For each account mapped to ZcfzmxKmdm, one row is produced per lowest-level
            // sub-account that has amounts; an account with no sub-accounts produces a single row
            // from its own totals.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var ht1 = new Hashtable();
                    ht1.Add("KM_DM", dr["QYKM_DM"].ToString());
                    ht1.Add("ND", nd);
                    var dt1 = DB.ZtDBHelper.QueryForDataTable("getQykmMj", ht1);
                    //有明细科目
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        foreach (DataRow dr1 in dt1.Rows)
                        {
                            var ht2 = new Hashtable();
                            ht2.Add("KM_DM", dr1["KM_DM"].ToString());
                            ht2.Add("ND", nd);
                            var dt2 = DB.ZtDBHelper.QueryForDataTable("getKMFSE", ht2);
                            if (dt2 != null && dt2.Rows.Count > 0)
                            {
                                var info1 = new Zcfzmx();
                                info1.HC = hc.ToString();
                                info1.XM = dr1["KM_MC"].ToString();
                                info1.JFJE = decimal.Parse(dt2.Rows[0]["JFJE"].ToString());
                                info1.DFJE = decimal.Parse(dt2.Rows[0]["DFJE"].ToString());
                                // The sign follows the parent account's KMXZ. For "J", an opening
                                // balance of QCJFJE 100 and QCDFJE 30 with JFJE 50 and DFJE 20
                                // gives QCYE 70 and QMYE 70 + 50 − 20 = 100; any other KMXZ
                                // subtracts the other way round.
                                if (dr["KMXZ"].ToString() == "J")
                                {
                                    info1.QCYE = decimal.Parse(dt2.Rows[0]["QCJFJE"].ToString()) - decimal.Parse(dt2.Rows[0]["QCDFJE"].ToString());
                                    info1.QMYE = info1.QCYE + decimal.Parse(dt2.Rows[0]["JFJE"].ToString()) - decimal.Parse(dt2.Rows[0]["DFJE"].ToString());
                                }
                                else
                                {
                                    info1.QCYE = decimal.Parse(dt2.Rows[0]["QCDFJE"].ToString()) - decimal.Parse(dt2.Rows[0]["QCJFJE"].ToString());
                                    info1.QMYE = info1.QCYE + decimal.Parse(dt2.Rows[0]["DFJE"].ToString()) - decimal.Parse(dt2.Rows[0]["JFJE"].ToString());
                                }
                                // TZS starts at 0, so SDS equals the closing balance QMYE.
                                info1.TZS = 0;
                                info1.SDS = info1.QMYE;
                                list.Add(info1);
                                hc++;
                            }
                        }
                    }
                    else
                    {
                        var ht3 = new Hashtable();
                        ht3.Add("KM_DM", dr["QYKM_DM"].ToString());
                        ht3.Add("ND", nd);
                        // Totals come from a different query here, and the row is named with the
                        // account's own QYKM_MC.
                        var dt3 = DB.ZtDBHelper.QueryForDataTable("getKMFSEFromFZZ", ht3);
                        if (dt3 != null && dt3.Rows.Count > 0)
                        {
                            var info2 = new Zcfzmx();
                            info2.HC = hc.ToString();
                            info2.XM = dr["QYKM_MC"].ToString();
                            info2.JFJE = decimal.Parse(dt3.Rows[0]["JFJE"].ToString());
                            info2.DFJE = decimal.Parse(dt3.Rows[0]["DFJE"].ToString());
                            // Same balance rule as for detail accounts.
                            if (dr["KMXZ"].ToString() == "J")
                            {
                                info2.QCYE = decimal.Parse(dt3.Rows[0]["QCJFJE"].ToString()) - decimal.Parse(dt3.Rows[0]["QCDFJE"].ToString());
                                info2.QMYE = info2.QCYE + decimal.Parse(dt3.Rows[0]["JFJE"].ToString()) - decimal.Parse(dt3.Rows[0]["DFJE"].ToString());
                            }
                            else
                            {
                                info2.QCYE = decimal.Parse(dt3.Rows[0]["QCDFJE"].ToString()) - decimal.Parse(dt3.Rows[0]["QCJFJE"].ToString());
                                info2.QMYE = info2.QCYE + decimal.Parse(dt3.Rows[0]["DFJE"].ToString()) - decimal.Parse(dt3.Rows[0]["JFJE"].ToString());
                            }
                            info2.TZS = 0;
                            info2.SDS = info2.QMYE;
                            list.Add(info2);
                            hc++;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 进度条事件处理过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged is raised on the UI thread, so the bar and label can be set
            // directly; UserState carries the text built in the worker.
            prgExportAndPrint.Value = e.ProgressPercentage;
            lblPercent.Content = e.UserState.ToString();
        }

        /// <summary>
        /// 关闭过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnQuXiao_Click(object sender, RoutedEventArgs e)
        { 
            // Only sets the cancel request on the current worker; the form being worked on still
            // finishes unless the request is seen before the work ends.
            bgw.CancelAsync();
            PrgPanel.Visibility = Visibility.Collapsed;
            lblPercent.Visibility = Visibility.Collapsed;
        }

        private string GetJznd()
        {
            // This is the same year source as PaperYear, kept as a string, and it is "" when the
            // project or QSRQ_Q is missing.
            string ND = "";
            if (AppContext.CurrentProjectInfo != null && AppContext.CurrentProjectInfo.QSRQ_Q != null)
                ND = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
            return ND;
        }
    }
}
