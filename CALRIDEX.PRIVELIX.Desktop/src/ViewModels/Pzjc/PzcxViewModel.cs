/*
 * Drives a WPF voucher query screen. The user picks a year, a period range and optional date,
 * amount, filler and summary filters, and the view model turns these into a Hashtable of filter
 * keys for ZtViewMgr queries run on a BackgroundWorker. Init must run first: it checks that years
 * exist, builds the account tree in Root and starts a background ZtMgr.GetBcPzxx call.
 * LoadCxResult keeps the page in Dt_Zzxx and the unpaged set in Dt_ZzxxAll, while ClickKM puts the
 * same full result in both. Row details, select-all and the summary window work on Dt_Zzxx, and
 * export reads Dt_ZzxxAll.
 */
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using CALRIDEX.PRIVELIX.Desktop.Views.Pzjc;
using CALRIDEX.PRIVELIX.Desktop.Views.Sys;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Pzjc
{
    public class PzcxViewModel : ViewModelBase
    {

        private DataSet ds_qykm;
        private DataTable dt_qykm;
        private DataTable dt_kjnd;
        private DataRowView selectKJND;
        /// <summary>
        /// Account code filter sent as "kmdm". It starts equal to the parent code that InitQykm
        /// uses for the tree root, and CxCommand replaces it only with a non-empty parameter, so
        /// otherwise it keeps its last value.
        /// </summary>
        private string kmdm = "A0";
        //全局变量，供点击科目金额时获取科目
        private int selkjqja;
        private int selkjqjb;
        private string currentOption;
        private string pzrqs;
        private string pzrqe;
        private string tdr;
        private string pzjes;
        private string pzjee;
        private string zy;
       
        private MyDelegateCommand textBlockCommand;
        private ICommand clickCommand;
        private ICommand czCommand;
        private ICommand cxCommand;
        private ICommand scCommand;
        private ICommand checkAllCommand;
        private ICommand exportCommand;
        private DataTable dt_Zzxx;
        private DataTable dt_ZzxxAll;

        public uint PageIndex
        {
            get
            {
                return pageIndex;
            }

            set
            {
                if (value != pageIndex)
                {
                    pageIndex = value;
                    RaisePropertyChanged("PageIndex");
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
                if (value != pageSize)
                {
                    pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }

        public uint TotalPage
        {
            get
            {
                return totalPage;
            }

            set
            {
                if (value != totalPage)
                {
                    totalPage = value;
                    RaisePropertyChanged("TotalPage");
                }
            }
        }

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

        /// <summary>
        /// Write-only. Whatever is assigned here is what CxCommand runs after resetting PageIndex;
        /// if nothing is assigned, or it cannot execute, a query click resets the page and loads
        /// nothing.
        /// </summary>
        public ICommand NaviagePageCommand
        {            
            set
            {
                if (naviagePageCommand != value)
                {
                    naviagePageCommand = value;
                }
            }
        }

        public ICommand PageChangedCommand
        {
            get
            {
                if (pageChangedCommand == null)
                {
                    // Created on first access; a null page number falls back to page 1 before
                    // LoadCxResult runs.
                    pageChangedCommand = new DelegateCommand<uint?>(newPage =>
                    {
                        this.LoadCxResult(newPage ?? 1);
                    });                        
                }

                return pageChangedCommand;
            }
        }

        /// <summary>
        /// 是否全选
        /// </summary>
        public string IsCheckAll
        {
            // Kept as the strings "True" or "False" rather than a bool; CheckAllFun compares
            // against "True", so null or any other text counts as unchecked.
            get { return isCheckAll; }
            set
            {
                isCheckAll = value;
                RaisePropertyChanged("IsCheckAll");
            }
        }
        public DataView Root
        {
            get { return root; }
            set
            {
                root = value;
                RaisePropertyChanged("Root");
            }
        }
        /// <summary>
        /// Public field behind Root; assigning it directly skips the change notification that the
        /// property raises.
        /// </summary>
        public DataView root;
        public DataRowView Drv { get; set; }
        /// <summary>
        /// 授权总账信息表
        /// </summary>
        public DataTable Dt_Zzxx
        {
            get { return dt_Zzxx; }
            set
            {
                dt_Zzxx = value;
                RaisePropertyChanged("Dt_Zzxx");
            }
        }
        /// <summary>
        /// 授权总账信息表(全部数据)
        /// </summary>
        public DataTable Dt_ZzxxAll
        {
            get { return dt_ZzxxAll; }
            set
            {
                dt_ZzxxAll = value;
                RaisePropertyChanged("Dt_ZzxxAll");
            }
        }
        /// <summary>
        /// 会计年度
        /// </summary>
        public DataTable Dt_kjnd
        {
            get { return dt_kjnd; }
            // Raises no change notification, so when Init replaces the table, bindings are not
            // told.
            set { dt_kjnd = value; }
        }
        /// <summary>
        /// 科目表缓存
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
        /// Start and end accounting period, sent as "kjqjq" and "kjqjz" on every query; Init sets
        /// them to the first items of KJQJA and KJQJB.
        /// </summary>
        public int Selkjqja { get => selkjqja; set { selkjqja = value; RaisePropertyChanged("Selkjqja"); } }
        public int Selkjqjb { get => selkjqjb; set { selkjqjb = value; RaisePropertyChanged("Selkjqjb"); } }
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
        public string CurrentOption
        {
            get
            {
                return currentOption;
            }
            set
            {
                // Null assignments are ignored, so the last non-null option survives.
                if (value != null) currentOption = value;
            }
        }
        /// <summary>
        /// 凭证日期开始
        /// </summary>
        public string PZRQS
        {
            get { return pzrqs; }
            set { pzrqs = value; RaisePropertyChanged("PZRQS"); }
        }
        /// <summary>
        /// 凭证日期结束
        /// </summary>
        public string PZRQE
        {
            get { return pzrqe; }
            set { pzrqe = value; RaisePropertyChanged("PZRQE"); }
        }
        /// <summary>
        /// 凭证金额开始
        /// </summary>
        public string PZJES
        {
            get { return pzjes; }
            set { pzjes = value; RaisePropertyChanged("PZJES"); }
        }
        /// <summary>
        /// 凭证金额结束
        /// </summary>
        public string PZJEE
        {
            get { return pzjee; }
            set { pzjee = value; RaisePropertyChanged("PZJEE"); }
        }
        /// <summary>
        /// 填单人
        /// </summary>
        public string TDR
        {
            get { return tdr; }
            set { tdr = value; RaisePropertyChanged("TDR"); }
        }
        /// <summary>
        /// 摘要
        /// </summary>
        public string ZY
        {
            get { return zy; }
            set { zy = value; RaisePropertyChanged("ZY"); }
        }

        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                if (textBlockCommand == null)
                {
                    textBlockCommand = new MyDelegateCommand();
                    // Routes the command parameter to ClickKM, which queries the full result for
                    // that account code.
                    textBlockCommand.ExecuteAction = this.ClickKM;
                }
                return textBlockCommand;
            }
        }
        /// <summary>
        /// 双击查看凭证明细事件
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                {
                    clickCommand = new DelegateCommand<object>(this.Click);
                }
                return clickCommand;
            }
        }
        /// <summary>
        /// 重置
        /// </summary>
        public ICommand CzCommand
        {
            get
            {
                if (czCommand == null)
                {
                    czCommand = new DelegateCommand(this.CzClick);
                }
                return czCommand;
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    // Does not query directly: it stores a non-empty account code, resets
                    // PageIndex and then runs whatever command is held in naviagePageCommand.
                    this.cxCommand = new DelegateCommand<string>(str =>
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            kmdm = str;
                        }

                        // Moves every new search back to the first page; LoadCxResult only
                        // refreshes TotalRecords when called for page 1.
                        this.PageIndex = 1;

                        if (this.naviagePageCommand != null
                            && this.naviagePageCommand.CanExecute(null))
                        {
                            this.naviagePageCommand.Execute(null);
                        }
                    });
                }
                return cxCommand;
            }
        }
        /// <summary>
        /// 生成凭证汇总表
        /// </summary>
        public ICommand ScCommand
        {
            get
            {
                if (scCommand == null)
                {
                    scCommand = new DelegateCommand(this.ScCcbClickFun);
                }
                return scCommand;
            }
        }
        /// <summary>
        /// 全选
        /// </summary>
        public ICommand CheckAllCommand
        {
            get
            {
                if (checkAllCommand == null)
                {
                    checkAllCommand = new DelegateCommand(this.CheckAllFun);
                }
                return checkAllCommand;
            }
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                if (exportCommand == null)
                {
                    exportCommand = new DelegateCommand(this.ExportExcel);
                }
                return exportCommand;
            }
        }

        private void ExportExcel()
        {
            // Reads the unpaged table, so the export covers all matching rows, not just the page
            // on screen; with nothing loaded it shows a message and stops.
            if (dt_ZzxxAll == null || dt_ZzxxAll.Rows.Count == 0)
            {
                this.ShowDialogRequest.Raise(
                    new MessageBoxNotification() { Content = "没有要导出的数据！", ParentWindow = this.Window });
                return;
            }

            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            // The default name is the project name, a fixed label and the current time in
            // yyyyMMddhhmmss.
            sfd.FileName = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.XMMC+"_序时账_"+ System.DateTime.Now.ToString("yyyyMMddhhmmss");
            sfd.RestoreDirectory = true;
            sfd.Filter = "Excel文件|*.xls";
            
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Works on a copy so that removing and renaming columns leaves the bound table
                // alone; Columns.Remove throws ArgumentException if a listed column is absent, so
                // these names must match what GetXszJcxx returns.
                DataTable dt = this.dt_ZzxxAll.Copy();
                //移除某些列
                dt.Columns.Remove("IsCheck");
                dt.Columns.Remove("PZXH");
                dt.Columns.Remove("PZQJ");
                dt.Columns.Remove("FJS");
                dt.Columns.Remove("HL");
                dt.Columns.Remove("JFSL");
                dt.Columns.Remove("DFSL");
                dt.Columns.Remove("DFKM");
                dt.Columns.Remove("KM_DM");

                // Renaming gives the spreadsheet display headers; columns that are neither removed
                // nor renamed keep their query names.
                dt.Columns["PZFSRQ"].ColumnName = "凭证发生日期";
                dt.Columns["PZZL"].ColumnName = "方向";
                dt.Columns["KM_MC"].ColumnName = "科目名称";
                dt.Columns["PZZH"].ColumnName = "凭证字号";
                dt.Columns["ZY"].ColumnName = "摘要";
                dt.Columns["JFJE"].ColumnName = "借方";
                dt.Columns["DFJE"].ColumnName = "贷方";
                dt.Columns["HBZL"].ColumnName = "货币种类";
                dt.Columns["TDR"].ColumnName = "填单人";
                // The success message follows only if ExcelHelper.Export returns; an exception it
                // throws leaves this method before the message.
                ExcelHelper.Export(dt, sfd.FileName);

                this.ShowDialogRequest.Raise(
                    new MessageBoxNotification() { Content = "数据导出成功！", ParentWindow = this.Window });
            }
        }

        public PzcxViewModel() { }
        /// <summary>
        /// Backing collections for KJQJA and KJQJB, filled by InitKjqj.
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        private string isCheckAll;
        private ICommand pageChangedCommand;
        private ICommand naviagePageCommand;

        private uint pageIndex;
        /// <summary>
        /// Rows per page, used as the "lmt" limit and in the "oft" offset in LoadCxResult.
        /// </summary>
        private uint pageSize = 100;
        private uint totalPage;
        private uint totalRecords;
        private uint cpageIndex;

        public override void Init()
        {
            base.Init();
            InitKjnd();
            InitKjqj();
            // The year table from InitKjnd serves only as this emptiness check; when it is null or
            // empty, Init warns and returns before Root, the periods and SelectKJND are set.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                this.ShowDialogRequest.Raise(
                    new MessageBoxNotification() { Content = "请先进行账套数据导入", ParentWindow = this.Window });
                return;
            }
            // Takes the first four characters of QSRQ_Q as text and parses them as the year, so
            // text beginning "2021" gives 2021; non-digit characters make int.Parse throw.
            int nd = int.Parse(CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            // Replaces the year table with one row holding that year, so the year selection offers
            // only the project year.
            DataTable del = new DataTable();
            del.Columns.Add("ND");
            DataRow delro = del.NewRow();
            delro["ND"] = nd;
            del.Rows.Add(delro);
            Dt_kjnd = del;

            // A KeyNotFoundException from the first call leads to one retry; a second one
            // propagates out of Init.
            try
            {
                this.InitQykm(nd.ToString());
            }
            catch (KeyNotFoundException)
            {
                this.InitQykm(nd.ToString());
            }

            // The progress bar stays up until the GetBcPzxx worker finishes; Init itself returns
            // before then.
            this.ShowProgressBarRequest.Raise(null);

            var bwLoadKmfzhs = new BackgroundWorker();
            bwLoadKmfzhs.DoWork += (sender, e) =>
            {
                ZtMgr.GetBcPzxx();
            };
           bwLoadKmfzhs.RunWorkerCompleted += (sender, e) => { this.CloseProgressBarRequest.Raise(null); };
          bwLoadKmfzhs.RunWorkerAsync();

            //默认会计期间从第一期到第12期
            Selkjqja = kjqja.FirstOrDefault();
            // kjqja starts at 1 and kjqjb at 12, so the default range is periods 1 through 12;
            // FirstOrDefault gives 0 only if the collections are empty.
            Selkjqjb = kjqjb.FirstOrDefault();
            // Must be set before any query, because ClickKM and LoadCxResult read selectKJND.Row
            // without a null check.
            SelectKJND = dt_kjnd.DefaultView[0];
        }
        private void InitQykm(String nd)
        {
            // Loads the account table for the year; table 0 must contain the KM_DM and SJ_KM_DM
            // columns used below.
            ds_qykm = ZtViewMgr.GetDtQykm(nd,"006");
            dt_qykm = ds_qykm.Tables[0];
            // Links each account's KM_DM to the SJ_KM_DM of its children under the name "Parents".
            // Passing false adds no constraints, so rows whose parent code is missing can stay in
            // the table.
            ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            Root = new DataView(dt_qykm);
            // Shows only top-level accounts, those whose parent code is 'A0'; deeper levels are
            // reached through the "Parents" relation.
            Root.RowFilter = "[SJ_KM_DM]='A0'";
        }
        /// <summary>
        /// 初始化会计年度
        /// </summary>
        private void InitKjnd()
        {
            //初始化会计年度
            dt_kjnd=ZtViewMgr.GetKJND();
        }
        //初始化会计期间
        private void InitKjqj()
        {
            //会计期间每月从前到后
            for (int i = 1; i <= 12; i++)
            {
                // Fills kjqja ascending and kjqjb descending in one pass: i = 1 adds 1 and 12, and
                // i = 12 adds 12 and 1.
                kjqja.Add(i);
                //会计期间每月从后到前
                kjqjb.Add(13-i);
            }
        }

        public void ClickKM(object parameter)
        {
            // A non-string or empty parameter adds no "kmdm" key, so the query is not limited to
            // an account. The keys otherwise match LoadCxResult, except that there are no paging
            // keys.
            string pa = parameter as string;
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(pa))
            {
                hs.Add("kmdm", pa);
            }
            // An empty year value leaves out the "kjnd" key; a null selectKJND throws here.
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());
            }

            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);
            if (!string.IsNullOrEmpty(pzrqs))
            {
                // Dates are parsed on the calling thread and normalized to yyyy-MM-dd; unparsable
                // text throws FormatException before the worker starts. An empty date sends an
                // empty string rather than leaving out the key.
                hs.Add("pzrqs", DateTime.Parse(pzrqs).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqs", string.Empty);
            }
            if (!string.IsNullOrEmpty(pzrqe))
            {
                hs.Add("pzrqe", DateTime.Parse(pzrqe).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqe", string.Empty);
            }
            // Amounts, filler and summary go through as raw text, possibly null.
            hs.Add("pzjes", pzjes);
            hs.Add("pzjee", pzjee);
            hs.Add("tdr", tdr);
            hs.Add("zy", zy);

            ShowProgressBarRequest.Raise(null);

            BackgroundWorker bw = new BackgroundWorker();            

            bw.DoWork += (sender, e) => 
                        {
                            // Both properties end up pointing at the same DataTable, so the grid
                            // shows the whole result without paging and export sees exactly those
                            // rows; the setters run on the worker thread.
                            Dt_Zzxx = ZtViewMgr.GetXszJcxx(hs);
                            Dt_ZzxxAll = Dt_Zzxx;
                        };
            bw.RunWorkerCompleted += (sender, e) =>{ CloseProgressBarRequest.Raise(null);};
           
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 点击DataGrid行显示凭证明细
        /// </summary>
        public void Click(object parm)
        {
            string result = parm?.ToString();
            // A null parameter or "-1" opens nothing.
            if (result == null || result.Equals("-1")) return;
            // Builds a filter expression from the parameter text, so it must be a value the
            // DataTable expression parser accepts; indexing [0] throws when no row matches.
            DataRow row = dt_Zzxx.Select("pzxh=" + result)[0];
            string pzh = row["PZZH"].ToString();
            string pzjzrq = row["PZFSRQ"].ToString();
            // Opens the voucher window modally with the voucher number and the date string taken
            // from the selected row.
            WindowOption option = new WindowOption
            {
                ID = "PzView",
                IsModalWindow = true,
                ParentWindow = Window,
                Content = new Hashtable { { "pzh", pzh }, { "pzfsrq", pzjzrq } }
            };
            
            ShowWindowRequest.Raise(option);
        }
        public void CzClick()
        {
            // Clears only the text filters; the year, the period range and kmdm keep their values,
            // and no query is rerun.
            PZRQS = string.Empty;
            PZRQE = string.Empty;
            TDR = string.Empty;
            PZJES = string.Empty;
            PZJEE = string.Empty;
            ZY = string.Empty;
        }
        /// <summary>
        /// 生成汇总
        /// </summary>
        public void ScCcbClickFun()
        {
            if (dt_Zzxx != null)
            {
                // Copies Dt_Zzxx, which after LoadCxResult holds only the current page, and
                // filters it to checked rows; the copy keeps the summary window apart from later
                // grid changes.
                DataTable dtres = dt_Zzxx.Copy();
                dtres.DefaultView.RowFilter = "IsCheck=True";
                WindowOption option = new WindowOption
                {
                    ID = "PzjcView",
                    IsModalWindow = true,
                    Content = dtres.DefaultView,
                    ParentWindow = Window
                };
                ShowWindowRequest.Raise(option);
            }
            else
            {
                // Without results, the summary window still opens, with null content.
                WindowOption option = new WindowOption
                {
                    ID = "PzjcView",
                    IsModalWindow = true,
                    Content = null,
                    ParentWindow = Window
                };
                ShowWindowRequest.Raise(option);
            }
        }
        /// <summary>
        /// 全选事件
        /// </summary>
        private void CheckAllFun()
        {
            // Toggles all rows in the table held in dt_Zzxx; since IsCheckAll starts null, the
            // first call checks every row. A null table throws.
            if ("True".Equals(IsCheckAll))
            {
                foreach (DataRow item in dt_Zzxx.Rows)
                {
                    item["IsCheck"] = "False";
                }
                IsCheckAll = "False";
            }
            else
            {
                foreach (DataRow item in dt_Zzxx.Rows)
                {
                    item["IsCheck"] = "True";
                }
                IsCheckAll = "True";
            }
            // Reassigns the same table so that the property raises its change notification and
            // bindings refresh the check boxes.
            Dt_Zzxx = dt_Zzxx;
        }
        /// <summary>
        /// 查询按钮事件
        /// </summary>
        public void LoadCxResult(uint pageIndex = 1)
        {
            // Returns silently when Init did not get past its year check.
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
            if (!string.IsNullOrEmpty(pzrqs))
            {
                hs.Add("pzrqs", DateTime.Parse(pzrqs).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqs", string.Empty);
            }
            if (!string.IsNullOrEmpty(pzrqe))
            {
                hs.Add("pzrqe", DateTime.Parse(pzrqe).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqe", string.Empty);
            }
            hs.Add("pzjes", pzjes);
            hs.Add("pzjee", pzjee);
            hs.Add("tdr", tdr);
            hs.Add("zy", zy);

            ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
           
            bw.DoWork += (send, e) =>
            {
                // The count is fetched only for page 1, so TotalRecords keeps the earlier count
                // while the user pages; this pageIndex is the parameter, not the field.
                if (pageIndex == 1)
                {
                    this.TotalRecords = Convert.ToUInt32(ZtViewMgr.GetXszJcxxCount(hs));
                }               

                // The full query fills the dt_ZzxxAll field directly, without notification; the
                // same Hashtable then gets the paging keys for the second query.
                dt_ZzxxAll = ZtViewMgr.GetXszJcxx(hs);

                hs.Add("lmt", this.pageSize);
                // With pageSize 100 and pageIndex 3, "lmt" is 100 and "oft" is 200, so the page
                // holds rows 201 to 300 in query order.
                hs.Add("oft", this.pageSize*(pageIndex - 1));
                Dt_Zzxx = ZtViewMgr.GetXszJcxx(hs);
            };

            // Closes the progress bar whether the work finished or threw, because BackgroundWorker
            // passes DoWork exceptions to this handler in e.Error instead of rethrowing.
            bw.RunWorkerCompleted += (sender, e) => { CloseProgressBarRequest.Raise(null); };
            bw.RunWorkerAsync();
        }
    }
}
