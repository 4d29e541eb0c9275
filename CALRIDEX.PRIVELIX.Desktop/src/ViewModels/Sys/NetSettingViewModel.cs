/*
 * Edits network and proxy settings on a separate NetParams instance, copied from the shared
 * NetParamsMgr.NetParams, which Save hands to NetParamsMgr.Save. Both Save and the connection test
 * first run TrimData to blank the proxy fields the chosen mode does not use, and then validate;
 * invalid input stops either action without a dialog. The test runs on a BackgroundWorker while
 * the progress bar is shown and reports success or failure in a message box.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    /// <summary>
    /// 网络设置ViewModel
    /// </summary>
    public class NetSettingViewModel : ValidatableViewModelBase
    {
        #region Properties

        // 网络参数
        public NetParams NetParams
        {
            get { return netParams; }
        }

        #endregion Properties

        /// <summary>
        /// Copies field by field only when the stored Server is non-blank; otherwise the view edits
        /// a fresh NetParams with its own defaults.
        /// </summary>
        public NetSettingViewModel()
        {
            NetParams source = NetParamsMgr.NetParams;
            netParams = new NetParams();
            if (!string.IsNullOrWhiteSpace(source.Server))
            {
                netParams.Server = source.Server;
                netParams.UploadServer = source.UploadServer;
                netParams.DownloadServer = source.DownloadServer;
                netParams.UpgradeServer = source.UpgradeServer;
                netParams.UpgradeDownloadServer = source.UpgradeDownloadServer;
                netParams.ForgetPasswordUrl = source.ForgetPasswordUrl;
                netParams.CreateReportServer = source.CreateReportServer;
                netParams.DownloadExcelZTMBUrl = source.DownloadExcelZTMBUrl;
                netParams.ProxyEnabled = source.ProxyEnabled;
                netParams.ProxyType = source.ProxyType;
                netParams.ProxyServer = source.ProxyServer;
                netParams.ProxyPort = source.ProxyPort;
                netParams.UserName = source.UserName;
                netParams.Password = source.Password;
                netParams.Domain = source.Domain;
            }
        }

        #region Commands

        // 代理类型更改命令
        public ICommand ProxyTypeChangedCommand
        {
            get
            {
                if (proxyTypeChangedCommand == null)
                {
                    proxyTypeChangedCommand = new DelegateCommand(() =>
                    {
                        // Clears validation errors when the proxy type changes, since TrimData and
                        // validation treat the proxy fields differently for each type.
                        netParams.ResetValidationState();
                    });
                }

                return proxyTypeChangedCommand;
            }
        }

        // 保存命令
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new DelegateCommand(OnSave);
                }

                return saveCommand;
            }
        }

        // 测试网络命令
        public ICommand TestNetworkCommand
        {
            get
            {
                if (testNetworkCommand == null)
                {
                    testNetworkCommand = new DelegateCommand(OnTestNetwork);
                }

                return testNetworkCommand;
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Three cases: proxy off, or on with a blank type, clears server, port, user name,
        /// password and domain; on with the browser-proxy type clears server, port and domain but
        /// keeps the credentials; any other type keeps all fields. It runs before ValidateAll in
        /// both commands, so validation sees the trimmed values.
        /// </summary>
        private void TrimData()
        {
            if ((netParams.ProxyEnabled && string.IsNullOrWhiteSpace(netParams.ProxyType)) || !netParams.ProxyEnabled)
            {
                netParams.ProxyServer = string.Empty;
                netParams.ProxyPort = string.Empty;
                netParams.UserName = string.Empty;
                netParams.Password = string.Empty;
                netParams.Domain = string.Empty;
            }
            else if (netParams.ProxyEnabled && netParams.ProxyType == "使用浏览器代理")
            {
                netParams.ProxyServer = string.Empty;
                netParams.ProxyPort = string.Empty;
                netParams.Domain = string.Empty;
            }
        }

        #region Private Methods

        private void OnSave()
        {
            TrimData();

            // An invalid result returns without a message, and nothing is saved.
            var result = netParams.ValidateAll();
            if (!result.IsValid)
            {
                return;
            }

            // The boolean from Save only chooses between the success and failure messages.
            if (NetParamsMgr.Save(netParams))
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "保存成功！",
                    Icon = MessageBoxImage.Asterisk,
                    ParentWindow = Window
                });
            }
            else
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "保存失败！",
                    Icon = MessageBoxImage.Hand,
                    ParentWindow = Window
                });
            }
        }

        private void OnTestNetwork()
        {
            TrimData();

            var result = netParams.ValidateAll();
            if (!result.IsValid)
            {
                return;
            }

            ShowProgressBarRequest.Raise(null);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // Runs on the worker thread and reads netParams there; the connection result is
                // stored as a boxed boolean and unboxed in the completion handler.
                e.Result = Utils.TestNetwork(netParams.Server, NetParamsMgr.ToWebProxyInfo(netParams));
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // The progress bar closes before any error is handled, so an exception from DoWork
                // does not leave it open; that exception is rethrown here on the completion
                // thread.
                CloseProgressBarRequest.Raise(null);

                if (e.Error != null)
                {
                    throw e.Error;
                }

                var connSuccess = (bool)e.Result;
                if (connSuccess)
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = "网络连接成功！",
                        Icon = MessageBoxImage.Asterisk,
                        ParentWindow = Window
                    });
                }
                else
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = "网络连接失败！",
                        Icon = MessageBoxImage.Hand,
                        ParentWindow = Window
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        #endregion Private Methods

        #endregion Methods

        #region Fields

        private NetParams netParams;

        // 代理类型更改命令
        private DelegateCommand proxyTypeChangedCommand;

        // 保存命令
        private DelegateCommand saveCommand;

        // 测试网络命令
        private DelegateCommand testNetworkCommand;

        #endregion Fields
    }
}
