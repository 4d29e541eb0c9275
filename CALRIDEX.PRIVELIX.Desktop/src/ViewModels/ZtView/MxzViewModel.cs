/*
 * Backs the detail-ledger screen. It loads the account tree and the year and period choices,
 * queries ledger rows for the chosen account, year and period range, pages them, exports them to
 * Excel and opens a voucher window for a clicked row. Init fills the year table and period lists,
 * then starts a background load of the account tree while LoadCxResult queries the first page. The
 * query methods all build the same Hashtable from kmdm, SelectKJND, Selkjqja and Selkjqjb, and
 * they run ZtViewMgr calls on a BackgroundWorker between show and close progress-bar requests.
 * Dt_ZzxxAll holds the full result for export, and Dt_Zzxx holds the displayed rows, whose PZXH
 * values Click uses to find a voucher.
 */
using System;
using System.ComponentModel;
using System.Data;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System.Windows.Input;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using Microsoft.Practices.Unity;
using NVelocity.App;
using System.Windows;
using System.Windows.Forms;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using MvvmValidation;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Desktop.Views.ZtView;


namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class MxzViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the account table so that the "Parents" relation added in InitQykm can link each
        /// account to its children through KM_DM and SJ_KM_DM.
        /// </summary>
        private DataSet ds_qykm;
        private DataTable dt_qykm;

        private DataTable dt_kjnd;
        private DataRowView selectKJND;
        private int selkjqja;

        private int selkjqjb;

        private string currentOption;
        private string oldkmdm;//用于存储界面操作过程中最新选中的科目
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();

        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();

        private MyDelegateCommand textBlockCommand;

        private ICommand clickCommand;

        private ICommand cxCommand;
        /// <summary>
        /// Account code that every query sends as "kmdm". It starts as "A0", the same value
        /// InitQykm uses to filter top-level accounts, and ClickKM or a non-empty CxCommand
        /// argument replaces it.
        /// </summary>
        private string kmdm = "A0";
        private ICommand pageChangedCommand;
        private ICommand exportCommand;
        private ICommand naviagePageCommand;
        /// <summary>
        /// Paging state. LoadCxResult turns pageSize and its page argument into the "lmt" and "oft"
        /// query parameters, and the count query fills totalRecords.
        /// </summary>
        private uint pageSize = 100;
        private uint pageIndex = 0;
        private uint totalRecords = 0;

        /// <summary>
        /// Rows shown on the current page; Click looks up vouchers in this table.
        /// </summary>
        private DataTable dt_Zzxx;
        /// <summary>
        /// Unpaged result of the same query; ExportExcel writes this table.
        /// </summary>
        private DataTable dt_ZzxxAll;
        public DataView root;

        /// <summary>
        /// 会计科目代码
        /// </summary>
        public string Hkmdm { get; private set; }

        /// <summary>
        /// 会计科目名称01
        /// </summary>
        public string Hkmmc01 { get; private set; }

        /// <summary>
        /// 会计科目名称02
        /// </summary>
        public string Hkmmc02 { get; private set; }

        public DataRowView Drv { get; set; }

        /// <summary>
        /// View of the top-level accounts that the tree binds to; InitQykm replaces it each time it
        /// runs.
        /// </summary>
        public DataView Root
        {
            get
            {
                return this.root;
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
                this.dt_Zzxx = value;
                RaisePropertyChanged("Dt_Zzxx");
            }
        }
        public DataTable Dt_ZzxxAll
        {
            get
            {
                return this.dt_ZzxxAll;
            }

            set
            {
                this.dt_ZzxxAll = value;
                RaisePropertyChanged("Dt_ZzxxAll");
            }
        }

        /// <summary>
        /// Year table whose rows feed SelectKJND; Init replaces the loaded table with a single-row
        /// one.
        /// </summary>
        public DataTable Dt_kjnd
        {
            get
            {
                return this.dt_kjnd;
            }

            set
            {
                this.dt_kjnd = value;
                this.RaisePropertyChanged("Dt_kjnd");
            }
        }
        public DataTable dt_jcxx { get; set; }
        public DataRowView SelectKJND
        {
            get
            {
                return this.selectKJND;
            }

            set
            {
                this.selectKJND = value;
                this.RaisePropertyChanged("SelectKJND");
            }
        }

        /// <summary>
        /// The start and end periods are sent as "kjqjq" and "kjqjz" in every query.
        /// </summary>
        public int Selkjqja
        {
            get
            {
                return selkjqja;
            }

            set
            {
                this.selkjqja = value;
                this.RaisePropertyChanged("Selkjqja");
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
                this.selkjqjb = value;
                this.RaisePropertyChanged("Selkjqjb");
            }
        }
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
        public string CurrentOption
        {
            get
            {
                return currentOption;
            }

            set
            {
                // Null assignments are ignored, so the last non-null value is kept.
                if (value != null)
                {
                    this.currentOption = value;
                }
            }
        }

        #region PageIndex
        /// <summary>
        /// 当前页码
        /// </summary>
        public uint PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                // Change notification is raised only when the value differs; PageSize and
                // TotalRecords follow the same pattern.
                if (value != pageIndex)
                {
                    pageIndex = value;
                    RaisePropertyChanged("PageIndex");
                }
            }
        }
        #endregion

        #region PageSize
        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public uint PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                if (value != pageSize)
                {
                    pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }
        #endregion

        #region TotalRecords
        /// <summary>
        /// 总记录数
        /// </summary>
        public uint TotalRecords
        {
            get
            {
                return totalRecords;
            }
            set
            {
                if (value != totalRecords)
                {
                    totalRecords = value;
                    RaisePropertyChanged("TotalRecords");
                }
            }
        }
        #endregion

        #region NaviagePageCommand
        /// <summary>
        /// 跳转到指定页
        /// 当导航控件中的【确定】按钮按下时，将会执行它
        /// </summary>
        public ICommand NaviagePageCommand
        {
            // This command has only a setter and is assigned from outside; CxCommand runs it after
            // resetting to page 1.
            set
            {
                if (naviagePageCommand != value)
                {
                    naviagePageCommand = value;
                }
            }
        }
        #endregion
        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                if (textBlockCommand == null)
                {
                    // The command is created once, on first read, and routes its parameter to
                    // ClickKM.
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
                {
                    clickCommand = new DelegateCommand<object>(Click);
                }
                return clickCommand;
            }
        }

        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    cxCommand = new DelegateCommand<String>((string str) =>
                    {
                        // An empty argument keeps the previous kmdm. The search then resets to
                        // page 1 and runs the navigation command only if one is assigned and can
                        // execute.
                        if (!string.IsNullOrEmpty(str))
                            kmdm = str;

                        this.PageIndex = 1;
                        if (naviagePageCommand != null && naviagePageCommand.CanExecute(null))
                        {
                            naviagePageCommand.Execute(null);
                        }

                    });
                }
                return cxCommand;
            }
        }

        /// <summary>
        /// 导出到excel中
        /// </summary>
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
        /// 导出到 EXcel
        /// </summary>
        private void ExportExcel()
        {
            // When no full result is loaded, or it has no rows, nothing is exported and the user
            // gets a message instead.
            if (this.dt_ZzxxAll == null || this.dt_ZzxxAll.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "没有要导出的数据！",
                    ParentWindow = this.Window
                });
                return;
            }
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            // The default file name joins the project name, a fixed ledger label and a timestamp
            // taken from the current time.
            saveFileDialog.FileName = AppContext.CurrentProjectInfo.XMMC + "_明细账_" + System.DateTime.Now.ToString("yyyyMMddhhmmss");
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Filter = "Excel文件|*.xls";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Works on a copy so that removing and renaming columns leaves the table bound to
                // the screen unchanged.
                DataTable dtAll = this.dt_ZzxxAll.Copy();
                // The result must contain every column named here, or Remove or the renaming
                // throws. Any other columns keep their original names.
                dtAll.Columns.Remove("PZXH");
                dtAll.Columns.Remove("PZQJ");
                dtAll.Columns["PZFSRQ"].ColumnName = "凭证发生日期";
                dtAll.Columns["PZZH"].ColumnName = "凭证字号";
                dtAll.Columns["ZY"].ColumnName = "摘要";
                dtAll.Columns["KM_DM"].ColumnName = "科目代码";
                dtAll.Columns["DFKM"].ColumnName = "对方科目";
                dtAll.Columns["JFJE"].ColumnName = "借方";
                dtAll.Columns["DFJE"].ColumnName = "贷方";
                dtAll.Columns["JDFX"].ColumnName = "方向";
                dtAll.Columns["YE"].ColumnName = "余额";

                ExcelHelper.Export(dtAll, saveFileDialog.FileName);

                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "数据导出成功！",
                    ParentWindow = this.Window
                });
            }

        }

        public ICommand PageChangedCommand
        {
            get
            {
                if (pageChangedCommand == null)
                {
                    pageChangedCommand = new DelegateCommand<uint?>((uint? newPage) =>
                    {
                        // A null page number is treated as page 1.
                        this.LoadCxResult(newPage ?? 1);
                    });
                }
                return pageChangedCommand;
            }
        }
        public override void Init()
        {
            base.Init();
            // Years are loaded and the period lists filled before the empty check, so the period
            // lists exist even when Init stops early.
            InitKjnd();
            InitKjqj();
            // With no years there is nothing to show, so Init shows a message and returns without
            // loading accounts or rows.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请先进行账套数据导入",
                    ParentWindow = this.Window
                });
                return;
            }

            // Takes the first four characters of the project start date's text as the year; for
            // example, text beginning "2019" gives 2019.
            int nd = Convert.ToInt32(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            DataTable dt = new DataTable();
            dt.Columns.Add("ND");
            DataRow dr = dt.NewRow();
            dr["ND"] = nd.ToString();
            dt.Rows.Add(dr);
            // Replaces the table from InitKjnd with a single row holding that year, so the year
            // selector offers only the project's start year, and SelectKJND below picks it.
            this.Dt_kjnd = dt;

            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            // Runs on a worker thread, calling GetBcPzxx first and then building the account tree
            // for that year. A KeyNotFoundException from the first tree load triggers exactly one
            // more attempt, and a second failure is not caught here.
            bw.DoWork += (sender, e) =>
            {
                ZtMgr.GetBcPzxx();
                try
                {
                    this.InitQykm(nd.ToString());//初始化科目代码
                }
                catch (KeyNotFoundException)
                {
                    InitQykm(nd.ToString());//再执行一次
                }

            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null);
            };
            bw.RunWorkerAsync();

            //默认勾选账套年第一个会计期间
            this.Selkjqja = this.kjqja.FirstOrDefault();
            // InitKjqj fills the two lists in opposite orders, so Selkjqja gets 1 and this line
            // gets 12, and the default range covers periods 1 to 12.
            this.Selkjqjb = this.kjqjb.FirstOrDefault();
            this.SelectKJND = dt_kjnd.DefaultView[0];

            // The first page is queried right away on its own worker without waiting for the
            // account tree; it needs only the year and periods set above.
            this.LoadCxResult();
        }


        #region 初始化
        /// <summary>
        /// 初始化建设项目全宗库的会计科目
        /// </summary>
        private void InitQykm(string nd)
        {
            ds_qykm = ZtViewMgr.GetDtQykm(nd, "006");
            dt_qykm = ds_qykm.Tables[0];
            // Relates KM_DM as parent to SJ_KM_DM as child with constraints off, so no unique key
            // is enforced and rows whose parent code is absent are still accepted.
            this.ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);

            this.Root = new DataView(dt_qykm);
            // Only accounts whose parent code is 'A0', the top level, are shown here; deeper
            // levels are reached through the "Parents" relation.
            this.Root.RowFilter = "[SJ_KM_DM]='A0'";
        }

        /// <summary>
        /// 初始化会计年度
        /// </summary>
        private void InitKjnd()
        {
            Dt_kjnd = ZtViewMgr.GetKJND();
        }

        private void InitKjqj()
        {
            // Fills kjqja with 1 to 12 and kjqjb with 12 down to 1, using 13 - i.
            for (int i = 1; i <= 12; i++)
            {
                this.kjqja.Add(i);
                this.kjqjb.Add(13 - i);
            }
        }
        #endregion

        #region 会计科目和会计期间单击事件
        /// <summary>
        /// Queries every row, with no paging, for the clicked account. A parameter that is null or
        /// not a string makes kmdm null, and the account filter is then left out.
        /// </summary>
        public void ClickKM(object parameter)
        {
            kmdm = parameter as string;

            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);
            }

            // SelectKJND must be set before this runs; the year is added only when its text is
            // non-empty.
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());
            }

            // The period bounds are added unconditionally, even when no period has been chosen and
            // they are still 0.
            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (send, e) =>
             {
                 // The worker assigns the same table to both the page and full-result fields.
                 Dt_Zzxx = ZtViewMgr.GetMxzJcxx(hs);
                 dt_ZzxxAll = dt_Zzxx;

             };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null);
            };
            bw.RunWorkerAsync();
        }
        #endregion
        #region 明细账点击事件
        /// <summary>
        /// 查看凭证
        /// </summary>
        public void Click(object parm)
        {
            string pzxh = parm.ToString();

            // A row key of "-1" opens nothing.
            if (pzxh == null || pzxh.Equals("-1"))
                return;
            // The filter is built by concatenating the key; for example, "15" gives "pzxh=15". The
            // first matching row is used, and if no row matches, indexing the empty array throws.
            DataRow dr = dt_Zzxx.Select("pzxh=" + pzxh)[0];
            string pzh = dr["PZZH"].ToString();
            string pzfsrq = dr["PZFSRQ"].ToString();
            // Opens the voucher window modally and passes the voucher number and date under the
            // keys "pzh" and "pzfsrq", which PzViewModel.Init reads.
            WindowOption pzWo = new WindowOption()
            {
                ID = "PzView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable() { { "pzh",pzh }, { "pzfsrq", pzfsrq } },

            };
            this.ShowWindowRequest.Raise(pzWo);
        }
        #endregion
        #region 查询
        /// <summary>
        /// Runs the same query as LoadCxResult but without the count or paging, and fills only the
        /// displayed table.
        /// </summary>
        public void cxFun()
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
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (send, e) =>
            {
                Dt_Zzxx = ZtViewMgr.GetMxzJcxx(hs);

            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null);
            };
            bw.RunWorkerAsync();
        }


        /// <summary>
        /// Runs three queries with the same filter on a worker: the total count, the unpaged rows
        /// for export, then one page. The page query adds "lmt" = pageSize and "oft" = pageSize *
        /// (pageIndex - 1); with the default size of 100, page 3 gives lmt 100 and oft 200.
        /// </summary>
        public void LoadCxResult(uint pageIndex = 1)
        {
            // Returns when no year was loaded, because the year filter reads SelectKJND.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                return;
            }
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
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (send, e) =>
            {
                this.TotalRecords = Convert.ToUInt32(ZtViewMgr.GetMxzJcxxCount(hs));
                Dt_ZzxxAll = ZtViewMgr.GetMxzJcxx(hs);
                // The paging keys are added only after the count and full queries, so those two
                // stay unpaged.
                hs.Add("lmt", pageSize);
                hs.Add("oft", pageSize * (pageIndex - 1));
                Dt_Zzxx = ZtViewMgr.GetMxzJcxx(hs);


            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null);
            };
            bw.RunWorkerAsync();
        }
        #endregion
    }
}
