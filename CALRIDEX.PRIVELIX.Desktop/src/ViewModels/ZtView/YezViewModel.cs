/*
 * View model for an account balance screen with a second detail-ledger screen, kept in one view
 * and toggled by two visibility strings. Init fills the year, period and level choices, then loads
 * the subject tree on a BackgroundWorker and runs the first balance query (cxFun) when that worker
 * completes. cxFun and ClickKM build a Hashtable of filters from the shared selection fields
 * (kmdm, selkmjc, selectKJND, selkjqja/selkjqjb, xsChecked) and fetch the balance rows off the UI
 * thread. Click switches to the ledger for one subject, and MxzClick opens a voucher window from a
 * ledger row. ExportExcel writes the last balance result to an .xls file.
 */
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using System.Collections;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using System.Windows.Forms;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class YezViewModel : ViewModelBase
    {
        #region 私有变量
        /// <summary>
        /// Holds dt_qykm as its first table and carries the "Parents" relation that InitQykm adds
        /// between subject codes and parent codes.
        /// </summary>
        private DataSet ds_qykm;
        /// <summary>
        /// 科目
        /// </summary>
        private DataTable dt_qykm;
        /// <summary>
        /// 会计期间A
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        /// <summary>
        /// 会计期间B
        /// </summary>
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        /// <summary>
        /// 会计年度
        /// </summary>
        private DataTable dt_kjnd;
        /// <summary>
        /// 会计年度选择绑定值
        /// </summary>
        private DataRowView selectKJND;
        /// <summary>
        /// 会计期间A选择绑定值
        /// </summary>
        private int selkjqja;
        /// <summary>
        /// 会计期间B选择绑定值
        /// </summary>
        private int selkjqjb;
        /// <summary>
        /// 科目级次
        /// </summary>
        public ObservableCollection<int> kmjcjh = new ObservableCollection<int>();
        /// <summary>
        /// 科目级次选择绑定值
        /// </summary>
        private int selkmjc;
        /// <summary>
        /// 余额表栏目切换
        /// </summary>
        private string currentOption;

        /// <summary>
        /// Created lazily by TextBlockCommand, which routes its execution to ClickKM.
        /// </summary>
        private MyDelegateCommand textBlockCommand;
        private ICommand clickCommand;
        private ICommand mxzclickCommand;
        private ICommand backCommand;
        private ICommand cxCommand;
        private ICommand exportCommand;
        /// <summary>
        /// Balance rows from the latest GetYezJcxx query, shown in the balance view.
        /// </summary>
        private DataTable dt_Zzxx;
        /// <summary>
        /// Set to the same table as dt_Zzxx after each balance query; ExportExcel reads this one
        /// and refuses to export when it is null or empty.
        /// </summary>
        private DataTable dt_ZzxxAll;
        private DataTable dt_Mxzxx;
        /// <summary>
        /// 余额表轧帐主体界面视图开关
        /// </summary>
        private string viewVisibility;
        /// <summary>
        /// 余额表明细账界面视图开关
        /// </summary>
        private string mxzviewVisibility;
        private DataRowView kjnddrv;
        /// <summary>
        /// 科目代码选择绑定值
        /// </summary>
        private string kmdm = "A0";
        /// <summary>
        /// Kept as a string ("False" after Init) and sent to the query under the key xswfs.
        /// </summary>
        private string xsChecked;
        #endregion

        #region 公共属性
        /// <summary>
        /// Holds "Visible" or "Collapsed"; every method that sets it also sets MxzviewVisibility to
        /// the opposite value, so only one of the two screens shows.
        /// </summary>
        public string ViewVisibility
        {
            get
            {
                return viewVisibility;
            }
            set
            {
                viewVisibility = value;
                RaisePropertyChanged("ViewVisibility");
            }
        }
        public string MxzviewVisibility
        {
            get
            {
                return mxzviewVisibility;
            }
            set
            {
                mxzviewVisibility = value;
                RaisePropertyChanged("MxzviewVisibility");
            }
        }
        public DataRowView KjndDrv
        {
            get
            {
                return kjnddrv;
            }
            set
            {
                kjnddrv = value;
                RaisePropertyChanged("KjndDrv");
            }
        }
        public DataRowView Drv
        {
            get;
            set;
        }
        /// <summary>
        /// Backing field for Root; it shows only the top-level subjects, those whose parent code is
        /// A0.
        /// </summary>
        public DataView root;
        public DataView Root
        {
            get
            {
                return root;
            }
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
        public DataTable Dt_ZzxxAll
        {
            get
            {
                return dt_ZzxxAll;
            }
            set
            {
                dt_ZzxxAll = value;
                RaisePropertyChanged("Dt_ZzxxAll");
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
        public DataRowView SelectItem
        {
            get;
            set;
        }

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
        public DataTable dt_jcxx
        {
            get;
            set;
        }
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
        /// <summary>
        /// The setter raises no change event; InitKjqj fills the existing collection in place, and
        /// ObservableCollection reports those additions itself.
        /// </summary>
        public ObservableCollection<int> KJQJA
        {
            get
            {
                return kjqja;
            }
            set
            {
                kjqja = value;

            }
        }
        public ObservableCollection<int> KJQJB
        {
            get
            {
                return kjqjb;
            }
            set
            {
                kjqjb = value;

            }
        }
        public ObservableCollection<int> KMJCJH
        {
            get
            {
                return kmjcjh;
            }
            set
            {
                kmjcjh = value;

            }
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
        /// A null value is ignored, so the last non-null option is kept.
        /// </summary>
        public string CurrentOption
        {
            get
            {
                return currentOption;
            }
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
            get
            {
                return xsChecked;
            }
            set
            {
                xsChecked = value;
                RaisePropertyChanged("XsChecked");
            }
        }
        /// <summary>
        /// Built once on first access and then reused; each execution passes the clicked subject
        /// code to ClickKM.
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

        /// <summary>
        /// Typed to string, so the binding must supply a subject code for Click.
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                {
                    clickCommand = new DelegateCommand<string>(Click);
                }

                return clickCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (backCommand == null)
                {
                    backCommand = new DelegateCommand(BackClick);
                }
                return backCommand;
            }
        }

        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    cxCommand = new DelegateCommand(cxFun);
                }
                return cxCommand;
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                if (exportCommand == null)
                {
                    exportCommand = new DelegateCommand(ExportExcel);
                }
                return exportCommand;
            }
        }

        /// <summary>
        /// Exports a copy of dt_ZzxxAll after dropping the columns not wanted in the file, moving
        /// the opening debit and credit columns forward and renaming the rest to Chinese headers.
        /// </summary>
        private void ExportExcel()
        {
            if (dt_ZzxxAll == null || dt_ZzxxAll.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification { Content = "没有要导出的数据！", ParentWindow = this.Window });
                return;
            }
            // The suggested file name is the project name, a fixed label and a timestamp from the
            // current time; the filter allows only .xls.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = AppContext.CurrentProjectInfo.XMMC + "_余额账_" + DateTime.Now.ToString("yyyyMMddhhmmss");
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Filter = "Excel文件|*.xls";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Copy() keeps the bound table intact while columns are removed and renamed for
                // the export.
                DataTable exportSource = dt_ZzxxAll.Copy();
                exportSource.Columns.Remove("PZQJ");
                exportSource.Columns.Remove("BNLJJF");
                exportSource.Columns.Remove("BNLJDF");
                exportSource.Columns.Remove("QCJDBZ");
                exportSource.Columns.Remove("QCJE");
                exportSource.Columns.Remove("QMJDBZ");
                exportSource.Columns.Remove("QMJE");
                exportSource.Columns.Remove("NCJF");
                exportSource.Columns.Remove("NCDF");
                exportSource.Columns.Remove("NMJF");
                exportSource.Columns.Remove("NMDF");
                // After the removals, SetOrdinal(2) and (3) make the opening debit and credit the
                // third and fourth columns, placing them before the period amounts.
                exportSource.Columns["QCJF"].SetOrdinal(2);
                exportSource.Columns["QCDF"].SetOrdinal(3);
                // Renaming changes the header text ExcelHelper writes; the column names above must
                // exist in the query result or these indexers return null.
                exportSource.Columns["KM_DM"].ColumnName = "科目代码";
                exportSource.Columns["KM_MC"].ColumnName = "科目名称";
                exportSource.Columns["JFJE"].ColumnName = "本期借方";
                exportSource.Columns["DFJE"].ColumnName = "本期贷方";
                exportSource.Columns["QCJF"].ColumnName = "期初借方";
                exportSource.Columns["QCDF"].ColumnName = "期初贷方";
                exportSource.Columns["QMJF"].ColumnName = "期末借方";
                exportSource.Columns["QMDF"].ColumnName = "期末贷方";
                ExcelHelper.Export(exportSource, saveFileDialog.FileName);
                ShowDialogRequest.Raise(new MessageBoxNotification { Content = "数据导出成功！", ParentWindow = this.Window });
            }
        }

        /// <summary>
        /// Receives the clicked ledger row's voucher key as an object; MxzClick converts it to a
        /// string.
        /// </summary>
        public ICommand MxzClickCommand
        {
            get
            {
                if (mxzclickCommand == null)
                {
                    mxzclickCommand = new DelegateCommand<object>(MxzClick);
                }

                return mxzclickCommand;
            }
        }
        #endregion

        #region 初始化方法
        /// <summary>
        /// Order matters here: the choice lists are filled first, and the default visibility,
        /// checkbox and level are set before the empty-year check, so they hold even when Init
        /// returns early.
        /// </summary>
        public override void Init()
        {
            base.Init();
            InitKjnd();
            InitKjqj();
            InitKjjc();
            this.ViewVisibility = "Visible";
            this.MxzviewVisibility = "Collapsed";
            this.XsChecked = "False";
            this.SelKMJC = 1;
            // The year table from GetKJND serves only this check; below it is replaced by a single
            // row built from the project start date.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请先进行账套数据导入", ParentWindow = this.Window });
                return;
            }
            // The first four characters of QSRQ_Q's string form are taken as the accounting year,
            // so that value must start with a four-digit year.
            int nd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            //为会计年度赋值
            DataTable dt = new DataTable();
            // A one-column ND table with one row, so SelectKJND can take DefaultView[0] below.
            dt.Columns.Add("ND");
            DataRow row = dt.NewRow();
            row["ND"] = nd;
            dt.Rows.Add(row);
            Dt_kjnd = dt;
            ShowProgressBarRequest.Raise(null);

            // The subject tree is loaded off the UI thread while the progress bar shows.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // A KeyNotFoundException triggers exactly one retry; a second one is not caught
                // here.
                try
                {
                    InitQykm(nd.ToString());
                }
                catch(KeyNotFoundException)
                {
                    InitQykm(nd.ToString());
                }
                CALRIDEX.PRIVELIX.Application.BLL.ZtManager.ZtMgr.GetBcPzxx();//预先加载半成品凭证数据
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                //关闭进度条
                CloseProgressBarRequest.Raise(null);
                // cxFun needs dt_qykm, so it runs only after the worker has filled the subject
                // table.
                cxFun();
            };
            worker.RunWorkerAsync();

            // Both lists start at their first element: kjqja holds 1..12 and kjqjb holds 12..1, so
            // the default range is periods 1 to 12. These lines run before the completion handler
            // that calls cxFun, which reads selectKJND.
            Selkjqja = kjqja.FirstOrDefault();
            Selkjqjb = kjqjb.FirstOrDefault();
            SelectKJND = dt_kjnd.DefaultView[0];
        }
        /// <summary>
        /// Loads the subject table for the given year and exposes its top level through Root.
        /// </summary>
        void InitQykm(string nd)
        {
            ds_qykm = ZtViewMgr.GetDtQykm(nd,"006");
            dt_qykm = ds_qykm.Tables[0];
            // Links each subject's KM_DM to its children's SJ_KM_DM; with createConstraints false,
            // duplicate or parentless codes do not make Relations.Add throw.
            this.ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            Root = new DataView(dt_qykm);
            // Only the direct children of A0 pass this filter; deeper levels are reached through
            // the Parents relation.
            Root.RowFilter = "[SJ_KM_DM]='A0'";
        }
        /// <summary>
        /// 获取会计年度
        /// </summary>
        void InitKjnd()
        {
            Dt_kjnd = ZtViewMgr.GetKJND();
        }

        /// <summary>
        /// kjqjb gets 13 - i, giving descending values 12, 11, …, 1, so its first element is 12.
        /// </summary>
        void InitKjqj()
        {
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                kjqjb.Add(13 - i);
            }
        }

        /// <summary>
        /// Offers subject levels 1 to 12; Init selects 1.
        /// </summary>
        void InitKjjc()
        {
            for (int i = 1; i <= 12; i++)
            {
                kmjcjh.Add(i);
            }
        }
        #endregion

        /// <summary>
        /// Stores the clicked code in kmdm, so a later query from CxCommand keeps the same subject,
        /// then refreshes the balance with the current filters and returns to the balance view.
        /// </summary>
        public void ClickKM(object parameter)
        {
            kmdm = parameter as string;
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);
            }
            //增加科目级次的控制
            DataRow[] drs = dt_qykm.Select("KM_DM='"+kmdm+"'");
            // The level key is sent only when the chosen level is at least the subject's own KMJC.
            // For example, with level 1 selected and a level-2 subject clicked, 1 >= 2 fails and
            // no kmjc is added.
            if(this.selkmjc>=Convert.ToInt16(drs[0]["KMJC"]))
            {
                hs.Add("kmjc", this.selkmjc);
            }
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", this.selectKJND.Row["ND"].ToString());
            }
            // Start and end periods are always sent, even when the start is later than the end.
            hs.Add("kjqjq", this.selkjqja);
            hs.Add("kjqjz", this.selkjqjb);
            hs.Add("xswfs", this.xsChecked);
            ShowProgressBarRequest.Raise(null);
            // The query result is assigned on the worker thread; the view switch below runs at
            // once, before that result arrives.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Dt_Zzxx = ZtViewMgr.GetYezJcxx(hs);
                dt_ZzxxAll = Dt_Zzxx;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                //关闭进度条
                CloseProgressBarRequest.Raise(null);
            };
            worker.RunWorkerAsync();

            this.ViewVisibility = "Visible";
            this.MxzviewVisibility = "Collapsed";
        }

        /// <summary>
        /// The parameter hides the kmdm field, so opening a ledger does not change the subject used
        /// by cxFun. An empty code returns before any view change.
        /// </summary>
        public void Click(string kmdm)
        {
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", this.selectKJND.Row["ND"].ToString());
            }
            hs.Add("kjqjq", this.selkjqja);
            hs.Add("kjqjz", this.selkjqjb);
            // Unlike the balance queries, the ledger query runs on the calling thread, and the
            // detail view is shown only once it returns.
            Dt_Mxzxx = ZtViewMgr.GetMxzJcxx(hs);
            this.ViewVisibility = "Collapsed";
            this.MxzviewVisibility = "Visible";
        }

        /// <summary>
        /// Opens the voucher for the ledger row whose pzxh matches the parameter, passing its
        /// voucher number and date.
        /// </summary>
        public void MxzClick(object parm)
        {
            string pzpm = parm != null ? parm.ToString() : null;
            // A null parameter or "-1" does nothing; for "-1", the shown code gives no reason.
            if (pzpm == null||pzpm.Equals("-1"))
            {
                return;
            }
            // The key is placed in the filter unquoted, so it is compared as a value of the pzxh
            // column; only the first matching row is used.
            DataRow dr = Dt_Mxzxx.Select("pzxh=" + pzpm)[0];
            String pzh = dr["PZZH"].ToString();
            String pzfsrq = dr["PZFSRQ"].ToString();
            // The modal PzView window receives PZZH under "pzh" and PZFSRQ under "pzfsrq".
            WindowOption windowOption = new WindowOption
            {
                ID = "PzView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable(){
                    { "pzh", pzh},
                    { "pzfsrq", pzfsrq}
                }
            };
            this.ShowWindowRequest.Raise(windowOption);
        }

        /// <summary>
        /// Going back only leaves the ledger view; on the balance view the message says the first
        /// page has been reached.
        /// </summary>
        public void BackClick()
        {
            if (mxzviewVisibility.Equals("Visible"))
            {
                this.ViewVisibility = "Visible";
                this.MxzviewVisibility = "Collapsed";
            }
            else
            {
                ShowDialogRequest.Raise(new MessageBoxNotification { Content = "已到达第一页", ParentWindow = this.Window });
            }
        }
        /// <summary>
        /// Runs the balance query from the current selections; it is bound to CxCommand and is also
        /// called once after Init loads the subject tree.
        /// </summary>
        private void cxFun()
        {
            Hashtable hs = new Hashtable();

            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);
            }
            //增加科目级次的控制
            DataRow[] drs = dt_qykm.Select("KM_DM='" + kmdm + "'");
            // Unlike ClickKM, this checks for a match first, so a kmdm with no subject row, such
            // as the default A0, simply sends no kmjc.
            if (drs != null && drs.Length > 0)
            {
                if (this.selkmjc >= Convert.ToInt16(drs[0]["KMJC"]))
                {
                    hs.Add("kmjc", this.selkmjc);
                }
            }

            // A blank year is left out of the filter rather than sent as an empty string.
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", this.selectKJND.Row["ND"].ToString());
            }

            hs.Add("kjqjq", this.selkjqja);
            hs.Add("kjqjz", this.selkjqjb);
            hs.Add("xswfs", this.xsChecked);
            ShowProgressBarRequest.Raise(null);

            // Both tables are set through their properties here, so Dt_ZzxxAll also raises its
            // change notice.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Dt_Zzxx = ZtViewMgr.GetYezJcxx(hs);
                Dt_ZzxxAll = Dt_Zzxx;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                //关闭进度条
                CloseProgressBarRequest.Raise(null);
            };
            worker.RunWorkerAsync();
            // The balance view is shown at once, while the query may still be running.
            this.ViewVisibility = "Visible";
            this.MxzviewVisibility = "Collapsed";
        }
    }
}
