/*
 * Drives a two-step upgrade in the window. On load, a background worker asks UpgradeMgr for newer
 * version info, stores it in ui and enables the upgrade button. The button then starts a second
 * worker that fetches or reuses the package zip, checks its MD5, unpacks it and returns the
 * folder. Work runs on BackgroundWorker threads, while the completion handlers, back on the UI
 * thread, update tbState, tbInfo, prgUpgrade and btnUpgrade. Upgrade relies on the ui that
 * CheckUpgrade set, and a successful run launches setup.exe from the package and shuts the
 * application down.
 */
namespace CALRIDEX.PRIVELIX.Upgrade
{
    using CALRIDEX.PRIRORIO.Core;
    using CALRIDEX.PRIRORIO.Core.Logging;
    using CALRIDEX.PRIRORIO.Core.Utility;
    using CALRIDEX.PRIRORIO.WPF.Controls;
    using CALRIDEX.PRIVELIX.Application;
    using CALRIDEX.PRIVELIX.Application.BLL.Sys;
    using CALRIDEX.PRIVELIX.Application.Entity.Sys;
    using CALRIDEX.PRIVELIX.Seedwork.Utility;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;

    public partial class MainWindow : MVVMWindow
    {
        private ILogger log = LoggerFactory.Create("upgrade");
        /// <summary>
        /// Version info from the last successful check: BBH names the package files, SM is shown as
        /// notes, and LINK and MD5 drive the download and its check.
        /// </summary>
        private UpgradeInfo ui;

        public MainWindow()
        {
            this.InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void BtnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            this.Upgrade();
        }

        private void CheckUpgrade()
        {
            this.prgUpgrade.Visibility = Visibility.Visible;
            // Disables the upgrade button while checking so Upgrade cannot run before ui is
            // filled.
            this.btnUpgrade.IsEnabled = false;
            BackgroundWorker worker = new BackgroundWorker {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            worker.DoWork += delegate (object sender, DoWorkEventArgs e) {
                this.log.LogInfo("开始检查是否有新版本...", new object[0]);
                // Any exception thrown here reaches RunWorkerCompleted as e.Error instead of
                // ending the application.
                e.Result = UpgradeMgr.GetNewVersionInfo();
            };
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e) {
                this.prgUpgrade.Visibility = Visibility.Hidden;
                if (e.Error != null)
                {
                    this.tbState.Text = "检查更新时发生错误!";
                    this.tbInfo.Text = e.Error.Message;
                    // The formatted exception goes to the log, while the window shows only
                    // e.Error.Message.
                    StringBuilder builder = new StringBuilder();
                    ExceptionMgr.FormatException(e.Error, builder);
                    this.log.LogError(builder.ToString(), new object[0]);
                }
                else
                {
                    // A null result or one of another type is treated as no update, not as an
                    // error.
                    ReturnValue<UpgradeInfo> result = e.Result as ReturnValue<UpgradeInfo>;
                    if (result == null)
                    {
                        this.tbState.Text = "没有可用的更新!";
                        this.log.LogInfo(this.tbState.Text, new object[0]);
                    }
                    else
                    {
                        this.ui = result.Data;
                        // Success with null Data also means no update; only a non-null ui enables
                        // the button, which Upgrade needs because it dereferences ui at once.
                        if (result.Success)
                        {
                            if (this.ui != null)
                            {
                                this.tbState.Text = "发现新版本：" + this.ui.BBH;
                                this.tbInfo.Text = this.ui.SM;
                                this.btnUpgrade.IsEnabled = true;
                                this.log.LogInfo(this.tbState.Text, new object[0]);
                            }
                            else
                            {
                                this.tbState.Text = "没有可用的更新!";
                                this.log.LogInfo(this.tbState.Text, new object[0]);
                            }
                        }
                        else
                        {
                            this.tbState.Text = "检查更新时发生错误!";
                            this.tbInfo.Text = result.Message;
                            this.log.LogError("检查更新时发生错误：{0}{1}", new object[] { Environment.NewLine, result.Message });
                        }
                    }
                }
            };
            worker.RunWorkerAsync();
        }

        private void MVVMWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.CheckUpgrade();
        }

        /// <summary>
        /// Runs download, verification and unpacking off the UI thread and, on success, hands
        /// control to the package's setup.exe.
        /// </summary>
        private void Upgrade()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), @"CALRIDEX\PRIVELIX\Upgrade");
            // Example: with BBH 2.1.0 the zip is %AppData%\CALRIDEX\PRIVELIX\Upgrade\2.1.0.zip and
            // it unpacks into the sibling folder 2.1.0; the worker delegates capture both paths.
            string str2 = Path.Combine(path, this.ui.BBH + ".zip");
            string str3 = Path.Combine(path, this.ui.BBH);
            this.prgUpgrade.Visibility = Visibility.Visible;
            this.btnUpgrade.IsEnabled = false;
            this.tbState.Text = "正在下载升级包，请稍候...";
            BackgroundWorker worker = new BackgroundWorker {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            worker.DoWork += delegate (object sender, DoWorkEventArgs e) {
                // flag becomes true only when a zip from an earlier run is present and its MD5
                // matches ui.MD5, letting the download be skipped.
                bool flag = false;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (File.Exists(str2))
                {
                    flag = MD5Helper.CompareFileMd5(str2, this.ui.MD5);
                }
                ReturnValue<string> returnValue = new ReturnValue<string> {
                    Success = true
                };
                if (flag)
                {
                    this.log.LogInfo("升级包已存在", new object[0]);
                }
                else
                {
                    this.log.LogInfo("准备下载升级包...", new object[0]);
                    ReturnValue value2 = UpgradeMgr.Download(str2, this.ui.LINK);
                    if (value2.Success)
                    {
                        this.log.LogInfo("升级包下载成功", new object[0]);
                        // A fresh download is also checked against ui.MD5; on a mismatch the run
                        // fails and nothing is unpacked.
                        if (!MD5Helper.CompareFileMd5(str2, this.ui.MD5))
                        {
                            returnValue.Success = false;
                            returnValue.Message = "升级包下载成功，但MD5校验失败";
                        }
                    }
                    else
                    {
                        returnValue.Success = false;
                        returnValue.Message = value2.Message;
                    }
                }
                if (returnValue.Success)
                {
                    try
                    {
                        // Clears the previous unpack folder so stale files do not mix with the new
                        // ones; a failure to delete is ignored and unpacking still proceeds.
                        if (Directory.Exists(str3))
                        {
                            Directory.Delete(str3, true);
                        }
                    }
                    catch
                    {
                    }
                    this.log.LogInfo("开始解压升级包...", new object[0]);
                    // Exceptions from unpacking are not caught here and surface as e.Error in the
                    // completion handler.
                    ZipHelper.UnZip(str2, str3, null);
                    this.log.LogInfo("升级包解压成功", new object[0]);
                    // Data carries the unpack folder to the completion handler, which looks for
                    // setup.exe in it.
                    returnValue.Data = str3;
                }
                e.Result = returnValue;
            };
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e) {
                // Re-enabled first so the user can retry after any failure; the success path
                // disables it again.
                this.btnUpgrade.IsEnabled = true;
                this.prgUpgrade.Visibility = Visibility.Hidden;
                if (e.Error != null)
                {
                    this.tbState.Text = "下载升级包时发生错误!";
                    StringBuilder builder = new StringBuilder();
                    ExceptionMgr.FormatException(e.Error, builder);
                    this.log.LogError(builder.ToString(), new object[0]);
                }
                else
                {
                    ReturnValue<string> result = e.Result as ReturnValue<string>;
                    if (result == null)
                    {
                        this.tbState.Text = "下载升级包时发生错误!";
                        this.log.LogInfo(this.tbState.Text, new object[0]);
                    }
                    else if (result.Success)
                    {
                        this.tbState.Text = "升级包下载完成!";
                        this.btnUpgrade.IsEnabled = false;
                        string str = Path.Combine(result.Data, "setup.exe");
                        if (File.Exists(str))
                        {
                            this.tbState.Text = "正在启动安装程序...";
                            this.log.LogInfo(this.tbState.Text, new object[0]);
                            Process.Start(str);
                            this.tbState.Text = "安装程序已启动";
                            this.log.LogInfo(this.tbState.Text, new object[0]);
                            // Shutting down raises App's Exit handler, which releases the
                            // single-instance mutex.
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            try
                            {
                                // Deletes the zip so the next attempt downloads again instead of
                                // reusing a package whose MD5 matched but which lacks setup.exe;
                                // delete errors are ignored.
                                File.Delete(str2);
                            }
                            catch
                            {
                            }
                            this.tbState.Text = "升级包错误：没有找到setup.exe!";
                            this.log.LogError(this.tbState.Text, new object[0]);
                        }
                    }
                    else
                    {
                        // Shows the download or MD5 failure message; the button stays enabled for
                        // another attempt.
                        this.tbState.Text = result.Message;
                        this.log.LogError(result.Message, new object[0]);
                    }
                }
            };
            worker.RunWorkerAsync();
        }
    }
}
