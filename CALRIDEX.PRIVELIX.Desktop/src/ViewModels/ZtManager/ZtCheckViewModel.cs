/*
 * Backs a data-check screen. Init loads the check items into Dt_jcxx from DataCheck.GetCheckXm.
 * Check passes that same table to DataCheck.Check on a BackgroundWorker, with a progress bar shown
 * over the run. TextBlockCommand forwards its command parameter to ClickRZ, which shows that text
 * in a message dialog. Warning holds fixed guidance text for the view.
 */
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using System;
using System.Windows.Input;
using System.ComponentModel;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using CALRIDEX.PRIVELIX.Application;
using System.Data;
using Microsoft.Win32;
using CALRIDEX.PRIVELIX.Seedwork;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using System.Windows.Forms;
using CALRIDEX.PRIRORIO.Core.Utility;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class ZtCheckViewModel: CALRIDEX.PRIRORIO.WPF.MVVM.ViewModelBase
    {

        /// <summary>
        /// Created on first read of CheckCommand, so each later read returns the same instance.
        /// </summary>
        private ICommand checkCommand;
        private MyDelegateCommand textBlockCommand;
        public string Warning { get; set; }

        /// <summary>
        /// Check hands this field straight to the worker, so the background run uses whatever table
        /// Init or the last Dt_jcxx assignment left here.
        /// </summary>
        DataTable dt_jcxx;
        /// <summary>
        /// 检查项信息
        /// </summary>
        public DataTable Dt_jcxx
        {
            get
            {
                return dt_jcxx;
            }
            set
            {
                dt_jcxx = value;
                this.RaisePropertyChanged("Dt_jcxx");
            }
        }


        public ICommand CheckCommand
        {
            get
            {
                if (checkCommand == null)
                {
                    checkCommand = new DelegateCommand(Check);
                }

                return checkCommand;
            }
        }

        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                if (textBlockCommand == null)
                {
                    textBlockCommand = new MyDelegateCommand();
                    // Each execution of the command passes its command parameter on to ClickRZ.
                    textBlockCommand.ExecuteAction = new Action<object>(ClickRZ);
                }

                return textBlockCommand;
            }
        }


        /// <summary>
        /// 构造方法
        /// </summary>
        public ZtCheckViewModel()
        {
            // The text says an unbalanced result does not stop the user from continuing.
            this.Warning = "企业数据检查  \r\n           注意：显示“不平”也可继续按流程操作,不限制操作。\r\n           1.原始账不平可根据提示信息更改后重新导入； \r\n           2.原始账不平也可在软件“凭证补充”处调整；";
        }

        /// <summary>
        /// 页面加载事件
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Check reads the table loaded here, so Init has to run before Check.
            Dt_jcxx = DataCheck.GetCheckXm();
        }


        /// <summary>
        /// 数据检查
        /// </summary>
        public void Check()
        {
            // The progress bar is closed only in RunWorkerCompleted, which runs once DoWork ends,
            // whether DoWork returns or throws.
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // Runs off the UI thread; any exception it throws ends up in the completed event's
                // Error, which the handler below does not read.
                DataCheck.Check(dt_jcxx);
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null);
            };
            worker.RunWorkerAsync();
        }

        public void ClickRZ(object parameter)
        {
            // ToString is called on the parameter, so it must be non-null.
            this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = parameter.ToString(), ParentWindow = this.Window });
        }
    }
}
