/*
 * Confirms or cancels a report update from a dialog window. Confirming raises a progress bar,
 * sends the update request on a background worker, and then, back in the completion handler,
 * either shows the failure message or shows success, closes the window and publishes a refresh
 * event. Cancelling only closes the window. Both commands are created on first read and then
 * reused.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.EventAggregations;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.Common;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Unity;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.GxSbb
{
    //处理各个申报表保存更新操作共通的操作
    public class GxSbbViewModel : ViewModelBase
    {
        private ICommand queDingCommand;
        private ICommand quXiaoCommand;
        private IEventAggregator _eventAggregator;

        public GxSbbViewModel()
        {
            // Resolved once here and used only after a successful update, to publish
            // SaveTableEvent.
            _eventAggregator = IocContainer.Current.Resolve<IEventAggregator>();
        }

        public ICommand QuXiaoCommand
        {
            get
            {
                if (quXiaoCommand == null)
                {
                    quXiaoCommand = new DelegateCommand(QuXiao);
                }
                return quXiaoCommand;
            }
        }

        /// <summary>
        /// Cancelling sends nothing to the server and publishes no event.
        /// </summary>
        private void QuXiao()
        {
            Window.Close();
        }

        public ICommand QueDingCommand
        {
            get
            {
                if (queDingCommand == null)
                {
                    queDingCommand = new DelegateCommand(GengXinSbbData);
                }
                return queDingCommand;
            }
        }

        //根据更新申报表
        private void GengXinSbbData()
        {
            ShowProgressBarRequest.Raise(null);
            // DoWork runs off the UI thread. RunWorkerCompleted runs on the thread that started
            // the worker, so the dialog and window calls in it happen there.
            BackgroundWorker bgWorker = new BackgroundWorker();
            // The user, tax bureau and project codes are read on the worker thread and sent in one
            // request that updates the report on the server.
            bgWorker.DoWork += (sender, e) =>
            {
                Hashtable ht = new Hashtable();
                ht.Add("USERBM", AppContext.CurrentUser.UserID); //用户编码
                ht.Add("SWSBM", AppContext.CurrentUser.EnterpriseID); //税务局编码
                ht.Add("XMBM", AppContext.CurrentTODO["XMBM"]); //项目编码
                // The completion handler reads this result as ReturnValue<string>, whose Success
                // flag picks between the error dialog and the success path.
                e.Result = Utils.SendPacket<string>("PRIVELIX_SBB_QYSDS_0000", ht);
            };
            bgWorker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    // Rethrowing here throws on the UI thread inside the completion handler, after
                    // the progress bar has been closed.
                    throw e.Error;
                }
                var result = e.Result as ReturnValue<string>;
                // On failure the window stays open and the server's message is shown with an error
                // icon, so the user can confirm again.
                if (!result.Success)
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = result.Message,
                        ParentWindow = this.Window,
                        Icon = MessageBoxImage.Error
                    });
                    return;
                }
                // The progress bar is closed separately on each of the three exit paths (error,
                // failure, success), so any new path must close it too.
                CloseProgressBarRequest.Raise(null);
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "申报表数据更新成功",
                    ParentWindow = this.Window
                });
                // The window closes before the event is published. RefreshAll asks every open
                // table that listens for SaveTableEvent to reload its data.
                Window.Close();
                _eventAggregator.GetEvent<SaveTableEvent>().Publish(new TableArg { RefreshAll = true });
            };
            bgWorker.RunWorkerAsync();
        }
    }
}
