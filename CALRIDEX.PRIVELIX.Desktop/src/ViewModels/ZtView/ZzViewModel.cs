/*
 * Drives a ledger summary screen with two grids: a summary grid filled by ZtViewMgr.GetZzJcxx and
 * a detail grid filled by ZtViewMgr.GetMxzJcxx. Only one grid is visible at a time, through the
 * ViewVisibility and MxzviewVisibility strings. Every query builds a Hashtable from shared state
 * (the account code in kmdm, the year in selectKJND, the period range in selkjqja and selkjqjb,
 * and the xsChecked flag), then runs on a BackgroundWorker between progress-bar open and close
 * requests. Init must run before any query, because each query reads selectKJND.Row. The full
 * summary result kept in dt_ZzxxAll feeds both paging and the Excel export, and double-clicking a
 * detail row opens a modal "PzView" window for that row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Data;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.Controls;

using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.Entity;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using CALRIDEX.PRIVELIX.Desktop.ViewServices;
using System.Windows.Forms;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class ZzViewModel : ViewModelBase
    {

        // data sets and tables
        //----------------------------
        private DataSet ds_qykm = null;//对应表 PRIVELIX_QYKMB
        /// <summary>
        /// First table of ds_qykm. InitQykm links its KM_DM and SJ_KM_DM columns by a relation and
        /// exposes the table through Root.
        /// </summary>
        private DataTable dt_qykm = null;
        /// <summary>
        /// Year rows. Init first fills this from ZtViewMgr.GetKJND only to check that rows exist,
        /// then replaces it with a one-row table holding a year taken from
        /// AppContext.CurrentProjectInfo.QSRQ_Q.
        /// </summary>
        private DataTable dt_kjnd = null;//对应表 privelix_bah_bwb_single为空时， 记账月份 PRIVELIX_KJND
        /// <summary>
        /// Row whose ND column is read by every query and by the SelectKJND setter. It stays null
        /// if Init returns early, so queries need Init to have passed its data check.
        /// </summary>
        private DataRowView selectKJND = null;
        //选中的会计期间的左边的值
        private int selkjqja = 0;
        //选中的会计期间的右边的值
        private int selkjqjb = 0;
        /// <summary>
        /// Start periods 1 to 12 in ascending order, filled by InitKjqj; the first item, 1, becomes
        /// the default start period.
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
       /// <summary>
       /// End periods 12 down to 1; the first item, 12, becomes the default end period, so the
       /// default range covers periods 1 through 12.
       /// </summary>
       public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        /// <summary>
        /// Holds the last non-null value set through CurrentOption.
        /// </summary>
        private string currentOption;
        private ICommand textBlockCommand;
        private ICommand clickCommand;
        private ICommand mxzclickCommand;
        private ICommand backCommand;
        private ICommand pageChangedCommand;
        private ICommand cxCommand;
        private ICommand exportCommand;
        private ICommand naviagePageCommand;

        /// <summary>
        /// Table bound to the summary grid. After LoadCxResult it may hold only one page, while
        /// dt_ZzxxAll keeps the whole result.
        /// </summary>
        private DataTable dt_Zzxx = null;//查询出来的数据
        //打印使用
        private DataTable dt_ZzxxAll = null;//查询出来的全部数据
        //-------------------------------
         private DataTable dt_Mxzxx = null;//查询出来的数据
        //-------------------------------


        private string viewVisibility;
        /// <summary>
        /// Holds "Visible" or "Collapsed". Each method that sets it also sets ViewVisibility to the
        /// opposite value, so only one grid shows at a time.
        /// </summary>
        private string mxzviewVisibility;
        private int SltIndex { get { return sltIndex; } set { sltIndex = value; RaisePropertyChanged("SltIndex"); } }
         private int sltIndex=0;
        private DataRowView kjnddrv = null;
        /// <summary>
        /// A string rather than a bool, passed unchanged as the "xswfs" query parameter; Init
        /// resets it to "False".
        /// </summary>
        private string xsChecked = "False";
        private string labnd = null;

        // properties
        //----------------------------
        private DataView root;
        private uint pageIndex;
        private uint totalPage;
        private uint totalRecords;
        /// <summary>
        /// Raises PropertyChanged only when the value actually differs, as PageSize, TotalPage and
        /// TotalRecords also do.
        /// </summary>
        public uint PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                if (value != this.pageIndex)
                {
                    this.pageIndex = value;
                    this.RaisePropertyChanged("PageIndex");
                }
            }
        }
        public uint PageSize
        {
            get
            {
                return this.pageSize;
            }
            set
            {
                if (value != this.pageSize)
                {
                    this.pageSize = value;
                    this.RaisePropertyChanged("PageSize");
                }
            }
        }
        public uint TotalPage
        {
            get
            {
                return this.totalPage;
            }
            set
            {
                if (value != this.totalPage)
                {
                    this.totalPage = value;
                    this.RaisePropertyChanged("TotalPage");
                }
            }
        }
        public uint TotalRecords
        {
            get
            {
                return this.totalRecords;
            }
            set
            {
                if (value != this.totalRecords)
                {
                    this.totalRecords = value;
                    this.RaisePropertyChanged("TotalRecords");
                }
            }
        }
        /***
         * 两个datagrid的visible
         */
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
                this.RaisePropertyChanged("KjndDrv");
            }
        }
         /***
         * 用来判断datagrid中变化的数据的DataRowView
         */
         public DataRowView Drv { set; get; }

         /// <summary>
         /// View over dt_qykm that InitQykm filters to rows whose SJ_KM_DM is "A0".
         /// </summary>
         public DataView Root
        {
            get
            {
                return root;
            }
            set
            {
                root = value;
                this.RaisePropertyChanged("Root");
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
                this.RaisePropertyChanged("Dt_Zzxx");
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
                this.RaisePropertyChanged("Dt_ZzxxAll");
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
                this.RaisePropertyChanged("Dt_Mxzxx");
            }
        }
        /// <summary>
        /// datagridview 选择的记录
        /// </summary>
       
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
                this.RaisePropertyChanged("Dt_kjnd");
            }
        }
         public DataTable dt_jcxx { get; set; }

        /// <summary>
        /// Setting this also copies the row's ND value into Labnd, so the value must be a non-null
        /// row that has an ND column.
        /// </summary>
        public DataRowView SelectKJND
        {
            get
            {
                return selectKJND;
            }

            set
            {
                this.selectKJND = value;
                Labnd = selectKJND.Row["ND"].ToString();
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
                this.selkjqja = value;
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
                this.selkjqjb = value;
                RaisePropertyChanged("Selkjqjb");
            }

        }
        /// <summary>
        /// Replacing the collection raises no change notification; items added to the existing
        /// collection notify bound views on their own.
        /// </summary>
        public ObservableCollection<int> KJQJA
        {
            get
            {
                return this.kjqja;
            }

            set
            {
                this.kjqja = value;

            }

        }
        
        public ObservableCollection<int> KJQJB
        {
            get
            {
                return this.kjqjb;
            }

            set
            {
                this.kjqjb = value;

            }

        }

        /// <summary>
        /// Null assignments are ignored, and no change notification is raised either way.
        /// </summary>
        public string CurrentOption
		{
			get { return this.currentOption; }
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

        public string Labnd
        {
            get
            {
                return labnd;
            }
            set
            {
                labnd = value;
                RaisePropertyChanged("Labnd");
            }
        }
        /// <summary>
        /// textBlockCommand
        /// </summary>
        public ICommand TextBlockCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance; the other commands use ?? for the same lazy creation.
                if (this.textBlockCommand == null)
                {
                    this.textBlockCommand = new DelegateCommand<string>(this.ClickKM);
                }
                return this.textBlockCommand;
            }
        }
        public ICommand ClickCommand
        {
            get
            {
                return this.clickCommand ?? (this.clickCommand = new DelegateCommand<string>(Click));
            }
        }
        public ICommand BackCommand
        {
            get
            {
                return this.backCommand ?? (this.backCommand = new DelegateCommand(BackClick));
            }

        }
        //查询
        public ICommand CxCommand
        {
            get
            {
                return this.cxCommand ?? (this.cxCommand = new DelegateCommand(cxFun));
            }

        }
        /// <summary>
        /// mxz的dataGrid行的双击事件
        /// </summary>
        public ICommand MxzClickCommand
        {
            get
            {
                return this.mxzclickCommand ?? (this.mxzclickCommand = new DelegateCommand<object>(MxzClick));
            }

        }

        /// <summary>
        /// A null page number from the pager is treated as page 1.
        /// </summary>
        public ICommand PageChangedCommand
        {
            get
            {
                return this.pageChangedCommand ??
                    (this.pageChangedCommand = new DelegateCommand<uint?>((newPage) => LoadCxResult(newPage ?? 1)));
            }
        }

        public ICommand NaviagePageCommand
        {
            set
            {
                if (this.naviagePageCommand != value)
                    this.naviagePageCommand = value;
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                return this.exportCommand ?? (this.exportCommand = new DelegateCommand(ExportExcel));
            }
        }

        /// <summary>
        /// Exports dt_ZzxxAll, the full unpaged result of the last summary query, so it shows a
        /// message and stops when no query has produced rows yet.
        /// </summary>
        private void ExportExcel()
        {
            if (dt_ZzxxAll == null || dt_ZzxxAll.Rows.Count == 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "没有要导出的数据！",
                    ParentWindow = this.Window
                });
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The default file name joins the project's XMMC value, a fixed label and the current
            // time formatted as yyyyMMddhhmmss.
            saveFileDialog.FileName = AppContext.CurrentProjectInfo.XMMC + "_总账_"
            + System.DateTime.Now.ToString("yyyyMMddhhmmss");
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Filter = @"Excel文件|*.xls";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                //按格式导出
                //dt_ZzxxAll 按模板列出：科目代码 科目名称 凭证区间 摘要 借方 贷方 方向 余额
                DataTable newTable = dt_ZzxxAll.Copy();
                //绿色的列不显示
                newTable.Columns.Remove("QCJE");
                // Columns are removed from the copy only, so the table in dt_ZzxxAll keeps them
                // for the grid and later exports.
                newTable.Columns.Remove("BNLJJF");
                newTable.Columns.Remove("BNLJDF");
                newTable.Columns.Remove("PZRQJ");
                newTable.Columns.Remove("PZHQJ");

                // Renames the remaining columns to the headers listed in the template comment
                // above; each source column must exist in the query result, since the name indexer
                // returns null for a missing one.
                newTable.Columns["KM_DM"].ColumnName = "科目代码";
                newTable.Columns["KM_MC"].ColumnName = "科目名称";
                newTable.Columns["PZQJ"].ColumnName = "凭证区间";
                newTable.Columns["ZY"].ColumnName = "摘要";
                newTable.Columns["JFJE"].ColumnName = "借方";
                newTable.Columns["DFJE"].ColumnName = "贷方";
                newTable.Columns["QMJDBZ"].ColumnName = "方向";
                newTable.Columns["QMJE"].ColumnName = "余额";
                // ExcelHelper.Export writes the renamed copy to the path chosen in the dialog; the
                // success message appears only after it returns.
                ExcelHelper.Export(newTable, saveFileDialog.FileName);
                this.ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "数据导出成功！",
                    ParentWindow = this.Window
                });
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        
        public override void Init()
        {
            // Order matters here: years and periods load first, grid visibility is reset, and the
            // year table is checked for rows before anything reads it. An empty result shows a
            // message and leaves selectKJND null.
            base.Init();
            InitKjnd();//会计年度
            InitKjqj();//会计期间
            ViewVisibility = "Visible";
            MxzviewVisibility = "Collapsed";
            XsChecked = "False";//显示无发生额科目   
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请先进行账套数据导入",
                    ParentWindow = this.Window
                });
                return;
            }
            // Parses the first four characters of QSRQ_Q's string form as the year. This value,
            // not a row from GetKJND, becomes the only entry in Dt_kjnd.
            int nd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            DataTable dtt = new DataTable();
            dtt.Columns.Add("ND");
            DataRow rr = dtt.NewRow();
            rr["ND"] = nd;
            dtt.Rows.Add(rr);
            this.Dt_kjnd = dtt;
           
            // The worker loads the account tree and calls ZtMgr.GetBcPzxx; its completion handler
            // only closes the progress bar.
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(
                delegate(object sender, DoWorkEventArgs e)
                {
                   
                    //加载企业科目表
                    try
                    {
                        InitQykm(nd.ToString());
                    }
                    catch (KeyNotFoundException)
                    {
                        // A KeyNotFoundException on the first load triggers exactly one retry; a
                        // second failure ends DoWork and reaches the completion handler through
                        // e.Error.
                        InitQykm(nd.ToString());//加载两次防止第一次加载不上
                    }
    
                    //PRIVELIX_BAH_BWB_SINGLE 更新
                    ZtMgr.GetBcPzxx();
                 });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                   
                    this.CloseProgressBarRequest.Raise(null);
                });
            worker.RunWorkerAsync();
                // These lines run immediately on the calling thread without waiting for the
                // worker. The default year and periods 1 and 12 are set, and the first summary
                // query starts while the account tree may still be loading.
                this.SelectKJND = dt_kjnd.DefaultView[0];
                this.Selkjqja = kjqja.FirstOrDefault();
                this.Selkjqjb = kjqjb.FirstOrDefault();
         
            this.cxFun();
        }
        private void InitQykm(String nd) 
        {
            // Loads the account table for the given year, passing the fixed code "006", and
            // relates each row's SJ_KM_DM to a parent row's KM_DM.
            ds_qykm = ZtViewMgr.GetDtQykm(nd,"006");
            dt_qykm = ds_qykm.Tables[0];
            // The false argument creates no constraints, so KM_DM is not forced to be unique and
            // child codes need not match an existing parent.
            ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            Root = new DataView(dt_qykm);
            Root.RowFilter = "[SJ_KM_DM]='A0'";

            
        }
        private void InitKjnd()
        {
            this.Dt_kjnd=ZtViewMgr.GetKJND();
        }
        private void InitKjqj()
        {
            // Each call appends twelve more values to both lists. kjqja gets 1..12 and kjqjb gets
            // 12..1, because 13 - i runs from 12 down to 1.
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                kjqjb.Add(13 - i);
 
            }

           
        }
        
        public void ClickKM(string parameter)
        {
            // Stores the clicked account code in kmdm so later cxFun and LoadCxResult calls query
            // the same account, then runs the summary query with it.
            kmdm = parameter;
            // The kmdm key is left out when the code is empty, and kjnd when the selected year is
            // empty; the period bounds and the xswfs flag are always sent.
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
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(
                delegate(object sender, DoWorkEventArgs e)
                {
                    e.Result = ZtViewMgr.GetZzJcxx(hs);
                });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                   
                    Dt_Zzxx = e.Result as DataTable;
                    // Assigns the field directly, so the export table changes without a Dt_ZzxxAll
                    // notification; both names then refer to the same table.
                    dt_ZzxxAll = Dt_Zzxx;
                    
                    this.CloseProgressBarRequest.Raise(null);
                });
            worker.RunWorkerAsync();
           
            // These run as soon as the worker starts, so the summary grid is shown before its new
            // rows arrive.
            ViewVisibility = "Visible";
            MxzviewVisibility = "Collapsed";

        }
        /// <summary>
        /// Reruns the summary query for the stored kmdm and the current year, period and flag
        /// selections, with the same parameter rules as ClickKM.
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
            hs.Add("xswfs", xsChecked);
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(
                delegate(object sender, DoWorkEventArgs e)
                {
                    e.Result = ZtViewMgr.GetZzJcxx(hs);
                });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                  
                    // A worker error is rethrown on the UI thread after the progress bar closes,
                    // so neither grid table is replaced.
                    if (e.Error != null)
                    {
                        this.CloseProgressBarRequest.Raise(null);
                        throw e.Error;
                    }
                    Dt_Zzxx = e.Result as DataTable;
                    // Grid and export share one table instance until LoadCxResult replaces Dt_Zzxx
                    // with a single page.
                    Dt_ZzxxAll = e.Result as DataTable;

                    this.CloseProgressBarRequest.Raise(null);
                });
            worker.RunWorkerAsync();

            ViewVisibility = "Visible";
            MxzviewVisibility = "Collapsed";
        }
        public void Click(string kmdm)
        {

            // The parameter shadows the kmdm field, so the detail query leaves the account used by
            // later summary queries unchanged; an empty code returns before any query or progress
            // bar.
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
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());
            }
            // No xswfs flag is sent for the detail query.
            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(
                delegate(object sender, DoWorkEventArgs e)
                {
                    // DoWork sets the detail table and both visibility values, switching from the
                    // summary grid to the detail grid once the rows are loaded.
                    Dt_Mxzxx = ZtViewMgr.GetMxzJcxx(hs);
                    ViewVisibility = "Collapsed";
                    MxzviewVisibility = "Visible"; 
                });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                  

                    this.CloseProgressBarRequest.Raise(null);
                });
            worker.RunWorkerAsync();

           
        }

        /***
         * 明细账中的datagrid双击事件
         */
        public void MxzClick(object parm) 
        {
            // Expects the row's pzxh value, and "-1" is ignored. The value is spliced into the
            // Select filter, so "15" yields the expression pzxh=15 and must be a valid literal for
            // that column.
            String pzxh = parm.ToString();//凭证行号
            if (pzxh == null || pzxh.Equals("-1"))
            {
                return;
            }
            DataRow[] dr = dt_Mxzxx.Select("pzxh="+pzxh);
            // Only the first matching row is used; its PZZH and PZFSRQ values reach the modal
            // PzView window under the keys pzh and pzfsrq.
            String pzh = dr[0]["PZZH"].ToString();
            String fsrq = dr[0]["PZFSRQ"].ToString();

            WindowOption w = new WindowOption
            {
                ID = "PzView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable { { "pzh", pzh },{"pzfsrq",fsrq} }
            };
            this.ShowWindowRequest.Raise(w);
        }
        public void BackClick()
        {
            // Returns from the detail grid to the summary grid; when the summary grid is already
            // showing, it only shows a message.
            if (mxzviewVisibility.Equals("Visible"))
            {
                ViewVisibility = "Visible";
                MxzviewVisibility = "Collapsed";
                return;
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "已到达第一个页面",
                    ParentWindow = this.Window
                });
            }
          
        }
        /// <summary>
        /// Default rows per page passed to DataTablePageHelper.GetPagedTable.
        /// </summary>
        private uint pageSize = 100;
        /// <summary>
        /// Starts equal to oldkmdm, so LoadCxResult only pages the existing result until ClickKM
        /// stores a different account code.
        /// </summary>
        private string kmdm = "A0";
        public void LoadCxResult(uint pageIndex = 1)
        {
            //判读科目是否更换  更换了则查询数据库
            if (kmdm != null && !kmdm.Equals(oldkmdm))
            {
                if ("0".Equals(kmdm))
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
                hs.Add("xswfs", xsChecked);
                this.ShowProgressBarRequest.Raise(null);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(
                    delegate(object sender, DoWorkEventArgs e)
                    {
                        e.Result = ZtViewMgr.GetZzJcxx(hs);
                    });
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    delegate(object sender, RunWorkerCompletedEventArgs e)
                    {
                        
                        dt_Zzxx = e.Result as DataTable;
                        // TotalRecords counts the full result before paging, and dt_ZzxxAll keeps
                        // that full table for later pages and export; only then is Dt_Zzxx
                        // replaced with the requested page.
                        TotalRecords = (uint)dt_Zzxx.Rows.Count;
                        dt_ZzxxAll = Dt_Zzxx;
                        Dt_Zzxx = DataTablePageHelper.GetPagedTable(dt_Zzxx, (int)pageIndex, (int)PageSize);
                        
                        this.CloseProgressBarRequest.Raise(null);
                    });
                worker.RunWorkerAsync();
                ViewVisibility = "Visible";
                MxzviewVisibility = "Collapsed";
                return;
            }
            // Pages from the full result in dt_ZzxxAll, since dt_Zzxx may already hold only one
            // page from an earlier call.
            Dt_Zzxx = DataTablePageHelper.GetPagedTable(dt_ZzxxAll, (int)pageIndex, (int)PageSize);
        }
        /// <summary>
        /// Compared with kmdm in LoadCxResult. This class never assigns it after initialization, so
        /// once kmdm differs, every page request queries again.
        /// </summary>
        private string oldkmdm="A0";
        public ZzViewModel()
        {
        }
    }
}
