/*
 * Holds the Zt rows shown in Dt_ztxx and the current user's enterprise number and name, and offers
 * add, supplement and delete commands over that list. Init loads the table with ZtMgr.GetZtxx(1)
 * and copies QYBH and QYMC from AppContext.CurrentUser. AddZt and BcZt open the same modal
 * ZtImpView window, and BcZt passes the single checked row as the window's content. Both reload
 * the table after the window request returns. DelZt asks for confirmation and runs ZtMgr.DelNdZtxx
 * on a BackgroundWorker behind a progress bar. It reloads the table only when the delete reports
 * success.
 */
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Events;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

using System.Linq;
using System;
using System.Data;
using CALRIDEX.PRIRORIO.CELL;
using System.ComponentModel;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class ZtQuoteViewModel :ViewModelBase
    {
        private ICommand addZtCommand;
        private ICommand delZtCommand;
        private ICommand bcZtCommand;

        /// <summary>
        /// Backing field of Dt_ztxx. DelZt reads it directly, while reloads go through the property
        /// so the view is notified of the new table.
        /// </summary>
        private DataTable dt_ztxx;

        private string qymc;

        public string QYMC
        {
            get { return qymc; }
            set
            {
                qymc = value;
                RaisePropertyChanged("QYMC");
            }
        }

        private string qybh;

        public string QYBH
        {
            get { return qybh; }
            set
            {
                qybh = value;
                RaisePropertyChanged("QYBH");
            }
        }

        public DataTable Dt_ztxx
        {
            get { return dt_ztxx; }
            set
            {
                dt_ztxx = value;
                RaisePropertyChanged("Dt_ztxx");
            }
        }

        /// <summary>
        /// Each command is created on the first get and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand AddZtCommand
        {
            get
            {
                if (addZtCommand == null)
                    addZtCommand = new DelegateCommand(AddZt);
                return addZtCommand;
            }
        }
        public ICommand DelZtCommand
        {
            get
            {
                if (delZtCommand == null)
                    delZtCommand = new DelegateCommand(DelZt);
                return delZtCommand;
            }
        }
        public ICommand BcZtCommand
        {
            get
            {
                if (bcZtCommand == null)
                    bcZtCommand = new DelegateCommand(BcZt);
                return bcZtCommand;
            }
        }

        public override void Init()
        {
            base.Init();
            try
            {
                // Any exception from the first load is swallowed and Dt_ztxx stays null. QYBH and
                // QYMC are still filled below, and BcZt and DelZt check for the null table.
                Dt_ztxx = ZtMgr.GetZtxx(1);
            }
            catch { }
  
            QYBH = CALRIDEX.PRIVELIX.Application.AppContext.CurrentUser.EnterpriseID;
            QYMC = CALRIDEX.PRIVELIX.Application.AppContext.CurrentUser.EnterpriseName;
        }
        /// <summary>
        /// 新增账套
        /// </summary>
        public void AddZt()
        {
            var option = new WindowOption { ID = "ZtImpView", IsModalWindow = true, ParentWindow = this.Window };
            this.ShowWindowRequest.Raise(option);

            // The table is reloaded after the request so rows added through ZtImpView show up.
            // Unlike Init, an exception here is not caught.
            Dt_ztxx = ZtMgr.GetZtxx(1);
        }

        public  void BcZt()
        {
            // Selects rows whose IsCheck value compares equal to the text 'True'. Exactly one must
            // match, so zero checked rows and two or more checked rows both get the same prompt.
            var rows = Dt_ztxx == null ? null : Dt_ztxx.Select("IsCheck='True'");
            if (rows == null || rows.Count() != 1)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请先选中待补充的帐套",
                    ParentWindow = this.Window
                });
                return;
            }

            // Uses the same view as AddZt, but Content carries the one checked DataRow so the
            // window works on that row instead of a new one.
            var ztItem = new WindowOption { ID="ZtImpView", IsModalWindow=true, ParentWindow = Window, Content = rows[0] };
            ShowWindowRequest.Raise(ztItem);

            Dt_ztxx = ZtMgr.GetZtxx(1);
        }
        /// <summary>
        /// 删除账套
        /// </summary>
        public void DelZt()
        {
            // A null or empty table makes the command do nothing, without any message.
            if (dt_ztxx != null && dt_ztxx.Rows.Count > 0)
            {
                var notification = new MessageBoxNotification
                {
                    Content = "是否确认删除已选中账套数据",
                    Button = System.Windows.MessageBoxButton.OKCancel,
                    Icon = System.Windows.MessageBoxImage.Question,
                    ParentWindow = this.Window
                };

                this.ShowDialogRequest.Raise(notification);
                if (notification.Result != System.Windows.MessageBoxResult.OK)
                {
                    return;
                }

                // The progress bar is opened before the worker starts, and both branches of the
                // completion handler close it.
                this.ShowProgressBarRequest.Raise(null);

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    // The whole table is handed to DelNdZtxx on a worker thread.
                    // RunWorkerCompleted is then raised back on the synchronization context that
                    // started the worker, so the handler can raise UI requests.
                    e.Result = ZtMgr.DelNdZtxx(this.dt_ztxx);
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // The result is cast straight to bool, so DelNdZtxx must return a bool; an
                    // exception in DoWork is treated as a failed delete.
                    if (e.Error == null && (bool)e.Result)
                    {
                        // Reloads only on success. On failure the old table stays on screen and
                        // only the message appears.
                        Dt_ztxx = ZtMgr.GetZtxx(1);
                        this.CloseProgressBarRequest.Raise(null);
                    }
                    else
                    {
                        this.CloseProgressBarRequest.Raise(null);
                        this.ShowDialogRequest.Raise(new MessageBoxNotification
                        {
                            Content = "账套数据删除失败",
                            ParentWindow = this.Window
                        });
                    }
                };
                worker.RunWorkerAsync();
            }
        }

    }
}
