/*
 * Hosts a spreadsheet-style report control inside a WPF view. It loads one report's template and
 * data on background workers and saves edits back through remote services and, for some forms, a
 * local database. On the first Loaded event, the report kind code from the menu item selects a
 * DeclarationForm through GetFormInfo, and showControl builds the CellControl and wires its
 * events. Opening, refreshing and extraction fetch XML from query or extract services, load the
 * template blob and data into the cell, and highlight citation buttons whose code is already
 * recorded. Saving starts from the toolbar, Ctrl+S or ISaver.Save, and all three paths share
 * currentBbInfo, cellControl and the preparer and reviewer strings, so showControl must run before
 * any of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.EventAggregations;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Domain;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.BLL.Sjtb;
using CALRIDEX.PRIVELIX.Application.BLL.Yyyj;
using CALRIDEX.PRIVELIX.Application.Common;
using Utils = CALRIDEX.PRIVELIX.Application.Common.Utils;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Project;
using System.IO;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.HuaBiao
{
    /// <summary>
    /// HuaBiaoView.xaml 的交互逻辑
    /// </summary>
    public partial class HuaBiaoView : ISaver
    {
        #region 字段...

        /// <summary>
        /// The view model passed to the constructor; the Loaded handler expects its ParamsData to
        /// be a ProjectMainViewModel.Helper.
        /// </summary>
        private HuaBiaoViewModel model;
        /// <summary>
        /// Created in showControl and null until the first Loaded event, so Changed and Save can
        /// only be used after the view has loaded.
        /// </summary>
        private CellControl cellControl;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Set by showControl from GetFormInfo, which returns null when the configuration query
        /// yields no row; every handler below reads members of it.
        /// </summary>
        private DeclarationForm currentBbInfo;   //报表信息
        /// <summary>
        /// Starts true and is cleared after the first load; nothing sets it back, so the control is
        /// built only once per view instance.
        /// </summary>
        private bool reLoad = true;  //重新加载
        /// <summary>
        /// These four strings are filled from the service reply on a background thread whenever a
        /// form opens or is extracted; cell_OnChouPing uses them, falling back to defaults when a
        /// value is empty.
        /// </summary>
        private string bzr = string.Empty;  //制单人
        private string bzrq = string.Empty;  //制单日期
        private string fhr = string.Empty;  //复核人
        private string fhrq = string.Empty;  //复核日期

        /// <summary>
        /// Written only by the GetFYWss branch of cell_MouseRClick and passed to DgYezView as "YF";
        /// the GetWss branch leaves it unchanged, so it keeps the value from the last GetFYWss
        /// cell.
        /// </summary>
        private string yf = "";  //单体填报省以时获取的月份
        /// <summary>
        /// Holds the "getQykmsByXtkm" result for the cell most recently right-clicked with a source
        /// formula; ShowDgsjyl reads it when the menu item is chosen.
        /// </summary>
        private DataTable dtQykm;  //科目对应企业科目

        #endregion


        /// <summary>
        /// Only builds the XAML. No model, Loaded handler or event aggregator is set, so no report
        /// is ever loaded through this constructor.
        /// </summary>
        public HuaBiaoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Report loading is deferred to the Loaded event. The event aggregator is resolved here
        /// from the container because the save paths and cell_OnOpenForm publish SaveTableEvent
        /// through it.
        /// </summary>
        public HuaBiaoView(HuaBiaoViewModel vm) : base(vm)
        {
            InitializeComponent();
            model = vm;
            this.Loaded += HuaBiaoView_Loaded;
            this.Unloaded += HuaBiaoView_Unloaded;
            _eventAggregator = IocContainer.Current.Resolve<IEventAggregator>();
        }

        #region 事件...

        void HuaBiaoView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Forces a full collection when the view leaves the tree. The control and fields stay
            // in place and reLoad stays false, so a later Loaded does not rebuild anything.
            GC.Collect();
        }

        /// <summary>
        /// WPF can raise Loaded again each time the view is re-attached. Because reLoad is checked
        /// first, showControl runs only once, and only one CellControl is ever added to
        /// cellFormsHost.
        /// </summary>
        void HuaBiaoView_Loaded(object sender, RoutedEventArgs e)
        {
            //只有第一次加载时才载入花表信息
            if (reLoad)
            {
                // The "as" cast yields null when ParamsData is not a Helper, and the next line
                // then throws before any state is set.
                ProjectMainViewModel.Helper helper = model.ParamsData as ProjectMainViewModel.Helper;
                //菜单项使用的报表种类代码
                string bbzlDm = helper.CurrentMenuItemData.DataID;
                // An empty DataID stops loading from inside the Loaded handler.
                // AppContext.CurrentBBZLDM is not updated, no control is built, and reLoad stays
                // true.
                if (string.IsNullOrEmpty(bbzlDm))
                {
                    throw new ArgumentNullException("报表种类代码未找到");
                }
                //报表种类代码给统一变量
                AppContext.CurrentBBZLDM = bbzlDm;
                //加载报表控件
                showControl(bbzlDm);
                //第一次加载完更改状态
                reLoad = false;
            }
        }

        #endregion

        #region ISaver接口...
        public bool Changed
        {
            get
            {
                // Unsaved edits count only for forms that have a save service. A form with an
                // empty SaveServicesId always reports false, even when its cell is edited. The
                // setter below writes through to the cell flag with no such check.
                return cellControl.GetCell().cell.Changed && !string.IsNullOrEmpty(currentBbInfo.SaveServicesId);
            }
            set
            {
                cellControl.GetCell().cell.Changed = value;
            }
        }

        /// <summary>
        /// This is the silent counterpart of cell_OnBaoCunShuJu and runs the same validate, store
        /// and send steps without dialogs. Unlike that handler, it does not force isChange for
        /// parent "0601", does not copy isChange into currentBbInfo.IsChange, and does not clear
        /// Changed. When SaveServicesId is empty, nothing is done and true is returned.
        /// </summary>
        public bool Save()
        {
            if (!string.IsNullOrEmpty(currentBbInfo.SaveServicesId))
            {
                // SaveEdit commits any cell still being edited, so the text typed last is included
                // in the data read by GetCurrentReporSaveData.
                ValidCell cell = cellControl.GetCell().cell;
                cell.SaveEdit();
                // Each GetCurrentReporSaveData call sets isChange. The value from the call that
                // builds CellDataArray is the one published in TableArg.
                bool isChange;
                // The local cell table is written and the form sent to SaveServicesId only after
                // HbMgr's validation and save succeed.
                if (currentBbInfo.NeedSaveToDB)  // 保存到数据库
                {
                    //业务规则校验 并 保存至数据库
                    var returnValue = HbMgr.SaveHBData(cell.GetCurrentReporSaveData(out isChange), currentBbInfo.BbDm);
                    // If HbMgr's business-rule check fails, Save returns false before anything is
                    // written locally or sent to SaveServicesId.
                    if (returnValue.Success)
                    {
                        //保存至报表系统库中
                        SaveToDB(cell.GetCurrentReporSaveData(out isChange));
                        // Reads TBSJ from the first row of the "AttachMsg" table in the returned
                        // DataSet and records it for BbDm only when it is non-empty. This line
                        // needs that table and at least one row.
                        if (!string.IsNullOrEmpty(returnValue.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString()))
                        {
                            HbMgr.UpdateTbsj(returnValue.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), currentBbInfo.BbDm);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Rows whose BudOrder is "SKIP" are dropped, and the rest are sorted by row and
                // then by column. Example: cells at (2,3), (1,5) and (1,2) are sent as (1,2),
                // (1,5), (2,3).
                currentBbInfo.CellDataArray = cell.GetCurrentReporSaveData(out isChange).Where(t => t.BudOrder != "SKIP").OrderBy(t => t.IRow).ThenBy(t => t.ICol).ToArray();
                BuildData build = new BuildData();
                // BuildXml turns the whole currentBbInfo, including the CellDataArray set just
                // above, into the packet for the save service.
                var packet = build.BuildXml(currentBbInfo);

                // Only Success is checked; the DataTable the service returns is not used.
                var returnValue1 = Utils.SendPacket<DataTable>(currentBbInfo.SaveServicesId, packet);
                if (returnValue1.Success)
                {
                    // Other views subscribed to SaveTableEvent learn the title and kind code of
                    // the saved form and whether its data changed.
                    _eventAggregator.GetEvent<SaveTableEvent>().Publish(new TableArg()
                    {
                        Name = currentBbInfo.Title,
                        Number = currentBbInfo.BbzlDm,
                        IsChange = isChange
                    });
                }
                else
                {
                    return false;
                }
            }
            // Returns true unless the validation or the send to the save service fails.
            return true;
        }
        #endregion

        #region 自定义方法...


        //动态显示控件
        /// <summary>
        /// 动态显示控件
        /// </summary>
        public void showControl(string bbzlDm)
        {
            //获取报表信息实例
            currentBbInfo = GetFormInfo(bbzlDm);
            //创建控件实例
            cellControl = new CellControl(DB.Default);

            //绑定事件
            cellControl.OnOpenForm += cell_OnOpenForm;
            // Open, save, extract, refresh, review and export all come from the control. Each
            // handler reads currentBbInfo, which GetFormInfo assigned just before the control was
            // created.
            cellControl.OnBaoCunShuJu += cell_OnBaoCunShuJu;
            cellControl.OnTiQuShuJu += cell_OnTiQuShuJu;
            // Refresh reuses cell_OnOpenForm, so it fetches from the services and reloads the
            // template exactly as the first open does.
            cellControl.OnShuaXin += cell_OnOpenForm;
            cellControl.OnChouPing += cell_OnChouPing;
            cellControl.OnExportToExcel += cellControl_OnExportToExcel;

            //初始化
            cellControl.InitForm(currentBbInfo);

            //对外函补充资料 化表右键 复核抽屏功能不显示
            if (AppContext.CurrentTODO["XMLXFL"].ToString() == "00" && currentBbInfo.ParentBbzldm != "0801")
            {
                // This check runs once, right after InitForm. The project type and parent code are
                // not read again, so later changes to them do not affect the buttons.
                cellControl.HzBtnState();
            }

            //加入到化表容器
            ((System.Windows.Forms.Control)cellControl).Dock = System.Windows.Forms.DockStyle.Fill;
            ((System.Windows.Forms.Control)cellControl).Focus();
            // CellControl is a WinForms control, so it is cast to System.Windows.Forms.Control to
            // set Dock and Focus and to be added to cellFormsHost. Dock is Fill so the control
            // resizes with the host area.
            cellFormsHost.Controls.Add((System.Windows.Forms.Control)cellControl);
            //不可编辑
            if (AppContext.CurrentProjectInfo.ISREAD)
            {
                // Read-only mode is applied once here. cell_OnOpenForm also sets WorkbookReadonly
                // from the same ISREAD flag each time a report opens.
                cellControl.SetReadOnly();
            }
        }

        /// <summary>
        /// 导出EXCEL
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cellControl_OnExportToExcel(object sender, CellControlEventArgs e)
        {
            // The user picks a folder, and the file name is the cell's ReportName plus ".xls".
            // Example: ReportName "A" in folder "out" gives "out\A.xls". The overwrite prompt
            // shows "A" without the extension.
            var cell = e.cell;
            var ofd = new System.Windows.Forms.FolderBrowserDialog();
            string FilePath = cell.ReportName + ".xls";

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FilePath = Path.Combine(ofd.SelectedPath, FilePath);
                // The question is asked only when the file already exists. Any answer other than
                // Yes returns without exporting.
                if (File.Exists(FilePath) && MessageDialog.Show(string.Format("{0}已经存在，是否覆盖此文件？", Path.GetFileNameWithoutExtension(FilePath)), "提示信息", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                // A return value of 0 from ExportExcelFileEx is treated as failure; any other
                // value counts as success.
                if (cell.ExportExcelFileEx(FilePath, 0) == 0)
                {
                    MessageDialog.Show("数据导出失败！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                }
                else
                {
                    MessageDialog.Show("数据导出成功！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));
                }
            }
        }

        /// <summary>
        /// 抽屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cell_OnChouPing(object sender, CellControlEventArgs e)
        {
            // Builds the parameters for the modal "PzjcView" window. Empty preparer or reviewer
            // values fall back to defaults: BZR becomes the current user's RealName, FHR becomes
            // the project's XMFZR, and each empty date becomes today's date as yyyy-MM-dd.
            // Example: if the last service reply had empty BZR and BZRQ, the window gets the
            // user's name and today's date.
            Hashtable ht = new Hashtable();
            ht.Add("BBZLDM", currentBbInfo.BbzlDm);
            ht.Add("BZR", string.IsNullOrEmpty(bzr) ? AppContext.CurrentUser.RealName : bzr);
            ht.Add("BZRQ", string.IsNullOrEmpty(bzrq) ? DateTime.Now.ToString("yyyy-MM-dd") : bzrq);
            ht.Add("FHR", string.IsNullOrEmpty(fhr) ? AppContext.CurrentTODO["XMFZR"].ToString() : fhr);
            ht.Add("FHRQ", string.IsNullOrEmpty(fhrq) ? DateTime.Now.ToString("yyyy-MM-dd") : fhrq);

            WindowOption wo = new WindowOption();
            wo.ID = "PzjcView";
            wo.IsModalWindow = true;
            wo.ParentWindow = Window.GetWindow(this);
            wo.Content = ht;
            MVVMHelper.ShowWindow(wo);
        }

        /// <summary>
        /// 获取报表信息
        /// </summary>
        /// <param name="bbzlDm"></param>
        /// <returns></returns>
        private DeclarationForm GetFormInfo(string bbzlDm)
        {
            // One query with the project's FQRQ and CURRENT_DATE and the kind code; only the first
            // row is used. When no row is found, null is returned and showControl keeps it as
            // currentBbInfo.
            DeclarationForm declarationForm = null;
            var dicParm = new Hashtable { { "FQRQ", AppContext.CurrentProjectInfo.FQRQ }, { "CURRENT_DATE", AppContext.CurrentProjectInfo.CURRENTDATE }, { "BBZL_DM", bbzlDm } };
            var formTable = HbMgr.GetHuaBiaoInfo(dicParm);
            if (formTable != null && formTable.Rows.Count > 0)
            {
                var formRow = formTable.Rows[0];
                // The instance type comes from DeclarationService for BBDM. BbDm is then also set
                // explicitly, and cell_OnOpenForm uses it as the template code.
                declarationForm = DeclarationService.CreateDeclarationFormInstance(formRow["BBDM"].ToString());
                declarationForm.BbDm = formRow["BBDM"].ToString();
                declarationForm.BbzlDm = formRow["BBZL_DM"].ToString();
                // A null parent code becomes an empty string, so the StartsWith("06") and equality
                // checks on ParentBbzldm work on a string.
                declarationForm.ParentBbzldm = formRow["PARENT_BBZLDM"] == DBNull.Value ? "" : formRow["PARENT_BBZLDM"].ToString();
                declarationForm.Title = formRow["TITLE"].ToString();
                // A null DYN_ADD_ROW or NEEDSAVETODB means false. Any other value goes through
                // bool.Parse, which accepts only "True" or "False" in any letter case and throws
                // otherwise.
                declarationForm.CanAddRow = formRow["DYN_ADD_ROW"] != DBNull.Value && bool.Parse(formRow["DYN_ADD_ROW"].ToString());
                declarationForm.ShowBtnCp = formRow["SHOW_BTN_CP"].ToString();
                declarationForm.ShowBtnTq = formRow["SHOW_BTN_TQ"].ToString();
                // Empty service ids switch features off. An empty SaveServicesId disables Changed,
                // Save and Ctrl+S, and an empty TiQuServicesId skips the extract-service branches.
                declarationForm.SaveServicesId = formRow["SAVESERVICES_ID"].ToString();
                declarationForm.QueryServicesId = formRow["QUERYSERVICES_ID"].ToString();
                declarationForm.TiQuServicesId = formRow["TIQUSERVICES_ID"].ToString();
                declarationForm.ZcfzmxKmdm = formRow["ZCFZMX_KMDM"].ToString();
                declarationForm.NeedSaveToDB = formRow["NEEDSAVETODB"] != DBNull.Value && bool.Parse(formRow["NEEDSAVETODB"].ToString());
                declarationForm.SyncReportCode = formRow["SYNCREPORTCODE"].ToString();
            }
            return declarationForm;
        }

        //打开form
        void cell_OnOpenForm(object sender, CellControlEventArgs e)
        {
            // Work is split across threads. The year, progress bar and hidden form are set up on
            // the UI thread. DoWork queries services, syncs data and loads the template off the UI
            // thread. RunWorkerCompleted then fills and opens the report back on the UI thread.
            ValidCell cell = e.cell;
            //记录xml
            string xml = "";
            //模板代码
            string bbmbDm = currentBbInfo.BbDm;
            // The year is the first four characters of QSRQ_Q's text parsed as an integer. It
            // stays 0 when the project info or QSRQ_Q is null.
            int jznd = 0;
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                {
                    jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
                }
            }

            // A BackgroundWorker created on the UI thread raises RunWorkerCompleted on that
            // thread, which is why the forms and dialogs are touched only there.
            BackgroundWorker bkWorker = new BackgroundWorker();
            ShowProgressBar();
            // The form stays collapsed until the completion handler succeeds. On the error path it
            // is never made visible again.
            forms.Visibility = Visibility.Collapsed;
            bkWorker.DoWork += (sender1, e1) =>
            {
                Hashtable ht = new Hashtable();
                //查询报表
                var htField = new Hashtable();
                htField.Add("USERBM", AppContext.CurrentUser.UserID);
                htField.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                htField.Add("BBZL_DM", currentBbInfo.BbzlDm);
                // The query service is tried first, and its failure code decides which other
                // source is tried next.
                var rv = Utils.SendPacket<Hashtable>(currentBbInfo.QueryServicesId, htField);
                if (!rv.Success)
                {
                    // Only MessageCode "10" leads to the other sources; any other failure records
                    // ERROR. DoWork still continues after that, loading formula notes and, if a
                    // template is found, syncing data and setting formula sources. The completion
                    // handler then shows the error and does not open the report.
                    if (rv.MessageCode != "10")
                    {
                        ht.Add("ERROR", "数据加载失败，请稍后再试！");
                    }
                    else if (AppContext.CurrentTODO["XMLXFL"].ToString() == "00")
                    {
                        //获取企业上传的数据
                        if (currentBbInfo.ParentBbzldm.StartsWith("06"))
                        {
                            // The service id is derived by replacing the last two characters of
                            // SaveServicesId with "10". Example: "ABC_01" becomes "ABC_10".
                            var tq = currentBbInfo.SaveServicesId.Substring(0, currentBbInfo.SaveServicesId.Length - 2) + "10";
                            rv = Utils.SendPacket<Hashtable>(tq, htField);
                            //存在现金流量表主表数据
                        }
                        else if (currentBbInfo.BbzlDm == "100003")
                        {
                            rv = Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_11", htField);

                        }
                        else if (currentBbInfo.BbzlDm == "100004")
                        {
                            rv = Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_12", htField);

                        }
                        //存在明细表初始化功能
                        else if (!string.IsNullOrEmpty(currentBbInfo.TiQuServicesId))
                        {
                            rv = Utils.SendPacket<Hashtable>(currentBbInfo.TiQuServicesId, htField);
                        }
                        // If no branch matched, rv is still the failed query result, so Success is
                        // false and xml stays empty.
                        if (rv != null && rv.Success)
                        {
                            xml = rv.Data["XML"].ToString();
                            // When the service names a template code (BBMBBM) that differs from
                            // bbmbDm, the XML is discarded. The report then opens on the local
                            // template without that data, and only the ZcfzmxKmdm fallback can
                            // fill it.
                            if (!string.IsNullOrEmpty(rv.Data["BBMBBM"].ToString()) && bbmbDm != rv.Data["BBMBBM"].ToString())
                            {
                                xml = ""; //不一致时，下发报表模板替换
                            }
                            // These fields are written from the worker thread and read later on
                            // the UI thread by cell_OnChouPing and by the next load.
                            bzr = rv.Data["BZR"].ToString();
                            bzrq = rv.Data["BZRQ"].ToString();
                            fhr = rv.Data["FHR"].ToString();
                            fhrq = rv.Data["FHRQ"].ToString();
                        }
                    }
                    else if (!string.IsNullOrEmpty(currentBbInfo.TiQuServicesId))
                    {
                        // Project types other than "00" skip the alternative sources and try only
                        // the extract service, if one is configured.
                        rv = Utils.SendPacket<Hashtable>(currentBbInfo.TiQuServicesId, htField);
                        if (rv.Success)
                        {
                            xml = rv.Data["XML"].ToString();
                            if (!string.IsNullOrEmpty(rv.Data["BBMBBM"].ToString()) && bbmbDm != rv.Data["BBMBBM"].ToString())
                            {
                                xml = ""; //不一致时，下发报表模板替换
                            }
                            bzr = rv.Data["BZR"].ToString();
                            bzrq = rv.Data["BZRQ"].ToString();
                            fhr = rv.Data["FHR"].ToString();
                            fhrq = rv.Data["FHRQ"].ToString();
                        }
                    }

                }
                else
                {
                    // The query service succeeded. Its XML, template check and preparer and
                    // reviewer fields are handled the same way as in the fallback branches.
                    xml = rv.Data["XML"].ToString();
                    if (!string.IsNullOrEmpty(rv.Data["BBMBBM"].ToString()) && bbmbDm != rv.Data["BBMBBM"].ToString())
                    {
                        xml = ""; //不一致时，下发报表模板替换
                    }
                    bzr = rv.Data["BZR"].ToString();
                    bzrq = rv.Data["BZRQ"].ToString();
                    fhr = rv.Data["FHR"].ToString();
                    fhrq = rv.Data["FHRQ"].ToString();
                }



                //设置公式说明
                cellControl.FormulaMemoTable = DB.Default.QueryForDataTable("getFormulaMemo", bbmbDm);

                //加载报表
                var report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", bbmbDm).FirstOrDefault();
                // Without a template row, DoWork stops with an error. The data sync and
                // formula-source steps below do not run for this open.
                if (report == null)
                {
                    ht.Add("ERROR", "未配置表样！");
                    e1.Result = ht;
                    return;
                }
                // The report carries the year taken from QSRQ_Q, which stays 0 when none is set.
                report.Jznd = jznd;

                //同步数据
                SjtbMgr.Tbsj("PZTZS");
                // Four named datasets are synced every time, followed by each comma-separated code
                // in SyncReportCode in order. Example: "A,B" calls HbMgr.Tbsj("A") and then
                // HbMgr.Tbsj("B"). A trailing comma also produces a call with an empty code.
                SjtbMgr.Tbsj("KJKMS");
                SjtbMgr.Tbsj("PLQM");
                SjtbMgr.Tbsj("OFFSET");
                //同步数据
                if (!string.IsNullOrEmpty(currentBbInfo.SyncReportCode))
                {
                    string[] codestr = currentBbInfo.SyncReportCode.Split(',');
                    foreach (string reportCode in codestr)
                    {
                        HbMgr.Tbsj(reportCode);
                    }
                }

                //设置几个报表公共的值
                if (AppContext.CurrentTODO["XMLXFL"].ToString() == "01")
                {
                    // The formula data sources are chosen in this order. Project type "01" uses
                    // GetDXXMFormulaDataSources. Templates "200020002" and "200030002" set
                    // FYWssFormulaDataSources by year. All others use the year and SydKjzz. The
                    // result is stored in AppContext before the report is opened.
                    AppContext.FormulaDataSources = GetDXXMFormulaDataSources();
                }
                else if (bbmbDm == "200020002" || bbmbDm == "200030002")  //非营利
                {
                    AppContext.FYWssFormulaDataSources = GetFywssFormulaDataSources(jznd.ToString());
                }
                else
                {
                    Hashtable ht1 = new Hashtable();
                    ht1.Add("ND", jznd.ToString());
                    ht1.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
                    AppContext.FormulaDataSources = GetFormulaDataSources(ht1);
                }

                //模板
                cell.ReadFromBuffer(report.CReportBlob);
                // The template blob is read into the cell on the worker thread, before the data is
                // attached in the completion handler.
                cell.report = report;

                // The data source is chosen in this order: XML from a service, then balances
                // computed by GetZCFZMX when ZcfzmxKmdm is set, otherwise nothing. With no "DATA"
                // key, the Hashtable indexer returns null, so cellDatas is null.
                if (!string.IsNullOrEmpty(xml))
                {
                    ht.Add("DATA", PacketToData.getPacketDataFromXml(bbmbDm, xml));
                }
                else if (!string.IsNullOrEmpty(currentBbInfo.ZcfzmxKmdm))
                {
                    ht.Add("DATA", BuildData.getZcfzmxData(bbmbDm, GetZCFZMX()));

                }
                e1.Result = ht;
            };
            bkWorker.RunWorkerCompleted += (sender1, e1) =>
            {
                // An exception from DoWork arrives here as e1.Error. The progress bar is closed
                // first, and the exception is then rethrown on the UI thread.
                if (e1.Error != null)
                {
                    CloseProgressBar();
                    throw e1.Error;
                }

                // BbDm is reassigned the template code that was captured when this open started.
                currentBbInfo.BbDm = bbmbDm;
                Hashtable ht1 = e1.Result as Hashtable;
                // An ERROR entry shows the message and returns, so the form stays collapsed and no
                // report is opened.
                if (ht1.ContainsKey("ERROR"))
                {
                    CloseProgressBar();
                    MessageDialog.Show(ht1["ERROR"].ToString(), "提示信息", MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                    return;
                }
                cell.cellDatas = ht1["DATA"] as FtclCellData[];
                forms.Visibility = Visibility.Visible;
                forms.Focus();
                cell.WorkbookReadonly = AppContext.CurrentProjectInfo.ISREAD;
                // OpenReport runs after cellDatas and WorkbookReadonly are set, so the report
                // opens with both the data and the read-only state.
                cell.OpenReport(bbmbDm);
                //需要点击事件
                ChangeYyyjColor(cell);
                // ChangeYyyjColor runs just before this, after the report opens, so the citation
                // markers are applied to the loaded cells.
                CloseProgressBar();

                //相应页面的值变化更新
                if (currentBbInfo.BbzlDm == "100005" || currentBbInfo.BbzlDm == "100006")
                {
                    // For these two kind codes, opening the form also publishes SaveTableEvent
                    // without setting IsChange, so other views can update as after a save.
                    _eventAggregator.GetEvent<SaveTableEvent>().Publish(new TableArg()
                    {
                        Name = currentBbInfo.Title,
                        Number = currentBbInfo.BbzlDm
                    });
                }

                //利润表 设置科目余额显示 全显或者半显
                if (currentBbInfo.BbzlDm == "200016")
                {
                    if (!string.IsNullOrEmpty(AppContext.CurrentTODO["BJZR_SYDKJDM"].ToString()))
                    {
                        // Column 8, row 4 becomes a drop-down cell keyed "sykjzdze" and filled
                        // with BJZR_SYDKJDM, but only when that value is non-empty.
                        cell.InitDropCell(8, 4, "sykjzdze", AppContext.CurrentTODO["BJZR_SYDKJDM"].ToString());
                    }
                }
            };

            // RunWorkerAsync returns at once, so the mouse handlers below are attached before the
            // data arrives.
            bkWorker.RunWorkerAsync();

            //查询科目对应企业科目
            cell.MouseLClick -= cell_MouseLClick;
            // This method runs on every open and refresh of the same cell. Removing each handler
            // before adding it keeps exactly one subscription per event.
            cell.MouseLClick += cell_MouseLClick;

            cell.MouseRClick -= cell_MouseRClick;
            cell.MouseRClick += cell_MouseRClick;

            cell.CtrlSClick -= cell_CtrlSClick;
            cell.CtrlSClick += cell_CtrlSClick;
        }

        private void cell_MouseRClick(object sender, AxCELL50Lib._DCell2000Events_MouseRClickEvent e)
        {
            // The menu handlers are detached first, so the "view data source" item appears only
            // when the cell just right-clicked holds a single source formula.
            var vCell = (sender as ValidCell);
            //先取消绑定
            vCell.MenuStart -= cell_MenuStart;
            vCell.MenuCommand -= cell_MenuCommand;
            //获取单元格公式
            string formula = vCell.GetFormula(e.col, e.row, 0);
            string formula1 = formula;
            // A formula containing '+' or '-' combines several values, so no source menu is
            // offered for it. Example: GetWss("a")+GetWss("b") returns here.
            if (formula1.IndexOfAny(new[] { '+', '-' }) != -1)
            {
                return;
            }
            //判断是否单体小企业
            if (formula.IndexOf("GetWss") != -1)
            {
                // Splitting on double quotes puts the first quoted argument at index 1. Example:
                // GetWss("X") splits into "GetWss(", "X", ")", so xtkmDm is "X".
                string[] strAry = formula.Split('"');
                string xtkmDm = strAry[1];

                int jznd = 0;
                if (AppContext.CurrentProjectInfo != null)
                {
                    if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                    {
                        jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
                    }
                }

                Hashtable ht = new Hashtable();
                ht.Add("XTKM_DM", xtkmDm);
                ht.Add("ND", jznd);
                // The mapped enterprise accounts for this account and year are stored in dtQykm
                // for ShowDgsjyl.
                dtQykm = DB.ZtDBHelper.QueryForDataTable("getQykmsByXtkm", ht);

                //右键菜单
                vCell.MenuStart += cell_MenuStart;
                // Once these are subscribed, the next menu opened on the cell adds item 1000, and
                // choosing it reaches ShowDgsjyl.
                vCell.MenuCommand += cell_MenuCommand;
            }
            //判断是否非营利
            else if (formula.IndexOf("GetFYWss") != -1)
            {
                string[] strAry = formula.Split('"');
                string xtkmDm = strAry[1];
                // For GetFYWss("X","M"), the split gives "GetFYWss(", "X", ",", "M", ")", so the
                // account is index 1 and the month is index 3.
                yf = strAry[3];
                int jznd = 0;
                if (AppContext.CurrentProjectInfo != null)
                {
                    if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                    {
                        jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
                    }
                }

                Hashtable ht = new Hashtable();
                ht.Add("XTKM_DM", xtkmDm);
                ht.Add("ND", jznd);
                dtQykm = DB.ZtDBHelper.QueryForDataTable("getQykmsByXtkm", ht);
                //右键菜单
                vCell.MenuStart += cell_MenuStart;
                vCell.MenuCommand += cell_MenuCommand;
            }
        }

        void cell_MenuCommand(object sender, AxCELL50Lib._DCell2000Events_MenuCommandEvent e)
        {
            //获取菜单项id
            int itemId = e.itemid;
            // Only id 1000, the item cell_MenuStart adds, is handled; any other menu id is
            // ignored.
            switch (itemId)
            {
                //点击查看数据来源
                case 1000:
                    ShowDgsjyl(e);
                    break;
            }
        }

        /// <summary>
        /// 展示对应的数据来源
        /// </summary>
        private void ShowDgsjyl(AxCELL50Lib._DCell2000Events_MenuCommandEvent e)
        {
            // The modal "DgYezView" window opens only when the last right-clicked formula mapped
            // to at least one enterprise account. Otherwise the user is told the value was typed
            // by hand or the account is not mapped.
            if (dtQykm != null && dtQykm.Rows.Count > 0)
            {
                Hashtable ht = new Hashtable();
                ht.Add("QYKM", dtQykm);
                ht.Add("YF", yf);
                WindowOption wo = new WindowOption();
                wo.ID = "DgYezView";
                wo.IsModalWindow = true;
                wo.ParentWindow = Window.GetWindow(this);
                wo.Content = ht;
                MVVMHelper.ShowWindow(wo);
            }
            else
            {
                MessageDialog.Show("数据为手工输入或者该科目未进行科目对照，无法查看数据来源！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// 添加鼠标右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cell_MenuStart(object sender, AxCELL50Lib._DCell2000Events_MenuStartEvent e)
        {
            // The item is added only when the control reports section 1, and it uses id 1000 so
            // that cell_MenuCommand can recognise it.
            if (e.section == 1)
            {
                (sender as ValidCell).AddPopMenu(1000, "查看数据来源", 0);
            }
        }

        void cell_MouseLClick(object sender, AxCELL50Lib._DCell2000Events_MouseLClickEvent e)
        {

            // A button cell has the note "BTN", compared here in upper case, and the text "引用依据".
            // Clicks on any other cell do nothing.
            var cell = sender as ValidCell;

            //获取单元格备注
            string note = cell.GetCellNote(e.col, e.row, 0);

            //判断是否点击引用依据按钮
            string text = cell.GetCellString(e.col, e.row, 0);

            if (note.ToUpper() == "BTN" && text == "引用依据")
            {
                string value = "";


                //获取引用依据中的引用编码值，如果值为空，则传Guid，否则使用原值
                //点击的单元格列索引值+1，替换值
                if (currentBbInfo.BbzlDm == "200044" || currentBbInfo.BbzlDm == "200072" || currentBbInfo.BbzlDm == "200100" || currentBbInfo.BbzlDm == "200110" || currentBbInfo.BbzlDm == "200116")
                {
                    value = cell.GetCellString(e.col + 2, e.row, 0);
                }
                else if (currentBbInfo.BbzlDm == "200094")
                {
                    value = cell.GetCellString(e.col + 5, e.row, 0);
                }
                else
                {
                    value = cell.GetCellString(e.col + 1, e.row, 0);
                }
                // An empty code, or a code cell that still shows the button caption, gets a new
                // GUID written back into the code cell. The citation then keeps its key when the
                // form is saved.
                if (string.IsNullOrEmpty(value) || value.Equals("引用依据"))
                {
                    value = Guid.NewGuid().ToString();
                    if (currentBbInfo.BbzlDm == "200044" || currentBbInfo.BbzlDm == "200072" || currentBbInfo.BbzlDm == "200100" || currentBbInfo.BbzlDm == "200110" || currentBbInfo.BbzlDm == "200116")
                    {
                        cell.SetCellString(e.col + 2, e.row, 0, value);
                    }
                    else if (currentBbInfo.BbzlDm == "200094")
                    {
                        cell.SetCellString(e.col + 5, e.row, 0, value);
                    }
                    else
                    {
                        cell.SetCellString(e.col + 1, e.row, 0, value);
                    }
                }
                Hashtable ht = new Hashtable();
                ht.Add("YYBM", value);
                WindowOption wo = new WindowOption();
                wo.ID = "YyyjView";
                wo.IsModalWindow = true;
                wo.ParentWindow = Window.GetWindow(this);
                wo.Content = ht;
                // The window is modal, so the colour refresh below runs only after the user closes
                // it. A citation recorded there is then highlighted at once.
                MVVMHelper.ShowWindow(wo);
                //反显颜色
                ChangeYyyjColor(cell);
            }
        }

        /// <summary>
        /// 反显颜色对象
        /// </summary>
        private void ChangeYyyjColor(ValidCell vcell)
        {
            // Loads the citations recorded for the project XMBM and returns early when the call
            // fails or finds none. For each cell on sheet 0 whose note is exactly "BTN", it reads
            // the code cell at the same offsets as cell_MouseLClick. When any record's YYBM
            // matches that code, the cell gets colour expression 1 ("255") and font style 2. The
            // scan costs columns × rows × records.
            DataTable dtYyyj = null;
            var rv = YyyjMgr.GetYyyjByXmbm(AppContext.CurrentTODO["XMBM"].ToString());
            if (rv.Success)
            {
                dtYyyj = rv.Data;
            }
            if (dtYyyj == null || dtYyyj.Rows.Count == 0)
            {
                return;
            }
            for (int i = 0; i < vcell.GetCols(0); ++i)
            {
                for (int j = 0; j < vcell.GetRows(0); ++j)
                {
                    string note = vcell.GetCellNote(i, j, 0);
                    if (note == "BTN")
                    {
                        string value = string.Empty;
                        if (currentBbInfo.BbzlDm == "200044" || currentBbInfo.BbzlDm == "200072" || currentBbInfo.BbzlDm == "200100" || currentBbInfo.BbzlDm == "200110" || currentBbInfo.BbzlDm == "200116")
                        {
                            value = vcell.GetCellString(i + 2, j, 0);
                        }
                        else if (currentBbInfo.BbzlDm == "200094")
                        {
                            value = vcell.GetCellString(i + 5, j, 0);
                        }
                        else
                        {
                            value = vcell.GetCellString(i + 1, j, 0);
                        }
                        foreach (DataRow dr in dtYyyj.Rows)
                        {
                            if (dr["YYBM"].ToString() == value)
                            {
                                vcell.SetColorExpr(1, "255");
                                vcell.SetCellTextColorExpr(i, j, 0, 1);
                                vcell.SetCellFontStyle(i, j, 0, 2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 点击数据提取按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cell_OnTiQuShuJu(object sender, CellControlEventArgs e)
        {
            //相应页面的值变化更新
            if (currentBbInfo.BbzlDm == "100005" || currentBbInfo.BbzlDm == "100006")
            {
                // For these two kind codes, extraction is a full reopen through cell_OnOpenForm.
                cell_OnOpenForm(sender, e);
                return;
            }
            // For project type "00", only the SyncReportCode datasets are synced, and the data
            // comes directly from the derived, fixed or extract service without the query service.
            // Unlike an open, this path sets neither report.Jznd nor the AppContext formula
            // sources, so they keep whatever the last open set.
            if (AppContext.CurrentTODO["XMLXFL"].ToString() == "00")
            {
                //同步数据
                if (!string.IsNullOrEmpty(currentBbInfo.SyncReportCode))
                {
                    string[] codestr = currentBbInfo.SyncReportCode.Split(',');
                    foreach (string reportCode in codestr)
                    {
                        HbMgr.Tbsj(reportCode);
                    }
                }
                ValidCell cell = e.cell;


                //记录xml
                string xml = "";
                //模板代码
                string bbmbDm = currentBbInfo.BbDm;

                var bkWorker = new BackgroundWorker();
                ShowProgressBar();
                forms.Visibility = Visibility.Collapsed;
                bkWorker.DoWork += (sender1, e1) =>
                {
                    Hashtable ht = new Hashtable();
                    var htField = new Hashtable();
                    htField.Add("USERBM", AppContext.CurrentUser.UserID);
                    htField.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                    htField.Add("BBZL_DM", currentBbInfo.BbzlDm);
                    ReturnValue<Hashtable> rv = null;
                    //获取企业上传的数据
                    if (currentBbInfo.ParentBbzldm.StartsWith("06"))
                    {
                        string tq = currentBbInfo.SaveServicesId.Substring(0, currentBbInfo.SaveServicesId.Length - 2) + "10";
                        rv = Utils.SendPacket<Hashtable>(tq, htField);
                        //存在现金流量表主表数据
                    }
                    else if (currentBbInfo.BbzlDm == "100003")
                    {
                        rv = Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_11", htField);

                    }
                    else if (currentBbInfo.BbzlDm == "100004")
                    {
                        rv = Utils.SendPacket<Hashtable>("PRIVELIX_KJBB_12", htField);

                    }
                    else if (!string.IsNullOrEmpty(currentBbInfo.TiQuServicesId))
                    {
                        rv = Utils.SendPacket<Hashtable>(currentBbInfo.TiQuServicesId, htField);
                    }
                    // rv stays null when no branch matched, and xml then stays empty.
                    if (rv != null && rv.Success)
                    {
                        xml = rv.Data["XML"].ToString();
                        if (!string.IsNullOrEmpty(rv.Data["BBMBBM"].ToString()) && bbmbDm != rv.Data["BBMBBM"].ToString())
                        {
                            xml = ""; //不一致时，下发报表模板替换
                        }
                        bzr = rv.Data["BZR"].ToString();
                        bzrq = rv.Data["BZRQ"].ToString();
                        fhr = rv.Data["FHR"].ToString();
                        fhrq = rv.Data["FHRQ"].ToString();
                    }

                    //设置公式说明
                    cellControl.FormulaMemoTable = DB.Default.QueryForDataTable("getFormulaMemo", bbmbDm);

                    //加载报表
                    var report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", bbmbDm).FirstOrDefault();
                    if (report == null)
                    {
                        ht.Add("ERROR", "未配置表样！");
                        e1.Result = ht;
                        return;
                    }
                    //模板
                    cell.ReadFromBuffer(report.CReportBlob);
                    cell.report = report;

                    if (!string.IsNullOrEmpty(xml))
                    {
                        ht.Add("DATA", PacketToData.getPacketDataFromXml(bbmbDm, xml));
                    }
                    else if (!string.IsNullOrEmpty(currentBbInfo.ZcfzmxKmdm))
                    {
                        ht.Add("DATA", BuildData.getZcfzmxData(bbmbDm, GetZCFZMX()));

                    }
                    e1.Result = ht;
                };
                // The completion handler matches the open path but ends with a success message. It
                // does not publish SaveTableEvent or set up the drop-down cell.
                bkWorker.RunWorkerCompleted += (sender1, e1) =>
                {
                    if (e1.Error != null)
                    {
                        CloseProgressBar();
                        throw e1.Error;
                    }

                    currentBbInfo.BbDm = bbmbDm;
                    Hashtable ht1 = e1.Result as Hashtable;
                    if (ht1.ContainsKey("ERROR"))
                    {
                        CloseProgressBar();
                        MessageDialog.Show(ht1["ERROR"].ToString(), "提示信息", MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                        return;
                    }
                    cell.cellDatas = ht1["DATA"] as FtclCellData[];
                    forms.Visibility = Visibility.Visible;
                    forms.Focus();
                    cell.WorkbookReadonly = AppContext.CurrentProjectInfo.ISREAD;
                    cell.OpenReport(bbmbDm);
                    //需要点击事件
                    ChangeYyyjColor(cell);

                    CloseProgressBar();
                    MessageDialog.Show("数据提取成功！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));
                };

                bkWorker.RunWorkerAsync();

            }
            else
            {
                //同步数据
                SjtbMgr.Tbsj("PZTZS");
                SjtbMgr.Tbsj("KJKMS");
                SjtbMgr.Tbsj("PLQM");
                SjtbMgr.Tbsj("OFFSET");
                //同步数据
                if (!string.IsNullOrEmpty(currentBbInfo.SyncReportCode))
                {
                    string[] codestr = currentBbInfo.SyncReportCode.Split(',');
                    foreach (string reportCode in codestr)
                    {
                        HbMgr.Tbsj(reportCode);
                    }
                }
                ValidCell cell = e.cell;


                //记录xml
                string xml = "";
                //模板代码
                string bbmbDm = currentBbInfo.BbDm;
                int jznd = 0;
                if (AppContext.CurrentProjectInfo != null)
                {
                    if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                    {
                        jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
                    }
                }

                //设置几个报表公共的值
                if (AppContext.CurrentTODO["XMLXFL"].ToString() == "01")
                {
                    AppContext.FormulaDataSources = GetDXXMFormulaDataSources();

                }
                else if (bbmbDm == "200020002" || bbmbDm == "200030002")  //非营利
                {
                    AppContext.FYWssFormulaDataSources = GetFywssFormulaDataSources(jznd.ToString());
                }
                else
                {
                    Hashtable ht = new Hashtable();
                    ht.Add("ND", jznd.ToString());
                    ht.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
                    AppContext.FormulaDataSources = GetFormulaDataSources(ht);
                }

                // Extraction has three options, tried in this order: the extract service, balances
                // computed by GetZCFZMX, or only a recalculation of the current template.
                if (!string.IsNullOrEmpty(currentBbInfo.TiQuServicesId))
                {
                    var bkWorker = new BackgroundWorker();
                    ShowProgressBar();
                    forms.Visibility = Visibility.Collapsed;
                    bkWorker.DoWork += (sender1, e1) =>
                    {
                        var htField = new Hashtable();
                        htField.Add("USERBM", AppContext.CurrentUser.UserID);
                        htField.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                        htField.Add("BBZL_DM", currentBbInfo.BbzlDm);
                        ReturnValue<Hashtable> rv = Utils.SendPacket<Hashtable>(currentBbInfo.TiQuServicesId, htField);
                        if (rv.Success)
                        {
                            xml = rv.Data["XML"].ToString();
                            if (!string.IsNullOrEmpty(rv.Data["BBMBBM"].ToString()) && bbmbDm != rv.Data["BBMBBM"].ToString())
                            {
                                xml = ""; //不一致时，下发报表模板替换
                            }
                            bzr = rv.Data["BZR"].ToString();
                            bzrq = rv.Data["BZRQ"].ToString();
                            fhr = rv.Data["FHR"].ToString();
                            fhrq = rv.Data["FHRQ"].ToString();
                        }
                        //加载报表
                        var report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", bbmbDm).FirstOrDefault();
                        // Without a template row, DoWork returns without a result. The completion
                        // handler then assigns null data and still calls OpenReport.
                        if (report == null)
                        {
                            return;
                        }
                        report.Jznd = jznd;
                        //模板
                        cell.ReadFromBuffer(report.CReportBlob);
                        cell.report = report;

                        // The XML is converted even when the service failed, in which case xml is
                        // still empty.
                        e1.Result = PacketToData.getPacketDataFromXml(bbmbDm, xml);
                    };
                    bkWorker.RunWorkerCompleted += (sender1, e1) =>
                    {
                        if (e1.Error != null)
                        {
                            CloseProgressBar();
                            throw e1.Error;
                        }
                        currentBbInfo.BbDm = bbmbDm;
                        cell.cellDatas = e1.Result as FtclCellData[];
                        cell.OpenReport(bbmbDm);
                        CloseProgressBar();
                        forms.Visibility = Visibility.Visible;
                        MessageDialog.Show("数据提取成功！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));

                    };

                    bkWorker.RunWorkerAsync();

                }
                else if (!string.IsNullOrEmpty(currentBbInfo.ZcfzmxKmdm))
                {
                    var bkWorker = new BackgroundWorker();

                    ShowProgressBar();
                    forms.Visibility = Visibility.Collapsed;
                    bkWorker.DoWork += (sender1, e1) =>
                    {

                        //加载报表
                        var report = DB.Default.QueryForList<FtbUsModalReport>("getReportInfoByReportCode", bbmbDm).FirstOrDefault();
                        if (report == null)
                        {
                            return;
                        }
                        report.Jznd = jznd;
                        //模板
                        cell.ReadFromBuffer(report.CReportBlob);
                        cell.report = report;

                        // The balance rows are built on the worker thread by GetZCFZMX, which runs
                        // several database queries.
                        e1.Result = BuildData.getZcfzmxData(bbmbDm, GetZCFZMX());
                    };
                    bkWorker.RunWorkerCompleted += (sender1, e1) =>
                    {
                        if (e1.Error != null)
                        {
                            CloseProgressBar();
                            throw e1.Error;
                        }
                        cell.cellDatas = e1.Result as FtclCellData[];
                        cell.OpenReport(bbmbDm);
                        CloseProgressBar();
                        forms.Visibility = Visibility.Visible;
                        MessageDialog.Show("数据提取成功！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));

                    };

                    bkWorker.RunWorkerAsync();
                }
                else
                {
                    // With no service and no balance account, CalculateAll recalculates the
                    // formulas already in the sheet on the UI thread, and success is reported at
                    // once.
                    cell.CalculateAll();
                    //利润表 设置科目余额显示 全显或者半显
                    if (currentBbInfo.BbzlDm == "200016")
                    {
                        if (!string.IsNullOrEmpty(AppContext.CurrentTODO["BJZR_SYDKJDM"].ToString()))
                        {
                            cell.InitDropCell(8, 4, "sykjzdze", AppContext.CurrentTODO["BJZR_SYDKJDM"].ToString());
                        }
                    }
                    MessageDialog.Show("数据提取成功！", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));
                }

                // This runs right after any worker is started, before it finishes, so Changed
                // treats the extraction as an unsaved edit. The "00" branch above never sets this
                // flag.
                cell.Changed = true;
            }
        }

        /// <summary>
        /// 点击保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cell_OnBaoCunShuJu(object sender, CellControlEventArgs e)
        {
            // This is the interactive save used by the save button and Ctrl+S. It shows a dialog
            // for each failure and for success. It does not check SaveServicesId itself, because
            // cell_CtrlSClick does that before calling it.
            ValidCell cell = e.cell;
            cell.SaveEdit();
            bool isChange;
            if (currentBbInfo.NeedSaveToDB)  // 保存到数据库
            {
                //业务规则校验 并 保存至数据库
                var returnValue = HbMgr.SaveHBData(cell.GetCurrentReporSaveData(out isChange), currentBbInfo.BbDm);
                // On a failed check, HbMgr's message is shown and nothing is written locally or
                // sent to the save service.
                if (returnValue.Success)
                {
                    //保存至报表系统库中
                    SaveToDB(cell.GetCurrentReporSaveData(out isChange));
                    // The first "AttachMsg" row's TBSJ is recorded for BbDm only when it is
                    // non-empty, exactly as in Save.
                    if (!string.IsNullOrEmpty(returnValue.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString()))
                    {
                        HbMgr.UpdateTbsj(returnValue.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), currentBbInfo.BbDm);
                    }
                }
                else
                {
                    MessageDialog.Show("保存失败：" + returnValue.Message, "提示信息", MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                    return;
                }
            }

            // The rows sent are filtered and sorted as in Save: "SKIP" rows are dropped, and the
            // rest are ordered by row and then by column.
            currentBbInfo.CellDataArray = cell.GetCurrentReporSaveData(out isChange).Where(t => t.BudOrder != "SKIP").OrderBy(t => t.IRow).ThenBy(t => t.ICol).ToArray();
            //当前表数据需要清理，故将现金流量表主表的isChange处理为true
            if (currentBbInfo.ParentBbzldm == "0601")
            {
                isChange = true;
            }
            // IsChange is stored on the form before BuildXml, so the packet carries it as well as
            // the published event.
            currentBbInfo.IsChange = isChange;
            BuildData build = new BuildData();
            var packet = build.BuildXml(currentBbInfo);
            //执行
            var retValue = Utils.SendPacket<DataTable>(currentBbInfo.SaveServicesId, packet);
            // An empty service message gives a plain failure dialog; otherwise the service's own
            // text is appended.
            if (!retValue.Success)
            {
                //报错之后直接截取报表系统中保存的错误提示信息
                if (string.IsNullOrEmpty(retValue.Message))
                {
                    MessageDialog.Show("保存失败", "提示信息", MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                }
                else
                {
                    MessageDialog.Show("保存失败：" + retValue.Message, "提示信息", MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                }
            }
            else
            {
                MessageDialog.Show("保存成功", "提示信息", MessageBoxButton.OK, MessageBoxImage.Information, Window.GetWindow(this));
                _eventAggregator.GetEvent<SaveTableEvent>().Publish(new TableArg()
                {
                    Name = currentBbInfo.Title,
                    Number = currentBbInfo.BbzlDm,
                    IsChange = isChange
                });
                // The change flag is cleared only when the server reports success.
                Changed = false;
            }
        }

        /// <summary>
        /// 保存到数据库
        /// </summary>
        /// <param name="data"></param>
        private void SaveToDB(FtclCellData[] data)
        {
            // The delete of all rows for BbDm and the insert of each cell run in one transaction.
            // Any exception rolls back, so the previous rows stay, and is then rethrown to the
            // save path. An empty array leaves the table with no rows for that code. The rows here
            // are not filtered, so "SKIP" cells are stored locally even though the packet leaves
            // them out.
            IDBHelper dbHelper = DB.ZtDBHelper;
            try
            {
                dbHelper.BeginTransaction();
                //删除原始单元格数据
                dbHelper.Delete("delCellData", currentBbInfo.BbDm);
                foreach (var cellD in data)
                {
                    Hashtable ht = new Hashtable();
                    ht.Add("REPORTCODE", currentBbInfo.BbDm);
                    ht.Add("IROW", cellD.IRow);
                    ht.Add("ICOL", cellD.ICol);
                    ht.Add("IVALUE", cellD.CValue);
                    ht.Add("FLAG", cellD.CFlag);
                    dbHelper.Insert("InsertCellData", ht);
                }
                dbHelper.CommitTransaction();
            }
            catch
            {
                dbHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 获取本期资产负债表
        /// </summary>
        /// <returns></returns>
        private List<Zcfzmx> GetZCFZMX()
        {
            // Builds the balance rows for the account in ZcfzmxKmdm and year jznd. Each mapped
            // enterprise account is expanded into its accounts from "getQykmMj", each with its own
            // amounts. When there are none, the mapped account's amounts come from
            // "getKMFSEFromFZZ". HC numbers only the rows actually added, starting at 1.
            List<Zcfzmx> zcfzmx = new List<Zcfzmx>();
            int hc = 1;
            int jznd = 0;
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                {
                    jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
                }
            }

            Hashtable ht = new Hashtable();
            ht.Add("XTKM_DM", currentBbInfo.ZcfzmxKmdm);
            ht.Add("ND", jznd);
            DataTable dtKm = DB.ZtDBHelper.QueryForDataTable("getQykmsByXtkm", ht);
            if (dtKm != null && dtKm.Rows.Count > 0)
            {
                foreach (DataRow dr in dtKm.Rows)
                {
                    Hashtable ht1 = new Hashtable();
                    ht1.Add("KM_DM", dr["QYKM_DM"].ToString());
                    ht1.Add("ND", jznd);
                    DataTable dtKmmj = DB.ZtDBHelper.QueryForDataTable("getQykmMj", ht1);
                    if (dtKmmj != null && dtKmmj.Rows.Count > 0)
                    {
                        foreach (DataRow dr1 in dtKmmj.Rows)
                        {
                            Hashtable ht2 = new Hashtable();
                            ht2.Add("KM_DM", dr1["KM_DM"].ToString());
                            ht2.Add("ND", jznd);
                            DataTable dtFse = DB.ZtDBHelper.QueryForDataTable("getKMFSE", ht2);
                            if (dtFse != null && dtFse.Rows.Count > 0)
                            {
                                Zcfzmx z = new Zcfzmx();
                                z.HC = hc.ToString();
                                z.XM = dr1["KM_MC"].ToString();
                                // Only the first row of each amount table is used, and every
                                // amount must parse as a decimal.
                                z.JFJE = decimal.Parse(dtFse.Rows[0]["JFJE"].ToString());
                                z.DFJE = decimal.Parse(dtFse.Rows[0]["DFJE"].ToString());
                                // The sign depends on KMXZ of the mapped account, and that value
                                // applies to all of its detail accounts. Example: with "J", QCJFJE
                                // 100, QCDFJE 30, JFJE 50 and DFJE 20, QCYE = 100 − 30 = 70 and
                                // QMYE = 70 + 50 − 20 = 100.
                                if (dr["KMXZ"].ToString() == "J")
                                {
                                    z.QCYE = decimal.Parse(dtFse.Rows[0]["QCJFJE"].ToString()) - decimal.Parse(dtFse.Rows[0]["QCDFJE"].ToString());
                                    z.QMYE = z.QCYE + decimal.Parse(dtFse.Rows[0]["JFJE"].ToString()) - decimal.Parse(dtFse.Rows[0]["DFJE"].ToString());
                                }
                                else
                                {
                                    // Any other KMXZ reverses the subtraction. With the same
                                    // numbers, QCYE = 30 − 100 = −70 and QMYE = −70 + 20 − 50 =
                                    // −100.
                                    z.QCYE = decimal.Parse(dtFse.Rows[0]["QCDFJE"].ToString()) - decimal.Parse(dtFse.Rows[0]["QCJFJE"].ToString());
                                    z.QMYE = z.QCYE + decimal.Parse(dtFse.Rows[0]["DFJE"].ToString()) - decimal.Parse(dtFse.Rows[0]["JFJE"].ToString());
                                }
                                z.TZS = 0;
                                // TZS is always 0 here, so SDS equals the closing balance QMYE.
                                z.SDS = z.QMYE;
                                zcfzmx.Add(z);
                                hc++;
                            }
                        }
                    }
                    else
                    {
                        Hashtable ht3 = new Hashtable();
                        ht3.Add("KM_DM", dr["QYKM_DM"].ToString());
                        ht3.Add("ND", jznd);
                        DataTable dtFse3 = DB.ZtDBHelper.QueryForDataTable("getKMFSEFromFZZ", ht3);
                        if (dtFse3 != null && dtFse3.Rows.Count > 0)
                        {
                            Zcfzmx z = new Zcfzmx();
                            z.HC = hc.ToString();
                            // Without detail accounts, the row is named after the mapped
                            // enterprise account (QYKM_MC) rather than a detail account's KM_MC.
                            z.XM = dr["QYKM_MC"].ToString();
                            z.JFJE = decimal.Parse(dtFse3.Rows[0]["JFJE"].ToString());
                            z.DFJE = decimal.Parse(dtFse3.Rows[0]["DFJE"].ToString());
                            if (dr["KMXZ"].ToString() == "J")
                            {
                                z.QCYE = decimal.Parse(dtFse3.Rows[0]["QCJFJE"].ToString()) - decimal.Parse(dtFse3.Rows[0]["QCDFJE"].ToString());
                                z.QMYE = z.QCYE + decimal.Parse(dtFse3.Rows[0]["JFJE"].ToString()) - decimal.Parse(dtFse3.Rows[0]["DFJE"].ToString());
                            }
                            else
                            {
                                z.QCYE = decimal.Parse(dtFse3.Rows[0]["QCDFJE"].ToString()) - decimal.Parse(dtFse3.Rows[0]["QCJFJE"].ToString());
                                z.QMYE = z.QCYE + decimal.Parse(dtFse3.Rows[0]["DFJE"].ToString()) - decimal.Parse(dtFse3.Rows[0]["JFJE"].ToString());
                            }
                            z.TZS = 0;
                            z.SDS = z.QMYE;
                            zcfzmx.Add(z);
                            hc++;
                        }
                    }
                }
            }
            return zcfzmx;
        }

        /// <summary>
        /// 获取公式数据源
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        private DataTable GetFormulaDataSources(Hashtable hs)
        {
            // The caller passes ND as the year string and KJZD_DM as the project's SydKjzz.
            var dt = DB.ZtDBHelper.QueryForDataTable("getFormulaDataSources", hs);
            return dt;
        }

        /// <summary>
        /// 非营利组织
        /// </summary>
        /// <param name="ND"></param>
        /// <returns></returns>
        private DataTable GetFywssFormulaDataSources(string ND)
        {
            // The year string is passed directly as the query parameter, not inside a Hashtable.
            var dt = DB.ZtDBHelper.QueryForDataTable("getFYWssDataSources", ND);
            return dt;
        }

        /// <summary>
        /// 大型项目
        /// </summary>
        /// <returns></returns>
        private DataTable GetDXXMFormulaDataSources()
        {
            Hashtable hs = new Hashtable();
            // Only the project's SydKjzz is used here; no year is passed.
            hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            var dt = DB.ZtDBHelper.QueryForDataTable("getDXXMFormulaDataSources", hs);
            return dt;
        }

        /// <summary>
        /// The handler is detached while the save runs. A Ctrl+S raised while the modal save
        /// dialogs are open therefore does not start a second save. If the save throws, the
        /// re-attach below is skipped, and Ctrl+S stays off for this cell.
        /// </summary>
        private void cell_CtrlSClick(object sender, EventArgs e)
        {
            (sender as ValidCell).CtrlSClick -= cell_CtrlSClick;
            if (!string.IsNullOrEmpty(currentBbInfo.SaveServicesId))
            {
                // GetCell() provides the event args that cell_OnBaoCunShuJu expects, so Ctrl+S
                // follows exactly the button's save path. It runs only for forms that have a save
                // service.
                cell_OnBaoCunShuJu(this, cellControl.GetCell());
            }
            (sender as ValidCell).CtrlSClick += cell_CtrlSClick;
        }
        #endregion
    }
}
