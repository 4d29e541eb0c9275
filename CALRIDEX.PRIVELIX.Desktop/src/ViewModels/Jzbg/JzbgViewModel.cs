/*
 * Two view models drive the assurance report page. JzbgViewModel's commands ask the server to
 * rebuild the structured report data on a BackgroundWorker, sending the current user, enterprise
 * and project keys, and report any failure in a dialog. Once the rebuild succeeds, the report
 * command opens a window showing the report at a built URL, or brings an existing one forward.
 * ReportViewModel backs that window and keeps its most recently constructed instance in a static
 * field, which is cleared when the window closes. JzbgViewModel reads that field to decide between
 * opening and refreshing, and to close an open report window when a new page model is built.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Common;
using Microsoft.Practices.Prism.Commands;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Jzbg
{
    /// <summary>
    /// 鉴证报告
    /// </summary>
    public class JzbgViewModel : ViewModelBase
    {
        private ICommand creteDataCommand;
        /// <summary>
        /// 生成报告数据库表命令
        /// </summary>
        public ICommand CreteDataCommand
        {
            get
            {
                // Created lazily on first read, so every later read returns the same command
                // instance.
                if (creteDataCommand == null)
                    creteDataCommand = new DelegateCommand(CreateData);
                return creteDataCommand;
            }
        }

        private string smxx;
        /// <summary>
        /// 说明信息
        /// </summary>
        public string SMXX
        {
            get { return smxx; }
            set
            {
                if (smxx != value)
                {
                    smxx = value;
                    RaisePropertyChanged("SMXX");
                }
            }
        }
        public JzbgViewModel()
        {
            // Assigned through the property so bound views get a PropertyChanged notification.
            SMXX =
                @"本页面主要实现两个功能：
         一是由底稿、申报表生成鉴证报告结构化数据，在申报表数据确认无误后，单击“生成报告审核表数据”可实现。 
         二是由鉴证报告结构化数据生成文字版报告正文及审核事项说明两部分，在报告审核表数据确认无误后，单击“生成鉴证报告”可实现。 
";
            //关闭报告窗口
            var view = ReportViewModel.Self;
            // Self is null when no report window is open; otherwise building this page closes the
            // report window left from before.
            if (view != null)
                view.CloseView();
        }

        /// <summary>
        /// 生成数据
        /// </summary>
        private void CreateData()
        {
            CalculateData(true);
        }

        /// <summary>
        /// 生成数据
        /// </summary>
        private void CalculateData(bool showMessage, Action onCalculated = null)
        {
            // The progress bar is shown before the worker starts, and each completion path closes
            // it before doing anything else.
            ShowProgressBarRequest.Raise(null);
            //开始计算最终数据
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
                {
                    var parames = new Hashtable();
                    parames.Add("USERBM", AppContext.CurrentUser.UserID);
                    parames.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
                    parames.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                    // The user ID, enterprise ID and project code from the current to-do item are
                    // read on the worker thread and sent under the operation key; the reply
                    // becomes e.Result for the completion handler.
                    e.Result = Utils.SendPacket<string>("PRIVELIX_JZBG_01", parames, null);

                };
            worker.RunWorkerCompleted += (sender, e) =>
                {
                    // An exception thrown in DoWork arrives here; the progress bar is closed
                    // first, then the error is rethrown in the completion handler.
                    if (e.Error != null)
                    {
                        CloseProgressBarRequest.Raise(null);
                        throw e.Error;
                    }
                    ReturnValue<string> result = e.Result as ReturnValue<string>;
                    // On a failed result the server message is shown as an error and onCalculated
                    // is skipped, so CreateReport never opens the report after a failed rebuild.
                    if (!result.Success)
                    {
                        CloseProgressBarRequest.Raise(null);
                        ShowDialogRequest.Raise(new MessageBoxNotification
                        {
                            Content = result.Message,
                            ParentWindow = Window,
                            Icon = MessageBoxImage.Error
                        });
                        return;
                    }

                    CloseProgressBarRequest.Raise(null);
                    // CreateData passes true to confirm success; CreateReport passes false so only
                    // the report window appears.
                    if (showMessage)
                        ShowDialogRequest.Raise(new MessageBoxNotification
                        {
                            Content = "报告审核表数据生成成功",
                            ParentWindow = Window,
                            Icon = MessageBoxImage.Information
                        });
                    // Runs only after a successful rebuild, inside the completion handler.
                    if (onCalculated != null)
                        onCalculated();
                };
            worker.RunWorkerAsync();
        }

        private ICommand createReportCommand;
        /// <summary>
        /// 生成报告命令
        /// </summary>
        public ICommand CreateReportCommand
        {
            get
            {
                if (createReportCommand == null)
                    createReportCommand = new DelegateCommand(CreateReport);
                return createReportCommand;
            }
        }
        /// <summary>
        /// 报告文件
        /// </summary>
        public string BgSrc { get; set; }

        /// <summary>
        /// 生成报告
        /// </summary>
        private void CreateReport()
        {
            // With no report server configured the command does nothing at all, not even the data
            // rebuild.
            if (NetParamsMgr.NetParams != null &&
                !string.IsNullOrWhiteSpace(NetParamsMgr.NetParams.CreateReportServer))
            {
                // For a server value S and project code X1 this yields
                // "S/work/privelix/jzbg/index.jsp?xmbm=X1"; the project code here comes from
                // CurrentProjectInfo, not from the to-do item used in the data packet.
                string url = NetParamsMgr.NetParams.CreateReportServer
                             + "/work/privelix/jzbg/index.jsp?xmbm="
                             + AppContext.CurrentProjectInfo.XMBM;

                // Regenerates the structured data silently, and shows the report once it succeeded.
                CalculateData(false, () =>
                {
                    var viewModel = ReportViewModel.Self;

                    // A new window receives the URL as its content; an already open window is only
                    // brought forward by Refresh and keeps its earlier URL.
                    if (viewModel == null)
                        ShowWindowRequest.Raise(new WindowOption
                        {
                            ID = "ReportView"
                            ,
                            Title = "鉴证报告"
                            ,
                            Content = url
                            ,
                            ParentWindow = Window
                        });
                    else
                        viewModel.Refresh();
                });
            }
        }
    }

    /// <summary>
    /// 报告显示框
    /// </summary>
    public class ReportViewModel : ViewModelBase
    {
        private string reportUrl;
        /// <summary>
        /// 报告地址 
        /// </summary>
        public string ReportUrl
        {
            get { return reportUrl; }
            set
            {
                if (reportUrl != value)
                {
                    reportUrl = value;
                    RaisePropertyChanged("ReportUrl");
                }
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {
            base.Init();
            //获取报告地址
            ReportUrl = ParamsData.ToString();
        }

        /// <summary>
        /// 自身
        /// </summary>
        private static ReportViewModel self;
        /// <summary>
        /// 当前实例
        /// </summary>
        public static ReportViewModel Self
        {
            get { return ReportViewModel.self; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ReportViewModel()
        {
            // Each construction overwrites the static field, so only the latest instance is
            // reachable through Self.
            self = this;
        }

        /// <summary>
        /// 刷新窗口
        /// </summary>
        public void Refresh()
        {
            // Does not reload the report; it activates the window and restores it if minimized or
            // maximized.
            Window.Activate();
            Window.WindowState = WindowState.Normal;
        }
        public void CloseView()
        {
            CloseWindowRequest.Raise(null);
        }
        public override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Clearing the field after the base closing logic lets the next CreateReport open a
            // fresh window instead of refreshing a closed one.
            self = null;
        }
    }
}
