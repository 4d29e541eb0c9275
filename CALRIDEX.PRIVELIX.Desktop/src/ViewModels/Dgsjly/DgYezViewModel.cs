/*
 * Drives a balance view over bookkeeping data for a chosen year and period range. Init reads the
 * QYKM table from the passed Hashtable and fills the year list and the 1–12 period and level
 * lists. It then refreshes vouchers on a BackgroundWorker and runs the summary query when that
 * finishes. cxFun and ClickKM build a parameter Hashtable from the shared selection fields and
 * load Dt_Zzxx in the background. Click loads Dt_Mxzxx for the selected row's code, MxzClick opens
 * a voucher window, and BackClick returns from detail to summary. ViewVisibility and
 * MxzviewVisibility are always set as an opposite pair to switch between the two views.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.VisualBasic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Dgsjly
{
    public class DgYezViewModel : ViewModelBase
    {
        /// <summary>
        /// Period choices for the start of the range; InitKjqj fills it 1 to 12 in ascending order.
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        /// <summary>
        /// Period choices for the end of the range, filled from 12 down to 1 so that its first item
        /// is the last period.
        /// </summary>
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        /// <summary>
        /// Level choices 1 to 12, filled by InitKjjc.
        /// </summary>
        public ObservableCollection<int> kmjcjh = new ObservableCollection<int>();
        /// <summary>
        /// Account code that cxFun sends as kmdm; it starts as A0 and each ClickKM call replaces
        /// it, even with null when the parameter is not a string, which drops the key from later
        /// queries.
        /// </summary>
        private string kmdm = "A0";
        #region *********私有变量***********
        private DataSet ds_qykm;
        private DataTable dt_kjnd;
        private DataRowView selectKJND;
        private int selkjqja;
        private int selkjqjb;
        private int selkmjc;
        private string currentOption;
        private MyDelegateCommand textBlockCommand;
        private ICommand clickCommand;
        private ICommand mxzclickCommand;
        private ICommand backCommand;
        private ICommand cxCommand;
        private DataTable dt_Zzxx;
        private DataTable dt_Mxzxx;
        /// <summary>
        /// Visibility strings for the summary and detail views; BackClick compares
        /// mxzviewVisibility with "Visible" to decide where it is.
        /// </summary>
        private string viewVisibility;
        private string mxzviewVisibility;
        private DataRowView kjnddrv;
        /// <summary>
        /// Holds a Boolean string, "False" after Init, that both summary queries pass as xswfs.
        /// </summary>
        private string xsChecked;
        #endregion
        #region ***********公有属性************
        public string ViewVisibility
        {
            set
            {
                viewVisibility = value;
                RaisePropertyChanged("ViewVisibility");
            }
            get
            {
                return viewVisibility;
            }
        }

        public string MxzviewVisibility
        {
            get { return mxzviewVisibility; }
            set
            {
                mxzviewVisibility = value;
                RaisePropertyChanged("MxzviewVisibility");
            }
        }
        public DataRowView KjndDrv
        {
            get { return kjnddrv; }
            set
            {
                kjnddrv = value;
                RaisePropertyChanged("KjndDrv");
            }
        }
        public DataRowView Drv { get; set; }
        public DataView Root
        {
            get { return root; }
            set
            {
                root = value;
                RaisePropertyChanged("Root");
            }
        }
        public DataTable Dt_Zzxx
        {
            get
            {
                return dt_Zzxx;
            }
            set
            {
                dt_Zzxx = value;
                RaisePropertyChanged("Dt_Zzxx");
            }
        }
        public DataTable Dt_Mxzxx
        {
            get
            {
                return dt_Mxzxx;
            }
            set
            {
                dt_Mxzxx = value;
                RaisePropertyChanged("Dt_Mxzxx");
            }
        }
        public DataRowView SelectItem { get; set; }
        public DataTable Dt_kjnd
        {
            get
            {
                return dt_kjnd;
            }
            set
            {
                dt_kjnd = value;
                RaisePropertyChanged("Dt_kjnd");
            }
        }
        public DataView root;
        public DataTable dt_jcxx { get; set; }
        public DataRowView SelectKJND
        {
            get
            {
                return selectKJND;
            }
            set
            {
                selectKJND = value;
                RaisePropertyChanged("SelectKJND");
            }
        }
        public int Selkjqja
        {
            get
            {
                return selkjqja;
            }

            set
            {
                selkjqja = value;
                RaisePropertyChanged("Selkjqja");
            }
        }
        public int Selkjqjb
        {
            get
            {
                return selkjqjb;
            }

            set
            {
                selkjqjb = value;
                RaisePropertyChanged("Selkjqjb");
            }
        }
        public ObservableCollection<int> KJQJA
        {
            get { return kjqja; }
            set { kjqja = value; }
        }
        public ObservableCollection<int> KJQJB
        {
            get { return kjqjb; }
            set { kjqjb = value; }
        }
        public ObservableCollection<int> KMJCJH
        {
            get { return kmjcjh; }
            set { kmjcjh = value; }
        }
        public int SelKMJC
        {
            get
            {
                return selkmjc;
            }

            set
            {
                selkmjc = value;
                RaisePropertyChanged("SelKMJC");
            }
        }
        /// <summary>
        /// Null assignments are ignored, so a binding that clears the value keeps the previous
        /// option; the setter raises no change notification.
        /// </summary>
        public string CurrentOption
        {
            get { return currentOption; }
            set
            {
                if (value != null)
                {
                    currentOption = value;
                }
            }
        }
        public string XsChecked
        {
            get { return xsChecked; }
            set
            {
                xsChecked = value;
                RaisePropertyChanged("XsChecked");
            }
        }
        #endregion
        #region ***********命令变量**********
        /// <summary>
        /// Created on first access with ClickKM as its action, so every read returns the same
        /// instance; the other command properties below use the same lazy pattern with
        /// DelegateCommand.
        /// </summary>
        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                if (textBlockCommand == null)
                {
                    textBlockCommand = new MyDelegateCommand();
                    textBlockCommand.ExecuteAction = ClickKM;
                }
                return textBlockCommand;
            }
        }
        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                    clickCommand = new DelegateCommand(Click);
                return clickCommand;
            }
        }
        public ICommand BackCommand
        {
            get
            {
                if (backCommand == null)
                    backCommand = new DelegateCommand(BackClick);
                return backCommand;
            }
        }
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                    cxCommand = new DelegateCommand(cxFun);
                return cxCommand;
            }
        }
        public ICommand MxzClickCommand
        {
            get
            {
                if (mxzclickCommand == null)
                    mxzclickCommand = new DelegateCommand(MxzClick);
                return mxzclickCommand;
            }
        }
        #endregion
        #region ********重载初始化方法*************
        /// <summary>
        /// Expects ParamsData to be a Hashtable holding a QYKM table of account-code prefixes and a
        /// YF entry; the lists are filled and the views reset before the year check.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Hashtable hs = ParamsData as Hashtable;
            dtQykms = hs["QYKM"] as DataTable;
            InitKjnd();
            InitKjqj();
            InitKjjc();
            ViewVisibility = "Visible";
            MxzviewVisibility = "Collapsed";
            XsChecked = Boolean.FalseString;
            SelKMJC = 1;
            // With no year rows there is nothing to query: the message is shown, and neither the
            // voucher refresh nor cxFun runs, so SelectKJND stays unset.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先进行账套数据导入", ParentWindow = Window });
                return;
            }
            ShowProgressBarRequest.Raise(null);
            // GetBcPzxx runs off the UI thread behind a progress bar, and the summary query starts
            // only from the completion handler, after that call has finished.
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
                             {
                                 CALRIDEX.PRIVELIX.Application.BLL.ZtManager.ZtMgr.GetBcPzxx();
                             };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                cxFun();
            };
            bw.RunWorkerAsync();
            // A YF value selects a single period as both start and end, so "3" gives the range 3
            // to 3; otherwise the defaults are the first items of each list, 1 and 12, which
            // covers the whole year.
            if (!string.IsNullOrEmpty(hs["YF"].ToString()))
            {
                Selkjqja = int.Parse(hs["YF"].ToString());
                Selkjqjb = int.Parse(hs["YF"].ToString());
            }
            else
            {
                Selkjqja = kjqja.FirstOrDefault();
                Selkjqjb = kjqjb.FirstOrDefault();
            }

            // The first year row becomes the selection, and cxFun and ClickKM read its ND column;
            // it is assigned after the worker starts, while cxFun reads it only in the completion
            // handler.
            SelectKJND = dt_kjnd.DefaultView[0];
        }
        #endregion

        #region ********私有方法*************
        private void InitKjnd()
        {
            Dt_kjnd = ZtViewMgr.GetKJND();
        }
        /// <summary>
        /// One pass fills both lists through i and 13 - i: at i=1 it adds 1 to kjqja and 12 to
        /// kjqjb, and at i=12 it adds 12 and 1.
        /// </summary>
        private void InitKjqj()
        {
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                kjqjb.Add(13 - i);
            }
        }
        private void InitKjjc()
        {
            for (int j = 1; j <= 12; j++)
            {
                kmjcjh.Add(j);
            }
        }
        /// <summary>
        /// Builds the same parameters as cxFun from the clicked code and the current selections,
        /// but assigns the result of GetYezJcxx straight to Dt_Zzxx, so the QYKM prefix filter is
        /// not set here.
        /// </summary>
        public void ClickKM(object parameter)
        {
            kmdm = parameter as string;
            Hashtable hs = new Hashtable();
            // An empty or non-string parameter leaves kmdm out of the Hashtable, so the query runs
            // without a code.
            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);
            }
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());
            }
            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);
            hs.Add("xswfs", xsChecked);
            // The view switch at the end runs at once, before the worker's query returns.
            ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                Dt_Zzxx = ZtViewMgr.GetYezJcxx(hs);
            };
            bw.RunWorkerCompleted += (sender, e) => { CloseProgressBarRequest.Raise(null); };
            bw.RunWorkerAsync();
            ViewVisibility = "Visible";
            MxzviewVisibility = "Collapsed";
        }
        /// <summary>
        /// Drills down from the summary row in SelectItem. An empty KM_DM stops without changing
        /// the view; otherwise the detail rows for that code, year and period range load
        /// synchronously, without xswfs, and the detail view replaces the summary.
        /// </summary>
        public void Click()
        {
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(SelectItem.Row["KM_DM"].ToString()))
            {
                hs.Add("kmdm", SelectItem.Row["KM_DM"].ToString());
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());
            }
            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);
            Dt_Mxzxx = CALRIDEX.PRIVELIX.Application.BLL.ZtView.ZtViewMgr.GetMxzJcxx(hs);
            ViewVisibility = "Collapsed";
            MxzviewVisibility = "Visible";
        }

        /// <summary>
        /// Opens the voucher window for the detail row in Drv, passing its PZZH as pzh and its
        /// PZFSRQ as pzfsrq; an empty PZZH shows a prompt instead.
        /// </summary>
        public void MxzClick()
        {
            string str_pzzh = Drv.Row["PZZH"].ToString();
            string str_pzfsrq = Drv.Row["PZFSRQ"].ToString();
            if (!string.IsNullOrEmpty(str_pzzh))
            {
                // The window is modal and owned by this view's Window.
                var windowOpt = new WindowOption
                {
                    ID = "PzView",
                    IsModalWindow = true,
                    ParentWindow = this.Window,
                    Content = new Hashtable{{"pzh", str_pzzh}, { "pzfsrq", str_pzfsrq } }
                };
                this.ShowWindowRequest.Raise(windowOpt);
            }
            else
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择具体凭证",
                    ParentWindow = Window
                });
        }
        /// <summary>
        /// Navigation has two levels: from the detail view it returns to the summary, and on the
        /// summary it only shows a message.
        /// </summary>
        public void BackClick()
        {
            if (mxzviewVisibility.Equals("Visible"))
            {
                ViewVisibility = "Visible";
                MxzviewVisibility = "Collapsed";
            }
            else
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "已到达第一页", ParentWindow = Window });
            }

        }
        /// <summary>
        /// Refreshes the summary from kmdm, the selected year's ND, the period range and xsChecked;
        /// the year key is left out when ND is empty.
        /// </summary>
        private void cxFun()
        {
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);
            }
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());
            }
            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);
            hs.Add("xswfs", xsChecked);
            ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                DataTable dt = ZtViewMgr.GetYezJcxx(hs);
                DataView dv = dt.DefaultView;
                string rowFilter = "";
                // Joins one prefix match per QYKM_DM row with or, so with codes 1001 and 2202 only
                // km_dm values starting with either stay visible; with no QYKM rows the filter
                // stays empty and all rows show.
                for (int i = 0; i < dtQykms.Rows.Count; i++)
                {
                    string qykmdm = dtQykms.Rows[i]["QYKM_DM"].ToString();
                    if (i == 0)
                    {
                        rowFilter += "km_dm like '" + qykmdm + "%'";
                    }
                    else
                    {
                        rowFilter += "or km_dm like '" + qykmdm + "%'";
                    }
                }
                // RowFilter is set on the table's DefaultView, so the table keeps all its rows and
                // only readers going through DefaultView see the subset.
                dv.RowFilter = rowFilter;
                Dt_Zzxx = dv.Table;
            };
            bw.RunWorkerCompleted += (sender, e) => { CloseProgressBarRequest.Raise(null); };
            bw.RunWorkerAsync();
            ViewVisibility = "Visible";
            MxzviewVisibility = "Collapsed";
        }
        #endregion

        /// <summary>
        /// QYKM table taken from the Init parameters; cxFun reads its QYKM_DM column.
        /// </summary>
        private DataTable dtQykms;
        private static DoWorkEventHandler de;
    }

}
