/*
 * Drives a ledger view over auxiliary accounting items. Init loads the accounting-method tree, the
 * year list, the period lists, the auxiliary categories and the query-column captions, then
 * narrows the year list to the year of the current project's start date. ClickKM loads a detail
 * table into dt_ztbase and shows it through Dv_fzz. SelectedFZFL and SelectedFZXM record the
 * category and item that the next query matches, and CxClick combines them with a chosen column
 * and condition into a RowFilter on that same table. CzClick clears those choices, and ClickPZ
 * opens the voucher of the selected row in a modal window. CxClick depends on ClickKM having run
 * first, because only ClickKM fills dt_ztbase.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using System.Text;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System.Collections.ObjectModel;
using System.Data;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;

using CALRIDEX.PRIRORIO.WPF.MVVM;

using CALRIDEX.PRIVELIX.Desktop;
using CALRIDEX.PRIVELIX.Desktop.Views.ZtView;



namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class FzzViewModel : ViewModelBase
    {
        private DataSet ds_qykm;
        private DataTable dt_qykm;
        private MyDelegateCommand textBlockCommand;

        /// <summary>
        /// Column captions offered for the query condition, filled by InitCXX. CxClick matches
        /// SelCXX against these exact strings in both of its switch blocks to pick the filtered
        /// column, so renaming a caption here requires the same change in both switches.
        /// </summary>
        public ObservableCollection<string> CXX { get; set; }

        private string cxtj;
        /// <summary>
        /// Free-text condition typed by the user: either a bare value or an operator followed by
        /// '=' and a value, such as '&gt;=100'. CxClick may rewrite this text in place by
        /// prepending '='.
        /// </summary>
        public string CXTJ
        {
            get { return cxtj; }
            set
            {
                cxtj = value;
                RaisePropertyChanged("CXTJ");
            }
        }

        /// <summary>
        /// Tree source for the accounting methods. InitHsfs points it at the rows whose parent code
        /// is 'Root'.
        /// </summary>
        public DataView Root
        {
            get { return fzflroot; }
            private set
            {
                fzflroot = value;
                RaisePropertyChanged("Root");
            }
        }
        /// <summary>
        /// 核算方式的明细数据集
        /// </summary>
        private DataSet ds_hsfs;
        /// <summary>
        /// 核算方式的明细数据表
        /// </summary>
        private DataTable dt_hsfs;
        private MyDelegateCommand hsfsClickCommand;

        /// <summary>
        /// Year table. Init first fills it from ZtViewMgr.GetKJND only to check that data exists,
        /// then replaces it with a one-row table holding the project start year.
        /// </summary>
        private DataTable dt_kjnd;
        private DataRowView selectKJND;


        /// <summary>
        /// Top-level items of the selected category, rebuilt by SelectedFZFL each time the category
        /// changes.
        /// </summary>
        public DataView Root_FZXM
        {
            get { return root_fzxm; }
            set
            {
                root_fzxm = value;
                RaisePropertyChanged("Root_FZXM");
            }
        }




        /// <summary>
        /// Row picked in the detail grid. ClickPZ reads its voucher columns and requires it to be
        /// non-null.
        /// </summary>
        public DataRowView Drv { get; set; }

        private DataTable dt_Zzxx;
        /// <summary>
        /// Detail table loaded by ClickKM. CxClick filters its DefaultView, and a null value means
        /// no accounting method has been clicked yet.
        /// </summary>
        private DataTable dt_ztbase;

        public DataTable Dt_Zzxx
        {
            get { return dt_Zzxx; }
            set { dt_Zzxx = value; RaisePropertyChanged("Dt_Zzxx"); }
        }

        /// <summary>
        /// Grid source. After ClickKM or a successful CxClick it is dt_ztbase.DefaultView, so the
        /// RowFilter set by CxClick is what the grid shows.
        /// </summary>
        public DataView Dv_fzz
        {
            get { return dv_fzz; }
            set { dv_fzz = value; RaisePropertyChanged("Dv_fzz"); }
        }


        /// <summary>
        /// Unlike most properties here, this setter raises no PropertyChanged.
        /// </summary>
        public DataTable Dt_kjnd
        {
            get { return dt_kjnd; }
            set
            {
                dt_kjnd = value;
            }
        }
        /// <summary>
        /// Selected start and end periods. Init sets them to the first entries of kjqja and kjqjb,
        /// which are 1 and 12.
        /// </summary>
        private int selkjqja;
        private int selkjqjb;
        /// <summary>
        /// 选择的会计起止
        /// </summary>
        public int Selkjqja
        {
            get { return selkjqja; }
            set
            {
                selkjqja = value;
                RaisePropertyChanged("Selkjqja");
            }
        }
        /// <summary>
        /// 选择的会计起止
        /// </summary>
        public int Selkjqjb
        {
            get { return selkjqjb; }
            set
            {
                selkjqjb = value;
                RaisePropertyChanged("Selkjqjb");
            }
        }

        /// <summary>
        /// 可选的会计期间起止
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        /// <summary>
        /// InitKjqj fills kjqja ascending from 1 to 12 and kjqjb descending from 12 to 1, so the
        /// first item of each gives the full-year range 1–12 as the default.
        /// </summary>
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        public ObservableCollection<int> KJQJA
        {
            get { return kjqja; }
            set
            {
                kjqja = value;
            }
        }
        /// <summary>
        /// 可选的会计期间起止
        /// </summary>
        public ObservableCollection<int> KJQJB
        {
            get { return kjqjb; }
            set
            {
                kjqjb = value;
            }
        }
        /// <summary>
        /// 基本信息
        /// </summary>
        public DataTable dt_jcxx { get; set; }

        public DataRowView SelectKJND
        {
            get { return selectKJND; }
            set
            {
                selectKJND = value;
                RaisePropertyChanged("SelectKJND");
            }
        }
        /// <summary>
        /// Selected category row. CxClick reads its NM column as the name of the column to match,
        /// and its FZFL_DM column as the default code prefix.
        /// </summary>
        private DataRowView selectFZFL;

        public DataRowView SelectFZFL
        {
            get { return selectFZFL; }
            set
            {
                selectFZFL = value;
                RaisePropertyChanged("SelectFZFL");
            }
        }
        /// <summary>
        /// Category list from ZtViewMgr.GetFZFL, assigned once in Init. The setter raises no change
        /// notification.
        /// </summary>
        private DataTable dt_fzfl;

        public DataTable DT_FZFL
        {
            get { return dt_fzfl; }
            set { dt_fzfl = value; }
        }
        private ICommand fzflSelectedCommand;

        /// <summary>
        /// 点击科目文字链接命令
        /// </summary>
        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                // Each command is created on first read and cached, so every binding to the
                // property shares one instance. This one passes its parameter to ClickKM.
                if (textBlockCommand == null)
                {
                    textBlockCommand = new MyDelegateCommand();
                    textBlockCommand.ExecuteAction = ClickKM;
                }
                return textBlockCommand;
            }
        }

        /// <summary>
        /// 辅助项目选择命令
        /// </summary>
        public MyDelegateCommand FzxmSelectedCommand
        {
            get
            {
                if (fzxmSelectedCommand == null)
                {
                    fzxmSelectedCommand = new MyDelegateCommand();
                    fzxmSelectedCommand.ExecuteAction = SelectedFZXM;
                }
                return fzxmSelectedCommand;
            }
        }

        /// <summary>
        /// Parameterless command. SelectedFZFL reads the category from SelectFZFL rather than from
        /// an argument, so the binding must update SelectFZFL before this command fires.
        /// </summary>
        public ICommand FzflSelectedCommand
        {
            get
            {
                if (fzflSelectedCommand == null)
                    fzflSelectedCommand = new DelegateCommand(SelectedFZFL);
                return fzflSelectedCommand;
            }
        }

        private DataSet ds_fzxm;
        private DataTable dt_fzxm;
        private DataView dv_fzz;
        private DataView fzflroot;
        private DataView root_fzxm;
        private MyDelegateCommand fzxmSelectedCommand;

        public DataTable DT_FZXM
        {
            get { return dt_fzxm; }
            set { dt_fzxm = value; }
        }
        private ICommand fzxmSelectionChangedCommand;

        /// <summary>
        /// Display name of the chosen item, looked up by SelectedFZXM. CxClick filters by the code
        /// in selFzxmdm, not by this text.
        /// </summary>
        private string strFZXM;

        public string StrFZXM
        {
            get { return strFZXM; }
            set
            {
                strFZXM = value;
                RaisePropertyChanged("StrFZXM");
            }
        }
        private ICommand clickPZCommand;
        private ICommand czCommand;
        private ICommand cxCommand;

        public ICommand ClickPZCommand
        {
            get
            {
                if (clickPZCommand == null)
                    clickPZCommand = new DelegateCommand(ClickPZ);
                return clickPZCommand;
            }
        }
        public ICommand CzCommand
        {
            get
            {
                if (czCommand == null)
                {
                    czCommand = new DelegateCommand(CzClick);
                }
                return czCommand;
            }
        }
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    cxCommand = new DelegateCommand(CxClick);
                }
                return cxCommand;
            }
        }
        /// <summary>
        /// Code of the chosen item, set by SelectedFZXM and cleared by CzClick. When it is
        /// non-empty, CxClick uses it instead of the category code as the LIKE prefix.
        /// </summary>
        private string selFzxmdm;

        public ICommand FZXMSelectionChangedCommand
        {
            get
            {
                if (fzxmSelectionChangedCommand == null)
                    fzxmSelectionChangedCommand = new DelegateCommand(FZXMChanged);
                return fzxmSelectionChangedCommand;
            }
        }

        public override void Init()
        {
            base.Init();
            // These loaders run before the year check, so the trees, period lists and query
            // captions are filled even when Init returns early with the import prompt.
            InitHsfs();
            InitKjnd();
            InitKjqj();
            InitFZFL();
            InitCXX();
            // An empty year table means no ledger data has been imported. The user is told so, and
            // the year and period defaults below are left unset.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先进行账套数据导入", ParentWindow = this.Window });
                return;
            }
            // Takes the first four characters of the project start date's string form as the year;
            // int.Parse throws if those characters are not digits. The year list is then replaced
            // by a single-row table with an ND column holding that year, so this view offers only
            // the project start year.
            int year = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            DataTable newTable = new DataTable();
            newTable.Columns.Add("ND");
            DataRow row = newTable.NewRow();
            row["ND"] = year;
            newTable.Rows.Add(row);
            Dt_kjnd = newTable;
            // SelectKJND comes from the new one-row table, so it always holds the project start
            // year.
            SelectKJND = dt_kjnd.DefaultView[0];
            // FirstOrDefault yields 1 and 12 here, because InitKjqj filled both lists earlier in
            // Init.
            Selkjqja = kjqja.FirstOrDefault<int>();
            Selkjqjb = kjqjb.FirstOrDefault<int>();
            Application.BLL.ZtManager.ZtMgr.GetBcPzxx();
        }

        /// <summary>
        /// Builds a subject tree. The relation links each KM_DM to the rows whose SJ_KM_DM matches
        /// it, and the view shows only rows whose parent code is 'Root'. The false argument creates
        /// no constraints, so duplicate codes or missing parents don't throw.
        /// </summary>
        private void InitQykm()
        {
            ds_qykm = ZtViewMgr.GetDtQykm("2009", "006");
            dt_qykm = ds_qykm.Tables[0];
            ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            Root = new DataView(dt_qykm);
            Root.RowFilter = "[SJ_KM_DM]='Root'";
        }
        /// <summary>
        /// Same tree pattern over auxiliary items, loaded by GetFZXM with a null category code.
        /// FZXX_DM is tied to SJ_FZXX_DM with no constraints, and Root ends up showing this tree
        /// rather than the subject tree.
        /// </summary>
        private void InitHsfs()
        {
            ds_hsfs = ZtViewMgr.GetFZXM(null);
            dt_hsfs = ds_hsfs.Tables[0];
            ds_hsfs.Relations.Add("Parents", dt_hsfs.Columns["FZXX_DM"], dt_hsfs.Columns["SJ_FZXX_DM"], false);
            Root = new DataView(dt_hsfs);
            Root.RowFilter = "[SJ_FZXX_DM]='Root'";
        }
        private void InitKjnd()
        {
            dt_kjnd = ZtViewMgr.GetKJND();
        }
        private void InitKjqj()
        {
            // At i = 1 kjqja gets 1 and kjqjb gets 12; at i = 12 they get 12 and 1.
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                kjqjb.Add(13 - i);
            }
        }
        private void InitFZFL()
        {
            DT_FZFL = ZtViewMgr.GetFZFL();
        }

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
            CXX = cxx;
        }

        /// <summary>
        /// 点击科目
        /// </summary>
        /// <param name="parameter"></param>
        public void ClickKM(object parameter)
        {
            // The parameter is an '@'-joined triple. For 'a@b@c', nm is a, fzxmdm is b and fzxxjc
            // is c. An empty part is left out of the table, so 'a@@c' sends only nm and fzxxjc.
            string nmdm = parameter as string;
            Hashtable paraHa = new Hashtable();
            string[] paraTemp = nmdm.Split('@');
            if (paraTemp[0] != null && !string.IsNullOrEmpty(paraTemp[0]))
            {
                paraHa.Add("nm", paraTemp[0]);
            }
            if (paraTemp[1] != null && !string.IsNullOrEmpty(paraTemp[1]))
            {
                paraHa.Add("fzxmdm", paraTemp[1]);
            }
            if (paraTemp[2] != null && !string.IsNullOrEmpty(paraTemp[2]))
            {
                paraHa.Add("fzxxjc", paraTemp[2]);
            }

            // The loaded table becomes dt_ztbase and is shown unfiltered. CzClick then clears the
            // category, item, column and condition, so a following CxClick doesn't reuse choices
            // made against the previous table.
            dt_ztbase = ZtViewMgr.GetFzzJcxx(paraHa);
            Dv_fzz = dt_ztbase.DefaultView;
            CzClick();
        }

        /// <summary>
        /// Loads the items of the category in SelectFZFL and shows the top level, here the rows
        /// with SJ_FZXX_DM equal to '0' rather than the 'Root' used by InitHsfs. Does nothing when
        /// no category is selected. As in the other trees, the relation is added without
        /// constraints.
        /// </summary>
        public void SelectedFZFL()
        {
            DataRowView temp = selectFZFL;
            if (temp != null)
            {
                string fzfldm = temp.Row["FZFL_DM"].ToString();
                ds_fzxm = ZtViewMgr.GetFZXM(fzfldm);
                dt_fzxm = ds_fzxm.Tables[0];
                ds_fzxm.Relations.Add("Parents", dt_fzxm.Columns["FZXX_DM"], dt_fzxm.Columns["SJ_FZXX_DM"], false);
                Root_FZXM = new DataView(dt_fzxm);
                Root_FZXM.RowFilter = "[SJ_FZXX_DM]='0'";

            }
        }
        /// <summary>
        /// 辅助项目选择
        /// </summary>
        /// <param name="parameter"></param>
        public void SelectedFZXM(object parameter)
        {
            // Stores the chosen code for CxClick and shows its name. An empty or non-string
            // parameter leaves StrFZXM unchanged, but still overwrites selFzxmdm with that empty
            // or null value, which CxClick treats as no item chosen.
            selFzxmdm = parameter as string;
            if (!string.IsNullOrEmpty(selFzxmdm))
            {
                DataRow[] dr = dt_fzxm.Select("FZXX_DM='" + selFzxmdm + "'");
                StrFZXM = dr[0]["FZXX_MC"].ToString();
            }
        }

        public void ClickPZ()
        {
            // Drv is read without a null check, so a grid row must be selected first.
            DataRowView drv = Drv;
            string pzxh = drv.Row["PZXH"].ToString();
            string pzzh = drv.Row["PZZH"].ToString();
            string pzfsrq = drv.Row["PZFSRQ"].ToString();
            // An empty voucher word-number means no single voucher is chosen.
            if (string.IsNullOrEmpty(pzzh))
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请选择具体凭证", ParentWindow = this.Window });
                return;
            }
            // Opens the voucher view modally, passing the voucher word-number as 'pzh' and the
            // voucher date as 'pzfsrq'.
            ShowWindowRequest.Raise(new WindowOption()
            {
                ID = "PzView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable() { { "pzh", pzzh }, { "pzfsrq", pzfsrq } }
            });
        }
        private void FZXMChanged()
        {
            // Returns the item list selection to its first entry.
            SelFZXMIndex = 0;
        }

        private int selFZXMIndex;
        public int SelFZXMIndex
        {
            get { return selFZXMIndex; }
            set
            {
                selFZXMIndex = value;
                RaisePropertyChanged("SelFZXMIndex");
            }
        }
        private string selCXX;

        public string SelCXX
        {
            get { return selCXX; }
            set
            {
                selCXX = value;
                RaisePropertyChanged("SelCXX");
            }
        }

        public void CzClick()
        {
            // Clearing SelectFZFL drops the category clause from the next CxClick, and clearing
            // selFzxmdm here, not only StrFZXM, is what drops the item prefix. The grid keeps its
            // current RowFilter until CxClick runs again.
            SelectFZFL = null;
            StrFZXM = string.Empty;
            selFzxmdm = string.Empty;
            SelCXX = string.Empty;
            CXTJ = string.Empty;
        }

        public void CxClick()
        {
            // Only ClickKM fills dt_ztbase, so the query needs an accounting method clicked first.
            if (dt_ztbase == null)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先选择核算方式", ParentWindow = this.Window });
                return;
            }
            // The filter uses DataView RowFilter syntax. With a category, it starts with a LIKE
            // prefix match on the column named by NM and adds ' and …' for a condition. Without a
            // category, it is the condition alone or empty, and an empty filter shows every row.
            StringBuilder strB = new StringBuilder();
            if (selectFZFL != null)
            {
                if (selFzxmdm != null && !string.IsNullOrEmpty(selFzxmdm))
                {
                    // If NM holds a column name C and the item code is 01, the filter begins "C
                    // like '01%'", matching that item and any codes that extend it.
                    strB.Append(selectFZFL.Row["NM"].ToString() + " like '" + selFzxmdm + "%'");
                }
                else
                {
                    strB.Append(selectFZFL.Row["NM"].ToString() + " like '" + selectFZFL.Row["FZFL_DM"].ToString() + "%'");
                }
                if (!string.IsNullOrEmpty(selCXX) && !string .IsNullOrEmpty (CXTJ))
                {
                    // 只有一个判断符号
                    if (!CXTJ.Contains('='))
                    {
                        // A bare value gets '=' prepended, so '100' becomes '=100' and splits into
                        // '' and '100'. The rewritten text is stored back through CXTJ, so it also
                        // shows in the bound field.
                        CXTJ = CXTJ.Insert(0, "=");
                    }
                    // Only the first two split parts are used: '>=100' gives '>' and '100'. Each
                    // single quote in the value is doubled so the value stays inside its quoted
                    // RowFilter literal.
                    string[] cxpz = CXTJ.Split('=');
                    cxpz[1] = cxpz[1].Replace("'", "''");
                    switch (selCXX)
                    {
                        case "日期":
                            strB.Append( " and PZFSRQ='" + cxpz[1] + "'");
                            break;
                        case "凭证字号":
                            strB.Append( " and PZZH='" + cxpz[1] + "'");
                            break;
                        case "科目名称":
                            strB.Append( " and KM_MC='" + cxpz[1] + "'");
                            break;
                        case "方向":
                            strB.Append( " and JDFX='" + cxpz[1] + "'");
                            break;
                        case "摘要":
                            strB.Append( " and ZY like '%" + cxpz[1] + "%'");
                            break;
                        case "借方金额":
                            // Only the two amount columns use the operator part: '>=100' yields
                            // "JFJE>='100'" and a bare '100' yields "JFJE='100'". The other
                            // columns always test equality, or containment for ZY, and ignore any
                            // operator.
                            strB.Append( " and JFJE" + cxpz[0] + "='" + cxpz[1] + "'");
                            break;
                        case "贷方金额":
                            strB.Append( " and DFJE" + cxpz[0] + "='" + cxpz[1] + "'");
                            break;
                        case "对方科目":
                            strB.Append( " and DFKM='" + cxpz[1] + "'");
                            break;
                    }
                }
            }
            else
            {
                // Same column switch as above, without the leading ' and ' because no category
                // clause comes before it.
                if (!string.IsNullOrEmpty(selCXX) && !string.IsNullOrEmpty(CXTJ))
                {
                    if (!CXTJ.Contains('='))
                    {
                        CXTJ = CXTJ.Insert(0, "=");
                    }
                    string[] cxpz = CXTJ.Split('=');
                    cxpz[1] = cxpz[1].Replace("'", "''");
                    switch (selCXX)
                    {
                        case "日期":
                            strB.Append("PZFSRQ='" + cxpz[1] + "'");
                            break;
                        case "凭证字号":
                            strB.Append("PZZH='" + cxpz[1] + "'");
                            break;
                        case "科目名称":
                            strB.Append("KM_MC='" + cxpz[1] + "'");
                            break;
                        case "方向":
                            strB.Append("JDFX='" + cxpz[1] + "'");
                            break;
                        case "摘要":
                            strB.Append("ZY like '%" + cxpz[1] + "%'");
                            break;
                        case "借方金额":
                            strB.Append("JFJE" + cxpz[0] + "='" + cxpz[1] + "'");
                            break;
                        case "贷方金额":
                            strB.Append("DFJE" + cxpz[0] + "='" + cxpz[1] + "'");
                            break;
                        case "对方科目":
                            strB.Append("DFKM='" + cxpz[1] + "'");
                            break;
                    }
                }
            }
            try
            {
                // RowFilter parses the expression when it is assigned and throws on bad syntax;
                // for example, an operator part '<>' gives "JFJE<>='100'". The catch shows a
                // message and returns before Dv_fzz is reassigned.
                dt_ztbase.DefaultView.RowFilter = strB.ToString();
            }
            catch (Exception)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "查询条件格式不正确", ParentWindow = this.Window });
                return;
            }
            // Reassigned so PropertyChanged fires for Dv_fzz after the filter changes.
            Dv_fzz = dt_ztbase.DefaultView;
        }
    }
}
