/*
 * Backs the exception notification dialog. Init records when the dialog was set up and takes the
 * ErrorInfo passed in as parameter data. ShowErrorInfoCommand shows or hides the detail area and
 * swaps the button caption to match. SendErrorReportCommand sends the error and the recorded time
 * on a BackgroundWorker, then reports the outcome in a message box. Both commands are created on
 * first read and reused afterwards, and sending reads the errinfo and occurTime fields that Init
 * sets.
 */
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;

using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIRORIO.Core;
using System;
using System.ComponentModel;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    /// <summary>
    /// 异常通知对话框的视图模型类
    /// </summary>
    public class ExceptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in Init, not when the report is sent, so a report sent minutes later still
        /// carries the moment the dialog was initialized.
        /// </summary>
        private DateTime occurTime; //异常发生时间
        /// <summary>
        /// Read and written only by ShowErrorInfoCommand; false matches the initial collapsed
        /// visibility and show caption below, and the three must change together.
        /// </summary>
        private bool detailShown = false; //是否显示详情
        private string showDetailButtonContent = "显示详情"; //“显示详情”按钮显示的内容，'显示详情' 或 ‘隐藏详情’
        /// <summary>
        /// Held as a string using WPF Visibility member names, "Collapsed" or "Visible", rather
        /// than the enum.
        /// </summary>
        private string errorInfoVisibility = "Collapsed"; //错误信息内容可视性

        private ErrorInfo errinfo; //错误资料

        private ICommand showErrorInfoCommand;
        private ICommand sendErrorReportCommand;

        /// <summary>
        /// Unlike the two string properties below, this setter raises change notification even when
        /// the same object is assigned again.
        /// </summary>
        public ErrorInfo ErrInfo
        {
             get
             {
                 return errinfo;
             }
             set
             {
                 errinfo = value;
                 RaisePropertyChanged("ErrInfo");
             }
        }

        /// <summary>
        /// “显示详情”按钮显示的内容，'显示详情' 或 ‘隐藏详情’
        /// </summary>
        public string ShowDetailButtonContent
        {
            get
            {
                return showDetailButtonContent;
            }            
            set
            {
                // The equality check stops a repeated assignment of the same caption from raising
                // another notification.
                if (value != showDetailButtonContent)
                {
                    showDetailButtonContent = value;
                    RaisePropertyChanged("ShowDetailButtonContent");
                }
            }
        }

        /// <summary>
        /// 错误信息内容可视性
        /// </summary>
        public string ErrorInfoVisibility
        {
            get
            {
                return errorInfoVisibility;
            }            
            set
            {
                if (value != errorInfoVisibility)
                {
                    errorInfoVisibility = value;
                    RaisePropertyChanged("ErrorInfoVisibility");
                }
            }
        }

        /// <summary>
        /// 显示错误信息详情命令
        /// </summary>
        public ICommand ShowErrorInfoCommand
        {
            get
            {
                if (showErrorInfoCommand == null)
                {
                    // Each run flips all three values together, e.g. from the initial (false,
                    // Collapsed) one click gives Visible with the hide caption, and a second click
                    // restores Collapsed with the show caption.
                    showErrorInfoCommand = new DelegateCommand(() =>
                        {
                            if (detailShown)
                            {
                                ErrorInfoVisibility = "Collapsed";
                                detailShown = false;
                                ShowDetailButtonContent = "显示详情";
                            }
                            else
                            {
                                ErrorInfoVisibility = "Visible";
                                detailShown = true;
                                ShowDetailButtonContent = "隐藏详情";
                            }
                        });
                }
                return showErrorInfoCommand;
            }
        }

        /// <summary>
        /// 发送错误报告命令
        /// </summary>
        public ICommand SendErrorReportCommand
        {
            get
            {
                if (sendErrorReportCommand == null)
                {
                    sendErrorReportCommand = new DelegateCommand(() =>
                    {
                        // The progress indicator is raised before the worker starts and is closed
                        // only in the completion handler.
                        ShowProgressBarRequest.Raise(null);
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += (sender, e)=>
                        {
                             // Runs off the UI thread and reads the errinfo field directly, so the
                             // ErrorInfo set by Init is the one sent, along with the Init
                             // timestamp.
                             e.Result = ExceptionMgr.SendErrorReport(errinfo, occurTime);
                        };
                        worker.RunWorkerCompleted += (sender, e)=>
                        {
                            // Closing the progress indicator comes before the error check, so it
                            // is dismissed even when sending threw.
                            this.CloseProgressBarRequest.Raise(null);
                            if (e.Error != null)
                            {
                                // An exception from SendErrorReport arrives in e.Error and is
                                // rethrown here from the completion handler instead of being shown
                                // as a failure message.
                                throw e.Error;
                            }
                            ReturnValue result = e.Result as ReturnValue;
                            //发送错误报告出错。
                            if (!result.Success)
                            {
                                // A failed send shows the returned message after the failure
                                // prefix; a successful one shows a thank-you, both parented to
                                // this window.
                                ShowDialogRequest.Raise(new MessageBoxNotification
                                {
                                    Content = "发送失败：" + result.Message,
                                    ParentWindow = this.Window
                                });
                                return;
                            }
                            else
                            {
                                ShowDialogRequest.Raise(new MessageBoxNotification
                                {
                                    Content = "错误报告发送成功，谢谢！",
                                    ParentWindow = this.Window
                                });
                            }
                        };
                        worker.RunWorkerAsync();
                    }
                    );
                }
                return sendErrorReportCommand;
            }
        }

        public ExceptionViewModel() 
        { 
        }
       
        public override void Init()
        {
            base.Init();
            occurTime = DateTime.Now;
            if (ParamsData != null)
            {
                // The as cast means parameter data of another type sets ErrInfo to null; when
                // ParamsData is null, ErrInfo keeps its previous value.
                ErrInfo = ParamsData as ErrorInfo;
            }
        }
    }
}
