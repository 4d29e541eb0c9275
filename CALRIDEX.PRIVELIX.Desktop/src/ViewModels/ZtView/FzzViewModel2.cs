/*
 * Backs a WPF screen that queries balance rows from JZ_FZZ broken down by one or two FZFL
 * categories, then shows the result in Dv_fzz. Init loads the lookup tables and fixes the ND
 * choice and the PZQJ range before any query runs. The FZFL selections load their FZXX lists, and
 * picking an FZXX row copies its name into StrFZXM or StrFZXM2. The query methods read that shared
 * selection state, build a SQL string, send it through ZtViewMgr, and bind the returned table.
 * LoadCxResultNew, the handler behind CxCommand, also folds rows into one row per FZDM1 and KM_DM
 * pair.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;


using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    /// <summary>
    /// Holds all screen state as bindable properties that raise change notifications, and creates
    /// each command lazily on first read.
    /// </summary>
    public class FzzViewModel2:ViewModelBase
    {
        #region Prop
        //会计期间
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        /// <summary>
        /// kjqja fills the start choices of the PZQJ range in ascending order and kjqjb fills the
        /// end choices in descending order, so the first item of each list gives the widest range.
        /// </summary>
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();

        /// <summary>
        /// Rows per page for LoadCxResult; it feeds both the LIMIT and the OFFSET clauses.
        /// </summary>
        private uint pageSize = 100;
        private uint pageIndex;
        private ICommand pageChangedCommand;
        private ICommand naviagePageCommand;
        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so re-assigning
        /// the same page does not refresh the binding.
        /// </summary>
        public uint PageIndex
        {
            get
            {
                return this.pageIndex;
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
                return pageSize;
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
        /// <summary>
        /// Set only when LoadCxResult loads page 1, so later pages keep the count found for the
        /// first page.
        /// </summary>
        public uint TotalRecords
        {
            get { return this.totalRecords; }
            set
            {
                if (value != this.totalRecords)
                {
                    this.totalRecords = value;
                    this.RaisePropertyChanged("TotalRecords");
                }
            }
        }
        public ICommand NaviagePageCommand
        {
            set
            {
                if (this.naviagePageCommand != value)
                {
                    this.naviagePageCommand = value;
                }
            }
        }
        /// <summary>
        /// Created once and cached, so every read returns the same command instance.
        /// </summary>
        public ICommand PageChangedCommand
        {
            get
            {
                if (this.pageChangedCommand != null)
                    return this.pageChangedCommand;

                // The page number arrives as a nullable uint; a null parameter falls back to page
                // 1.
                this.pageChangedCommand = new DelegateCommand<uint?>((uint? newPage) =>
                {
                    // Page 1 also recounts TotalRecords; any other page only moves the OFFSET.
                    LoadCxResult((newPage == null ? 1 : (uint)newPage));
                });

                return pageChangedCommand;
            }
        }
        
        public ObservableCollection<string> CXX
        {
            get { return cxx; }
            set
            {
                this.cxx = value;
                this.RaisePropertyChanged("CXX");
            }
        }
        public string CXTJ {
            get { return this.cxtj; }
            set
            {
                this.cxtj = value;
                this.RaisePropertyChanged(() => CXTJ);
            }
        }
        /// <summary>
        /// Top-level tree view: its RowFilter keeps only rows whose parent code is 'Root', and
        /// children are found through the "Parents" relation on its table's DataSet.
        /// </summary>
        public DataView Root
        {
            get
            {
                return this.fzflroot;
            }
            private set
            {
                this.fzflroot = value;
                this.RaisePropertyChanged("Root");
            }
        }
        /// <summary>
        /// The grid row the view marks as current; ClickPZ reads PZZH and PZFSRQ from it and treats
        /// null as no selection.
        /// </summary>
        public DataRowView Drv { get; set; }

        public DataTable Dt_Zzxx
        {
            get { return this.dt_Zzxx; }
            set
            {
                this.dt_Zzxx = value;
                this.RaisePropertyChanged("Dt_Zzxx");
            }
        }
        public DataView Dv_fzz
        {
            get { return this.dv_fzz; }
            set
            {
                this.dv_fzz = value;
                this.RaisePropertyChanged("Dv_fzz");
            }
        }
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
        /// <summary>
        /// Selkjqja and Selkjqjb are the lower and upper bounds placed in the PZQJ BETWEEN clause.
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
            get { return kjqja; }
            set { kjqja = value; }
        }
        public ObservableCollection<int> KJQJB
        {
            get { return kjqjb; }
            set { kjqjb = value; }
        }

        public DataTable dt_jcxx { get; set; }

        /// <summary>
        /// Used only by InitQykm, which builds the self-referencing KM_DM tree.
        /// </summary>
        private DataSet ds_qykm;
        private DataTable dt_qykm;
        private DataSet ds_hsfs;
        private DataTable dt_hsfs;
        private MyCommands.MyDelegateCommand hsfsClickCommand;

        //会计年度
        private DataTable dt_kjnd;
        /// <summary>
        /// Its ND column is put into an a.ND filter by every query method when it is set.
        /// </summary>
        private DataRowView selectKJND;
        private int selkjqja;
        private int selkjqjb;
        public DataRowView SelectKJND
        {
            get { return selectKJND; }
            set
            {
                this.selectKJND = value;
                this.RaisePropertyChanged("SelectKJND");
            }
        }

        //辅助项目类型
        private DataTable dt_fzfl;
        /// <summary>
        /// selectFZFL drives the first category in every query; its NM column names the JZ_FZZ
        /// column that holds that category's codes.
        /// </summary>
        private DataRowView selectFZFL;
        private DataRowView selectFZXX;
        private ICommand fzflSelectedCommand;

        //辅助项目类型2
        private DataTable dt_fzfl2;
        /// <summary>
        /// Second category, used only by CxClick, either alongside selectFZFL or in its place.
        /// </summary>
        private DataRowView selectFZFL2;

        public DataRowView SelectFZFL
        {
            get { return selectFZFL; }
            set
            {
                this.selectFZFL = value;
                this.RaisePropertyChanged("SelectFZFL");
            }
        }
        public DataRowView SelectFZFL2
        {
            get { return selectFZFL2; }
            set
            {
                this.selectFZFL2 = value;
                this.RaisePropertyChanged("SelectFZFL2");
            }
        }
        //辅助项目
        public DataTable DT_FZFL
        {
            get { return this.dt_fzfl; }
            set
            {
                this.dt_fzfl = value;
                this.RaisePropertyChanged("DT_FZFL");
            }
        }
        public DataTable DT_FZFL2
        {
            get { return this.dt_fzfl2; }
            set
            {
                this.dt_fzfl2 = value;
                this.RaisePropertyChanged("DT_FZFL2");
            }
        }

        private DataSet ds_fzxx;
        private DataTable dt_fzxx;
        private DataView root_fzxx;
        /// <summary>
        /// Filled by SelectedFZFL; SelectedFZXM and the query methods look up FZXX_MC against this
        /// table to turn a typed name into its FZXX_DM code.
        /// </summary>
        public DataTable DT_FZXX
        {
            get { return this.dt_fzxx; }
            set
            {
                this.dt_fzxx = value;
                this.RaisePropertyChanged("DT_FZXX");
            }
        }
        public DataTable DT_FZXX2
        {
            get { return this.dt_fzxx2; }
            set
            {
                this.dt_fzxx2 = value;
                this.RaisePropertyChanged("DT_FZXX2");
            }
        }
        public DataRowView SelectFZXX
        {
            get { return selectFZXX; }
            set
            {
                this.selectFZXX = value;
                this.RaisePropertyChanged("SelectFZXX");
            }
        }
        public DataRowView SelectFZXX2
        {
            get { return selectFZXX2; }
            set
            {
                this.selectFZXX2 = value;
                this.RaisePropertyChanged("SelectFZXX2");
            }
        }
        /// <summary>
        /// The view runs this when the first category changes, so DT_FZXX is reloaded for the new
        /// FZFL_DM.
        /// </summary>
        public ICommand FzflSelectedCommand
        {
            get
            {
                if (this.fzflSelectedCommand == null)
                    this.fzflSelectedCommand = new DelegateCommand(SelectedFZFL);
                return fzflSelectedCommand;
            }
        }
        public ICommand FzflSelectedCommand2
        {
            get
            {
                if (this.fzflSelectedCommand2 == null)
                    this.fzflSelectedCommand2 = new DelegateCommand(SelectedFZFL2);
                return fzflSelectedCommand2;
            }
        }

        private ICommand fzxmSelectedCommand;
        private ICommand fzxmSelectionChangedCommand;
        /// <summary>
        /// Written by SelectedFZXM and cleared by CzClick; the query methods filter by SelectFZXX
        /// or StrFZXM instead.
        /// </summary>
        private string selFzxmdm;
        
        private string strFZXM;
        private DataTable dt_fzxx2;
        private DataRowView selectFZXX2;
        private ICommand fzflSelectedCommand2;
        private ICommand fzxmSelectionChangedCommand2;
        private string strFZXM2;
        /// <summary>
        /// Free text as well as the name copied from SelectFZXX; when SelectFZXX is null, the
        /// queries match this value exactly against FZXX_MC.
        /// </summary>
        public string StrFZXM
        {
            get
            {
                return strFZXM;
            }
            set
            {
                this.strFZXM = value;
                this.RaisePropertyChanged("StrFZXM");
            }
        }
        public string StrFZXM2
        {
            get
            {
                return strFZXM2;
            }
            set
            {
                this.strFZXM2 = value;
                this.RaisePropertyChanged("StrFZXM2");
            }
        }

        private ICommand clickPZCommand;
        private ICommand czCommand;
        private ICommand cxCommand;
        private DataTable dt_Zzxx;
        private DataTable dt_ztbase;

        private DataView dv_fzz;
        private DataView fzflroot;
        private string selCXX;
        private string cxtj;
        private ObservableCollection<string> cxx;
        public string SelCXX
        {
            get { return selCXX; }
            set
            {
                this.selCXX = value;
                this.RaisePropertyChanged("SelCXX");
            }
        }

        public ICommand ClickPZCommand
        {
            get
            {
                if (this.clickPZCommand == null)
                    this.clickPZCommand = new DelegateCommand(ClickPZ);
                return clickPZCommand;
            }
        }
        public ICommand CzCommand
        {
            get
            {
                if (this.czCommand == null)
                    this.czCommand = new DelegateCommand(CzClick);
                return czCommand;
            }
        }
        /// <summary>
        /// Runs the aggregated query, not LoadCxResult, so the grid gets one row per FZDM1 and
        /// KM_DM pair.
        /// </summary>
        public ICommand CxCommand
        {
            get
            {
                if (this.cxCommand == null)
                    this.cxCommand = new DelegateCommand(LoadCxResultNew);
                return cxCommand;
            }
        }
        public ICommand FzxmSelectedCommand
        {
            get
            {
                if (this.fzxmSelectedCommand == null)
                    this.fzxmSelectedCommand = new DelegateCommand<object>(SelectedFZXM);
                return fzxmSelectedCommand;
            }
        }
        public ICommand FZXMSelectionChangedCommand
        {
            get
            {
                if (this.fzxmSelectionChangedCommand == null)
                    this.fzxmSelectionChangedCommand = new DelegateCommand(FZXMChanged);
                return fzxmSelectionChangedCommand;
            }
        }
        public ICommand FZXMSelectionChangedCommand2
        {
            get
            {
                if (this.fzxmSelectionChangedCommand2 == null)
                    this.fzxmSelectionChangedCommand2 = new DelegateCommand(FZXMChanged2);
                return fzxmSelectionChangedCommand2;
            }
        }
        #endregion
        /// <summary>
        /// Backing field for TotalRecords; uint, so the count converted from GetFzzZs cannot be
        /// negative.
        /// </summary>
        private uint totalRecords;
        #region Method
        
        /// <summary>
        /// Order matters: each Init step fills a table or list that the code after it reads, and
        /// the ND check must follow InitKjnd.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Sets Root to the FZXX_DM tree; no later Init step replaces it.
            InitHsfs();
            InitKjnd();
            InitKjqj();
            InitFZFL();
            InitCXX();
            // When GetKJND returns nothing, a message is shown and Init stops early, so SelectKJND
            // stays null and both period bounds stay 0.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请先进行账套数据导入",
                    ParentWindow = Window
                });
                return;
            }
            // Replaces the table loaded by InitKjnd with a single ND row taken from the project
            // start date, so only that year can be chosen.
            DataTable dt= new DataTable();
            dt.Columns.Add("ND");
            // Takes the first four characters of QSRQ_Q's string form as the year, for example a
            // string beginning 2021 gives 2021; a shorter string throws.
            var tagNd = Convert.ToInt32(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0,4));
            DataRow dr = dt.NewRow();
            dr["ND"] = tagNd;
            dt.Rows.Add(dr);
            Dt_kjnd = dt;
            // Selecting the only row makes every query add the a.ND filter by default.
            this.SelectKJND = dt_kjnd.DefaultView[0];
            // With the lists built by InitKjqj these resolve to 1 and 12, so the default range is
            // BETWEEN 1 and 12.
            this.Selkjqja = kjqja.FirstOrDefault();
            this.Selkjqjb = kjqjb.FirstOrDefault();
        
        }

        /// <summary>
        /// The two string arguments are passed to GetDtQykm unchanged, and only table 0 of the
        /// returned DataSet is used.
        /// </summary>
        private void InitQykm()
        {
            this.ds_qykm = ZtViewMgr.GetDtQykm("2009", "006");
            this.dt_qykm = ds_qykm.Tables[0];
            // The relation links KM_DM to SJ_KM_DM with constraints off, so child rows whose
            // parent code is missing are still allowed.
            ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            this.Root = new DataView(dt_qykm);
            // Keeps only the rows whose parent code is the literal 'Root'; deeper levels come
            // through the relation.
            Root.RowFilter = "[SJ_KM_DM]='Root'";
        }
        /// <summary>
        /// Same tree setup as InitQykm, built over the FZXX tables that GetFZXM returns when it is
        /// given a null category.
        /// </summary>
        private void InitHsfs()
        {
            this.ds_hsfs = ZtViewMgr.GetFZXM(null);
            this.dt_hsfs = ds_hsfs.Tables[0];
            // Constraints off here too, so orphan SJ_FZXX_DM values do not throw when the relation
            // is added.
            ds_hsfs.Relations.Add("Parents", dt_hsfs.Columns["FZXX_DM"], dt_hsfs.Columns["SJ_FZXX_DM"], false);
            this.Root = new DataView(dt_hsfs);
            Root.RowFilter = "[SJ_FZXX_DM]='Root'";
        }
        private void InitKjnd()
        {
            this.Dt_kjnd = ZtViewMgr.GetKJND();
        }
        /// <summary>
        /// Appends to the existing lists, so calling it twice would list each period twice.
        /// </summary>
        private void InitKjqj()
        {
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                // For i from 1 to 12 this adds 13 - i, giving 12 down to 1 in kjqjb.
                kjqjb.Add((13 - i));
            }
        }
        private void InitFZFL()
        {
            this.DT_FZFL = ZtViewMgr.GetFZFL();
        }

        /// <summary>
        /// Builds the column choices shown in the CXX list; SelCXX holds the user's pick and
        /// CzClick clears it.
        /// </summary>
        private void InitCXX()
        {
            ObservableCollection<string> cxx = new ObservableCollection<string>();
            cxx.Add("日期");
            cxx.Add("凭证字号");
            cxx.Add("科目名称");
            cxx.Add("方向");
            cxx.Add("摘要");
            cxx.Add("借方金额");
            cxx.Add("贷方金额");
            cxx.Add("对方科目");
            this.CXX = cxx;
        }

        /// <summary>
        /// Loads base data for a clicked item and then clears the filter inputs through CzClick.
        /// </summary>
        public void ClickKM(object parameter)
        {
            string args = parameter as string;
            Hashtable ht = new Hashtable();
            // Expects at least three '@'-separated parts, for example "A@B@" gives nm=A and
            // fzxmdm=B and leaves out the empty third part.
            string[] _args = args.Split('@');
            // Each part is added to the Hashtable only when non-empty, so missing keys mean no
            // condition is passed for that part.
            if (_args[0]!= null && !string.IsNullOrEmpty(_args[0]))
            {
                ht.Add("nm", _args[0]);
            }
            if (_args[1] != null && !string.IsNullOrEmpty(_args[1]))
            {
                ht.Add("fzxmdm", _args[1]);
            }
            if (_args[2] != null && !string.IsNullOrEmpty(_args[2]))
            {
                ht.Add("fzxxjc", _args[2]);
            }
            // The returned table becomes both dt_ztbase and the grid source, replacing any
            // previous query result.
            this.dt_ztbase = ZtViewMgr.GetFzzJcxx(ht);
            this.Dv_fzz = dt_ztbase.DefaultView;
            // Runs after the grid is loaded, so clearing the filters does not discard the rows
            // just bound.
            CzClick();
        }
        
        /// <summary>
        /// A null selection leaves DT_FZXX untouched, so the previous category's items stay listed.
        /// </summary>
        public void SelectedFZFL()
        {
            DataRowView drv = this.selectFZFL;
            if (drv != null)
            {
                // FZFL_DM selects which category's FZXX rows GetFZXM returns; only table 0 is
                // kept.
                string fzfl = drv.Row["FZFL_DM"].ToString();
                DT_FZXX = ZtViewMgr.GetFZXM(fzfl).Tables[0];
            }
        }

        public void SelectedFZFL2()
        {
            DataRowView drv = this.selectFZFL2;
            if (drv != null)
            {
                string fzfl = drv.Row["FZFL_DM"].ToString();
                DT_FZXX2 = ZtViewMgr.GetFZXM(fzfl).Tables[0];
            }
        }

        /// <summary>
        /// Opens the PzView window for the row held in Drv, passing its PZZH as pzh and its PZFSRQ
        /// as pzfsrq.
        /// </summary>
        public void ClickPZ()
        {
            DataRowView drv = this.Drv;
            
            // A null Drv yields empty strings, which the PZZH check below then rejects with a
            // message.
            string pzxh = drv == null ? string.Empty : drv.Row["PZXH"].ToString();
            string pzzh = drv == null ? string.Empty : drv.Row["PZZH"].ToString();
            string pzfsrq = drv == null ? string.Empty : drv.Row["PZFSRQ"].ToString();
            // Only PZZH is checked, so a row with an empty PZFSRQ still opens the window.
            if (string.IsNullOrEmpty(pzzh))
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择具体凭证",
                    ParentWindow = Window
                });
                return;
            }

            // Modal and owned by this window, so the screen waits until PzView closes.
            WindowOption option = new WindowOption()
            {
                ID="PzView",
                IsModalWindow=true,
                ParentWindow = this.Window,
                Content = new Hashtable(){{"pzh",pzzh},{"pzfsrq",pzfsrq}}
            };
            this.ShowWindowRequest.Raise(option);
            
        }
        /// <summary>
        /// Keeps the typed-name field in step with the chosen FZXX row, so clearing the row later
        /// still leaves a name that the queries can resolve.
        /// </summary>
        private void FZXMChanged()
        {
            if (SelectFZXX != null)
            {
                StrFZXM = SelectFZXX["FZXX_MC"].ToString();
            }
        }
        private void FZXMChanged2()
        {
            if (SelectFZXX2 != null)
            {
                StrFZXM2 = SelectFZXX2["FZXX_MC"].ToString();
            }
        }
        
        /// <summary>
        /// The parameter is an FZXX_DM code; it is looked up in DT_FZXX to show the matching
        /// FZXX_MC name.
        /// </summary>
        public void SelectedFZXM(object parameter)
        {
            
            selFzxmdm = parameter as string;
            if (!string.IsNullOrEmpty(selFzxmdm))
            {
                // Doubling single quotes keeps a code that contains ' from breaking the DataTable
                // filter expression.
                DataRow[] rowstrs = dt_fzxx.Select("FZXX_DM='" + selFzxmdm.Replace("'", "''") + "'");
                // Assumes at least one row matches; if none does, indexing rowstrs[0] throws.
                StrFZXM = rowstrs[0]["FZXX_MC"].ToString(); 
            }
        }
        /// <summary>
        /// Resets the first category, the typed name, the stored code and the CXX/CXTJ inputs, but
        /// leaves SelectFZXX, the second category, ND and the period range unchanged.
        /// </summary>
        public void CzClick()
        {
            SelectFZFL = null;
            StrFZXM = string.Empty;
            selFzxmdm = string.Empty;
            SelCXX = string.Empty;
            CXTJ = string.Empty;
        }
        /// <summary>
        /// Builds the single-category query with the PZQJ range and ND filter and runs it on a
        /// BackgroundWorker, with no paging and no grouping.
        /// </summary>
        public void CxClickNew()
        {

        if (selectFZFL != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ");
                // FZDM2 and FZMC2 are emitted as empty columns so the result has the same shape as
                // the two-category query.
                sb.Append("," + selectFZFL.Row["NM"].ToString() + " as FZDM1,c.FZXX_MC as FZMC1");
                sb.Append(",'' as FZDM2,'' as FZMC2");
                // Maps QCJDBZ values J and D to their labels and any other value, NULL included,
                // to the third label; the same CASE is used for QMJDBZ.
                sb.Append(",CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE");
                sb.Append(",JFJE,DFJE");
                sb.Append(",CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE");
                sb.Append(" from JZ_FZZ a");
                sb.Append(",DM_QYKM b, DM_FZXX c where a.km_dm=b.KM_DM");
                // Joining on the column named by NM ties each JZ_FZZ row to the DM_FZXX row of its
                // code, which supplies FZMC1.
                sb.Append(" and a." + selectFZFL.Row["NM"].ToString() + "=c.FZXX_DM");
                // Filter priority: a selected FZXX row wins, then a typed name resolved to its
                // code, and otherwise any non-empty value in the category column.
                if (SelectFZXX != null)
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "= '" + SelectFZXX.Row["FZXX_DM"].ToString() + "'");
                }
                else if (!String.IsNullOrEmpty(StrFZXM))
                {
                    // Exact match on FZXX_MC; when several rows share a name, the first one
                    // returned is used.
                    DataRow[] rs = DT_FZXX.Select("FZXX_MC='" + StrFZXM.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "'");
                    }
                    else
                    {
                        // The query still runs without an item filter after this message, so all
                        // items of the category come back.
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到该名称对应辅助项目",
                            ParentWindow = Window
                        });
                    }
                }
                else
                {
                    // Leaves out rows whose category column is an empty string.
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + " !=''");
                }
                // Bounds are integers appended directly; with the default 1 and 12 this yields
                // "PZQJ BETWEEN 1 and 12".
                sb.Append(" and PZQJ BETWEEN " + selkjqja + " and " + selkjqjb);
                if (SelectKJND != null)
                {
                    // SelectKJND["ND"] is quoted, so the year is compared as text.
                    sb.Append(" and a.ND='"+SelectKJND["ND"]+"'");
                }

                // The progress bar stays up until RunWorkerCompleted, which fires whether or not
                // DoWork throws.
                this.ShowProgressBarRequest.Raise(null);
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (sender, e) =>
                {
                    // The StringBuilder is read only here, after all of the appending above has
                    // finished.
                    this.dt_ztbase = ZtViewMgr.GetFzz(new Hashtable(){{"sql",sb.ToString()}});
                    
                    if (dt_ztbase != null)
                    {
                        this.Dv_fzz = dt_ztbase.DefaultView;
                    }
                };
                // No error dialog here, so a failed query only closes the progress bar.
                backgroundWorker.RunWorkerCompleted += (sender, e) => { this.CloseProgressBarRequest.Raise(null);};
                backgroundWorker.RunWorkerAsync();
            }
        else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请先选择待查询辅助项目",
                    ParentWindow = this.Window
                });
            }

        }
        /// <summary>
        /// Runs synchronously and adds no PZQJ range; handles both categories, either one alone, or
        /// neither, in which case it shows a message and returns before querying.
        /// </summary>
        public void CxClick()
        {
            StringBuilder sb = new StringBuilder();
            // With both categories set, the second category's filter goes into a subquery aliased
            // a, and the first category's filter goes into the outer WHERE.
            if (selectFZFL != null && selectFZFL2 != null)
            {
                sb.Append("select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ");
                sb.Append("," + selectFZFL.Row["NM"].ToString() + " as FZDM1,c.FZXX_MC as FZMC1");
                sb.Append("," + selectFZFL2.Row["NM"].ToString() + " as FZDM2,d.FZXX_MC as FZMC2");
                sb.Append(",CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE");
                sb.Append(",JFJE,DFJE");
                sb.Append(",CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE");
                sb.Append(" from ");
                // The second category applies the same priority as the first: selected row, then
                // typed name, then non-empty column.
                if (SelectFZXX2 != null)
                {
                    // Narrowing JZ_FZZ inside the subquery means the outer joins only see rows
                    // already matching the second item.
                    sb.Append("(select * from JZ_FZZ where " + selectFZFL2.Row["NM"].ToString() + "='" + SelectFZXX2.Row["FZXX_DM"].ToString() + "') a");
                }
                else if (!String.IsNullOrEmpty(StrFZXM2))
                {
                    // Resolved against DT_FZXX2, the list loaded by SelectedFZFL2, not DT_FZXX.
                    DataRow[] rs = DT_FZXX2.Select("FZXX_MC='" + StrFZXM2.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append("(select * from JZ_FZZ where " + selectFZFL2.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "') a");
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到二级核算名称对应辅助项目",
                            ParentWindow = Window
                        });
                        // When the name is not found, this falls back to the non-empty filter so
                        // that the FROM clause is still complete.
                        sb.Append("(select * from JZ_FZZ where " + selectFZFL2.Row["NM"].ToString() + " !='') a");
                    }
                }
                else
                {
                    sb.Append("(select * from JZ_FZZ where " + selectFZFL2.Row["NM"].ToString() + " !='') a");
                }
                // DM_FZXX is joined twice, as c for the first category and as d for the second, so
                // each category gets its own name column.
                sb.Append(",DM_QYKM b, DM_FZXX c,DM_FZXX d where a.km_dm=b.KM_DM");
                // A row is kept only when both category columns hold codes found in DM_FZXX.
                sb.Append(" and a." + selectFZFL.Row["NM"].ToString() + "=c.FZXX_DM and a." + selectFZFL2.Row["NM"].ToString() + "=d.FZXX_DM");
                if (SelectFZXX != null)
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "= '" + SelectFZXX.Row["FZXX_DM"].ToString() + "'");
                }
                else if (!String.IsNullOrEmpty(StrFZXM))
                {
                    DataRow[] rs = DT_FZXX.Select("FZXX_MC='" + StrFZXM.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "'");
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到一级核算名称对应辅助项目",
                            ParentWindow = Window
                        });
                    }
                }
                else
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + " !=''");
                }
            }

            else if (selectFZFL != null)
            {
                // Same single-category SQL as CxClickNew but without the PZQJ range.
                sb.Append("select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ");
                sb.Append("," + selectFZFL.Row["NM"].ToString() + " as FZDM1,c.FZXX_MC as FZMC1");
                sb.Append(",'' as FZDM2,'' as FZMC2");
                sb.Append(",CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE");
                sb.Append(",JFJE,DFJE");
                sb.Append(",CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE");
                sb.Append(" from JZ_FZZ a");
                sb.Append(",DM_QYKM b, DM_FZXX c where a.km_dm=b.KM_DM");
                sb.Append(" and a." + selectFZFL.Row["NM"].ToString() + "=c.FZXX_DM");
                if (SelectFZXX != null)
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "= '" + SelectFZXX.Row["FZXX_DM"].ToString() + "'");
                }
                else if (!String.IsNullOrEmpty(StrFZXM))
                {
                    DataRow[] rs = DT_FZXX.Select("FZXX_MC='" + StrFZXM.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "'");
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到该名称对应辅助项目",
                            ParentWindow = Window
                        });
                    }
                }
                else
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + " !=''");
                }
            }
            else if (selectFZFL2 != null)
            {
                sb.Append("select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ");
                // When only the second category is set, its values fill the FZDM1 and FZMC1
                // columns.
                sb.Append("," + selectFZFL2.Row["NM"].ToString() + " as FZDM1,c.FZXX_MC as FZMC1");
                sb.Append(",'' as FZDM2,'' as FZMC2");
                sb.Append(",CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE");
                sb.Append(",JFJE,DFJE");
                sb.Append(",CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE");
                sb.Append(" from JZ_FZZ a");
                sb.Append(",DM_QYKM b, DM_FZXX c where a.km_dm=b.KM_DM");
                sb.Append(" and a." + selectFZFL2.Row["NM"].ToString() + "=c.FZXX_DM");
                if (SelectFZXX2 != null)
                {
                    sb.Append(" and " + selectFZFL2.Row["NM"].ToString() + "= '" + SelectFZXX2.Row["FZXX_DM"].ToString() + "'");
                }
                else if (!String.IsNullOrEmpty(StrFZXM2))
                {
                    DataRow[] rs = DT_FZXX2.Select("FZXX_MC='" + StrFZXM2.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append(" and " + selectFZFL2.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "'");
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到该名称对应辅助项目",
                            ParentWindow = Window
                        });
                    }
                }
                else
                {
                    sb.Append(" and " + selectFZFL2.Row["NM"].ToString() + " !=''");
                }
            }
            else
            {
                // Neither category is selected, so the method stops here and the grid keeps its
                // current rows.
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择核算项目",
                    ParentWindow = Window
                });
                return;
            }
            // ND is appended after the category branches, so it applies in all three query shapes.
            if (SelectKJND != null)
            {
                sb.Append(" and a.ND='" + SelectKJND["ND"] + "'");
            }
            // dt_ztbase is read without a null check.
            this.dt_ztbase = ZtViewMgr.GetFzz(new Hashtable() { { "sql", sb.ToString() } });
            this.Dv_fzz = dt_ztbase.DefaultView;
        }

        /// <summary>
        /// Paged variant: runs the single-category query with LIMIT and OFFSET, and counts the
        /// matching rows when loading page 1.
        /// </summary>
        public void LoadCxResult(uint pageIndex = 1)
        {
            if (selectFZFL != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ");
                sb.Append("," + selectFZFL.Row["NM"].ToString() + " as FZDM1,c.FZXX_MC as FZMC1");
                sb.Append(",CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE");
                sb.Append(",JFJE,DFJE");
                sb.Append(",CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE");
                sb.Append(" from JZ_FZZ a");
                sb.Append(",DM_QYKM b, DM_FZXX c where a.km_dm=b.KM_DM");
                sb.Append(" and a." + selectFZFL.Row["NM"].ToString() + "=c.FZXX_DM");
                // Restricts DM_FZXX to the rows whose NM equals the selected category's NM, so
                // codes from other categories cannot join in.
                sb.Append(" and c.NM='" + selectFZFL.Row["NM"].ToString() + "'");
                if (SelectFZXX != null)
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "= '" + SelectFZXX.Row["FZXX_DM"].ToString() + "'");
                }
                else if (!String.IsNullOrEmpty(StrFZXM))
                {
                    DataRow[] rs = DT_FZXX.Select("FZXX_MC='" + StrFZXM.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "'");
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到该名称对应辅助项目",
                            ParentWindow = Window
                        });
                    }
                }
                else
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + " !=''");
                }
                // The PZQJ range and ND filter are added before the count is taken, so
                // TotalRecords counts the same rows as the pages.
                sb.Append(" and PZQJ BETWEEN " + selkjqja + " and " + selkjqjb);
                if (SelectKJND != null)
                {
                    sb.Append(" and a.ND='" + SelectKJND["ND"] + "'");
                }

                // Does nothing and shows no message when no first category is selected.
                this.ShowProgressBarRequest.Raise(null);
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (sender, e) =>
                {
                    // pageIndex here is the method parameter, not the field, so only a request for
                    // page 1 refreshes the count.
                    if (pageIndex == 1)
                    {
                        string sql = sb.ToString();
                        // Reuses everything from the first "from" onward, for example "select
                        // count(1) from JZ_FZZ a,... where ...", so the count matches the page
                        // query's filters.
                        string TotalRecordSql = "select count(1) " + sql.Substring(sql.IndexOf("from"));
                        // GetFzzZs returns a value convertible to an unsigned count; it is stored
                        // through the property so the pager is notified.
                        this.TotalRecords = Convert.ToUInt32(ZtViewMgr.GetFzzZs(new Hashtable() { { "sql", TotalRecordSql } }));
                    }

                    // LIMIT and OFFSET are appended after the count SQL was copied, so the count
                    // stays unpaged.
                    sb.Append(" LIMIT " + this.pageSize);
                    // With pageSize 100 and page 3 the offset is 100 × 2 = 200, so rows 201 to 300
                    // are returned.
                    sb.Append(" OFFSET " + this.pageSize * (pageIndex - 1));
                    this.dt_ztbase = ZtViewMgr.GetFzz(new Hashtable() { { "sql", sb.ToString() } });
                    if (dt_ztbase != null)
                    {
                        this.Dv_fzz = dt_ztbase.DefaultView;
                    }
                };
                backgroundWorker.RunWorkerCompleted += (sender, e) => { this.CloseProgressBarRequest.Raise(null); };
                backgroundWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs the same filtered query as LoadCxResult without paging, then folds the result into
        /// one row per FZDM1 and KM_DM pair.
        /// </summary>
        public void LoadCxResultNew()
        {
            if (selectFZFL != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select a.KM_DM as KM_DM,b.KM_MC as KM_MC,a.PZQJ as PZQJ");
                sb.Append("," + selectFZFL.Row["NM"].ToString() + " as FZDM1,c.FZXX_MC as FZMC1");
                sb.Append(",CASE a.QCJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QCJDBZ,QCJE");
                sb.Append(",JFJE,DFJE");
                sb.Append(",CASE a.QMJDBZ WHEN 'J' THEN '借' WHEN 'D' THEN '贷' ELSE '平' END AS QMJDBZ,QMJE");
                sb.Append(" from JZ_FZZ a");
                sb.Append(",DM_QYKM b, DM_FZXX c where a.km_dm=b.KM_DM");
                sb.Append(" and a." + selectFZFL.Row["NM"].ToString() + "=c.FZXX_DM");
                // Same DM_FZXX restriction by NM as in LoadCxResult.
                sb.Append(" and c.NM='" + selectFZFL.Row["NM"].ToString() + "'");
                if (SelectFZXX != null)
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "= '" + SelectFZXX.Row["FZXX_DM"].ToString() + "'");
                }
                else if (!String.IsNullOrEmpty(StrFZXM))
                {
                    DataRow[] rs = DT_FZXX.Select("FZXX_MC='" + StrFZXM.Replace("'", "''") + "'");
                    if (rs != null && rs.Length > 0)
                    {
                        sb.Append(" and " + selectFZFL.Row["NM"].ToString() + "='" + rs[0]["FZXX_DM"].ToString() + "'");
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未找到该名称对应辅助项目",
                            ParentWindow = Window
                        });
                    }
                }
                else
                {
                    sb.Append(" and " + selectFZFL.Row["NM"].ToString() + " !=''");
                }
                sb.Append(" and PZQJ BETWEEN " + selkjqja + " and " + selkjqjb);
                if (SelectKJND != null)
                {
                    sb.Append(" and a.ND='" + SelectKJND["ND"] + "'");
                }

                // The closing handler below also reports any exception thrown while querying or
                // folding.
                this.ShowProgressBarRequest.Raise(null);
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (sender, e) => {
                    // The whole filtered result is loaded at once; the grouping is then done in
                    // memory.
                    this.dt_ztbase = ZtViewMgr.GetFzz(new Hashtable() { { "sql", sb.ToString() } });

                    if (dt_ztbase != null)
                    {
                        // Clone copies only the columns, so subdt starts empty and receives one
                        // row per group.
                        DataTable subdt = this.dt_ztbase.Clone();
                        decimal jfje = 0;
                        decimal dfje = 0;
                        for (int i = 0; i < dt_ztbase.Rows.Count; i++)
                        {
                            // A pair already present in subdt was folded when its first row was
                            // met, so later rows of that pair are skipped.
                            if (subdt.Select("FZDM1='" + dt_ztbase.Rows[i]["FZDM1"] + "' and KM_DM='" + dt_ztbase.Rows[i]["KM_DM"] + "'").Length > 0)
                                continue;
                            // Collects every row of the current pair; the row at i is always among
                            // them, so dr is never empty.
                            DataRow[] dr = this.dt_ztbase.Select("FZDM1='" + dt_ztbase.Rows[i]["FZDM1"] + "' and KM_DM='" + dt_ztbase.Rows[i]["KM_DM"] + "'");
                            // The first matching row carries the group's totals, so KM_DM, PZQJ
                            // and the QC columns come from it.
                            DataRow dr_fdrow = dr[0];
                            for (int j = 0; j < dr.Length; j++)
                            {
                                jfje += Convert.ToDecimal(dr[j]["JFJE"]);
                                dfje += Convert.ToDecimal(dr[j]["DFJE"]);
                            }

                            // Sums over the group, for example JFJE values 10, 20 and 30 give 60;
                            // this writes into the row in dt_ztbase itself, not into a copy.
                            dr_fdrow["JFJE"] = jfje;
                            dr_fdrow["DFJE"] = dfje;
                            // The QM direction and amount come from the last row Select returned
                            // for the group, not from a sum.
                            dr_fdrow["QMJDBZ"] = dr[dr.Length - 1]["QMJDBZ"];
                            dr_fdrow["QMJE"] = dr[dr.Length - 1]["QMJE"];
                            // ImportRow copies the folded row into subdt, which the duplicate
                            // check at the top of the loop then sees.
                            subdt.ImportRow(dr_fdrow);

                            // Resetting the totals here keeps each group's sums from carrying into
                            // the next group.
                            jfje = 0; dfje = 0;
                        }

                        // Only the folded table is bound; dt_ztbase keeps the full row set, with
                        // each group's first row changed.
                        this.Dv_fzz = subdt.DefaultView;
                    }
                };
                // Runs whether DoWork succeeded or threw, so the progress bar always closes.
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    this.CloseProgressBarRequest.Raise(null);
                    // A DBNull amount makes Convert.ToDecimal throw inside DoWork, and such errors
                    // arrive here as e.Error and are shown with their message.
                    if (e.Error != null)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "查询失败：" + e.Error.Message,
                            ParentWindow = this.Window
                        });
                    }
                };
                backgroundWorker.RunWorkerAsync();
            }
        }

        #endregion
    }
}
