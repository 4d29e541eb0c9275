/*
 * Manages the citations attached to one citation code: a table of cited regulations, a table of
 * cited electronic documents and a note, loaded from and saved through YyyjMgr as a single unit. A
 * regulation-library tab searches FGKCXMgr page by page. It renders a chosen regulation as a
 * complete HTML string in FGContent, and cited regulation rows go through the same renderer. A
 * third tab loads a document tree from DzzlMgr on first visit, lets checked files be appended to
 * the document citations, and opens files under a local workspace root. Init must run first: it
 * sets stryybm, loads the citations, fills the search types and resolves localroot.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.FGK;
using CALRIDEX.PRIVELIX.Application.BLL.Yyyj;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using CALRIDEX.PRIVELIX.Application.BLL.FileManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Yyyj
{
    /// <summary>
    /// All three tabs share one instance. The two citation tables are edited in memory and
    /// persisted only when SaveYyyjFun or a confirmed delete sends both tables and the note
    /// together.
    /// </summary>
    public class YyyjViewModel : ViewModelBase
    {
        #region 通用方法
        //主选项卡
        private int tabSelectedIndex;
        /// <summary>
        /// Index 0 is the citation list, 1 the regulation search and 2 the electronic documents, as
        /// SelectTabItem reads it. The setter notifies even when the value is unchanged.
        /// </summary>
        public int TabSelectedIndex
        {
            get { return tabSelectedIndex; }
            set
            {
                tabSelectedIndex = value;
                RaisePropertyChanged("TabSelectedIndex");
            }
        }

        /// <summary>
        /// 切换选项卡,若切换到电子资料引用则刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SelectTabItem(object sender, SelectionChangedEventArgs e)
        {
            string str = e.Source.ToString();
            // SelectionChanged is a bubbling routed event, so selection changes in grids or combo
            // boxes inside a tab also arrive here. Only events whose source's string form contains
            // NSTabControl go on.
            if (!e.Source.ToString().Contains("NSTabControl")) return;
            if (this.TabSelectedIndex == 0)//依据列表
            { }
            else if (this.TabSelectedIndex == 1)//搜索依据
            { }
            else if (this.TabSelectedIndex == 2)//电子资料
            {
                // Loads the document tree on the first visit only, because InitDzzlTree returns at
                // once after ds_tree has been set.
                InitDzzlTree();
            }
        }
        #endregion


        #region 引用依据列表
        #region 界面绑定属性 
        /// <summary>
        /// Bound to the selected row of the regulation-citation grid; YyfgDoubleClickFun reads it.
        /// </summary>
        private DataRowView yyfgSelectedItem;
        /// <summary>
        /// 当前选中的引用依据
        /// </summary>
        public DataRowView YyfgSelectedItem
        {
            get { return yyfgSelectedItem; }
            set
            {
                yyfgSelectedItem = value;
                RaisePropertyChanged("YyfgSelectedItem");
            }
        }

        /// <summary>
        /// 引用的法规列表
        /// </summary>
        private DataTable dt_yyfg = new DataTable();
        /// <summary>
        /// Replaced as a whole by GetYyyjNet. When InitDt_yyfg builds it instead, its columns match
        /// the fields InitFGZW reads, plus IsChecked for the grid check boxes.
        /// </summary>
        public DataTable Dt_yyfg
        {
            get { return dt_yyfg; }
            set
            {
                dt_yyfg = value;
                RaisePropertyChanged("Dt_yyfg");
            }
        }
        /// <summary>
        /// 引用的电子资料列表
        /// </summary>
        private DataTable dt_yyzl = new DataTable();
        /// <summary>
        /// Rows hold DZZLBM and DZZLMC. YyDzzlFun appends to this table and DeleteYyyjFun removes
        /// checked rows from it.
        /// </summary>
        public DataTable Dt_yyzl
        {
            get { return dt_yyzl; }
            set
            {
                dt_yyzl = value;
                RaisePropertyChanged("Dt_yyzl");
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        private string bz;
        /// <summary>
        /// Sent back with both tables on every save; GetYyyjNet fills it from the AttachMsg section
        /// of the response.
        /// </summary>
        public string BZ
        {
            get { return bz; }
            set
            {
                bz = value;
                RaisePropertyChanged("BZ");
            }
        }
        #endregion
        #region 界面绑定命令

        private ICommand saveBzCommand;

        /// <summary>
        /// 双击进入法规中条文详情预览
        /// </summary>
        private ICommand yyfgDoubleClickCommand;
        public ICommand YyfgDoubleClickCommand
        {
            get
            {
                if (yyfgDoubleClickCommand == null)
                {
                    yyfgDoubleClickCommand = new DelegateCommand(YyfgDoubleClickFun);
                }
                return yyfgDoubleClickCommand;
            }
        }
        /// <summary>
        /// Shows the citation row itself rather than fetching it again. If the row's YYDZ holds
        /// stored HTML, InitFGZW displays that; otherwise it builds the page from the row's fields.
        /// The method then switches to the search tab and its detail tab.
        /// </summary>
        private void YyfgDoubleClickFun()
        {
            DataRowView drv = this.YyfgSelectedItem;
            if (drv == null) return;
           
            this.InitFGZW(drv.Row);
            this.TabSelectedIndex = 1;
            this.BTabSelectedIndex = 1;
        }

        /// <summary>
        /// 删除引用依据
        /// </summary>
        private ICommand deleteYyyjCommand;
        public ICommand DeleteYyyjCommand
        {
            get
            {
                if (deleteYyyjCommand == null)
                {
                    deleteYyyjCommand = new DelegateCommand(DeleteYyyjFun);
                }
                return deleteYyyjCommand;
            }
        }
        /// <summary>
        /// Regulation and document citations are handled in two independent rounds, each with its
        /// own OK/Cancel prompt, so cancelling the first still leads to the second. Each confirmed
        /// round removes the checked rows and saves both tables and the note. With both kinds
        /// checked and confirmed, SaveYyyj runs twice. With nothing checked, no dialog appears.
        /// </summary>
        public void DeleteYyyjFun()
        {
            // Rows whose IsChecked is DBNull or false are not matched; only rows ticked in the
            // grid are.
            DataRow[] drs_fg = dt_yyfg.Select("IsChecked='True'");
            DataRow[] drs_zl = dt_yyzl.Select("IsChecked='True'");

            MessageBoxNotification notification = null;
            if (drs_fg!=null&&drs_fg.Length>0)
            {
                notification = new MessageBoxNotification();
                notification.Content = "确定删除已选中的法规引用吗？";
                notification.Button = MessageBoxButton.OKCancel;
                notification.Icon = MessageBoxImage.Question;
                notification.ParentWindow = Window;
                ShowDialogRequest.Raise(notification);

                if (notification.Result == MessageBoxResult.OK)
                {
                    // Rows are removed from the in-memory table before saving, so they stay gone
                    // from the grid even if SaveYyyj then fails and its message is shown.
                    foreach (DataRow dr in drs_fg)
                    {
                        this.Dt_yyfg.Rows.Remove(dr);
                    } 
                    // Saves the whole current state, not only the deletion, so document rows added
                    // through YyDzzlFun and not yet saved are persisted here too.
                    var ss = YyyjMgr.SaveYyyj(this.stryybm, dt_yyfg, dt_yyzl, bz);
                    if (ss.Success)
                    {
                        notification = new MessageBoxNotification();
                        notification.Content = "已选中的法规引用删除完成";
                        notification.ParentWindow = Window;
                        this.ShowDialogRequest.Raise(notification);
                    }
                    else
                    {
                        notification = new MessageBoxNotification();
                        notification.Content = ss.Message;
                        notification.ParentWindow = Window;
                        notification.Icon = MessageBoxImage.Asterisk;
                        this.ShowDialogRequest.Raise(notification);
                    }
                }

            }

            if (drs_zl != null && drs_zl.Length > 0)
            {
                notification = new MessageBoxNotification();
                notification.Content = "确定删除已选中的电子资料引用吗？";
                notification.Button = MessageBoxButton.OKCancel;
                notification.Icon = MessageBoxImage.Question;
                notification.ParentWindow = Window;
                ShowDialogRequest.Raise(notification);

                if (notification.Result == MessageBoxResult.OK)
                {
                    foreach (DataRow dr in drs_zl)
                    {
                        this.Dt_yyzl.Rows.Remove(dr);
                    }
                    // Same full save as above; dt_yyfg already reflects any regulation deletion
                    // confirmed in the first round.
                    var ss = YyyjMgr.SaveYyyj(this.stryybm, dt_yyfg, dt_yyzl, bz);
                    if (ss.Success)
                    {
                        notification = new MessageBoxNotification();
                        notification.Content = "已选中的电子资料引用删除完成";
                        notification.ParentWindow = Window;
                        this.ShowDialogRequest.Raise(notification);
                    }
                    else
                    {
                        notification = new MessageBoxNotification();
                        notification.Content = ss.Message;
                        notification.ParentWindow = Window;
                        notification.Icon = MessageBoxImage.Asterisk;
                        this.ShowDialogRequest.Raise(notification);
                    }
                }
            }
           

        }

        /// <summary>
        /// 保存引用依据
        /// </summary>
        private ICommand saveYyyjCommand;
        public ICommand SaveYyyjCommand
        {
            get
            {
                if (saveYyyjCommand == null)
                {
                    saveYyyjCommand = new DelegateCommand(SaveYyyjFun);
                }
                return saveYyyjCommand;
            }
        }
        private void SaveYyyjFun()
        {
            // One call persists stryybm with both tables and the note. The outcome is shown either
            // as a success message or as the Message that SaveYyyj returns, with an asterisk icon.
            var rv = YyyjMgr.SaveYyyj(this.stryybm, dt_yyfg, dt_yyzl,this.bz);
            if (rv.Success)
            {
                MessageBoxNotification notification = new MessageBoxNotification();
                notification.Content = "引用依据保存成功";
                notification.ParentWindow = Window;
                this.ShowDialogRequest.Raise(notification);
            }
            else
            {
                MessageBoxNotification notification = new MessageBoxNotification();
                notification.Content = rv.Message;
                notification.ParentWindow = Window;
                notification.Icon = MessageBoxImage.Asterisk;
                this.ShowDialogRequest.Raise(notification);
            }
        }
        #endregion



     

        #region 方法实现
        /// <summary>
        /// 从服务器端获取引用依据数据
        /// </summary>
        /// <param name="yybm"></param>
        public void GetYyyjNet(string yybm)
        {
            // The request carries the current user, their enterprise, the XMBM entry of
            // AppContext.CurrentTODO and the citation code. A failed call leaves all three bound
            // values unchanged and shows nothing.
            Hashtable hs = new Hashtable();
            hs.Add("USERBM", AppContext.CurrentUser.UserID);
            hs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            hs.Add("YYBM", yybm);

            ReturnValue<string> v = YyyjMgr.GetYyyjData(hs);
            if (v.Success)
            {
                // The same response string is parsed once per section name (FGS, DZZLS,
                // AttachMsg), and the ITEM table of each list section becomes the bound table.
                this.Dt_yyfg = CALRIDEX.PRIRORIO.Core.DataObject.GetObject(v.Data, "FGS", Encoding.UTF8).Tables["ITEM"] ;
                // IsChecked is added after loading so grid check boxes can bind to it and
                // DeleteYyyjFun can filter on it. When the section yields no ITEM table,
                // InitDt_yyfg builds an empty table with the expected columns instead.
                if (this.dt_yyfg != null)
                {
                    //为每个列添加选择列
                    Dt_yyfg.Columns.Add("IsChecked", typeof(bool));
                }
                else
                {
                    InitDt_yyfg();
                }
                
                this.Dt_yyzl = CALRIDEX.PRIRORIO.Core.DataObject.GetObject(v.Data, "DZZLS", Encoding.UTF8).Tables["ITEM"];
                // Same pattern for the document list, with InitDt_yyzl as the empty fallback.
                if (this.dt_yyzl != null)
                {
                    //为每个列添加选择列
                    Dt_yyzl.Columns.Add("IsChecked", typeof(bool));
                }
                else
                {
                    InitDt_yyzl();
                }

                // The note is read from the first row of the first table in the AttachMsg section.
                this.BZ = CALRIDEX.PRIRORIO.Core.DataObject.GetObject(v.Data, "AttachMsg", Encoding.UTF8).Tables[0].Rows[0]["BZ"].ToString();
            }
        }

        /// <summary>
        /// Citation code used for both loading and saving; InitYjxx sets it before any load.
        /// </summary>
        private string stryybm=string.Empty;
        /// <summary>
        /// 根据业务编码获取引用依据
        /// </summary>
        /// <param name="yybm"></param>
        private void InitYyyjWithYybm(string yybm)
        {
            // Queries with the stryybm field; InitYjxx sets that field to the same value it passes
            // in.
            GetYyyjNet(this.stryybm);
        }

        /// <summary>
        /// 初始化引用法规列表
        /// </summary>
        private void InitDt_yyfg()
        {
            // Builds a table only when the field is null, so a loaded table is never replaced. The
            // columns mirror what InitFGZW reads, so a citation row built here can be previewed.
            if (dt_yyfg == null)
            {
                Dt_yyfg = new DataTable();
                Dt_yyfg.Columns.Add("FGBM", typeof(string));
                Dt_yyfg.Columns.Add("BT", typeof(string));
                Dt_yyfg.Columns.Add("WH", typeof(string));
                Dt_yyfg.Columns.Add("FWRQ", typeof(string));
                Dt_yyfg.Columns.Add("JC", typeof(string));
                Dt_yyfg.Columns.Add("FWDW", typeof(string));
                Dt_yyfg.Columns.Add("YXX", typeof(string));
                Dt_yyfg.Columns.Add("ZW", typeof(string));
                Dt_yyfg.Columns.Add("YYDZ", typeof(string));
                Dt_yyfg.Columns.Add("IsChecked", typeof(bool));
            }
        }

        /// <summary>
        /// 初始化引用电子资料列表
        /// </summary>
        private void InitDt_yyzl()
        {
            // Builds a table only when the field is null, with the two columns YyDzzlFun fills
            // plus IsChecked.
            if (dt_yyzl == null)
            {
                Dt_yyzl = new DataTable();
                Dt_yyzl.Columns.Add("DZZLBM", typeof(string));
                Dt_yyzl.Columns.Add("DZZLMC", typeof(string));
                Dt_yyzl.Columns.Add("IsChecked", typeof(bool));
            }
        }


        /// <summary>
        /// DataTable 转换List<string>
        /// </summary>
        /// <param name="drs"></param>
        /// <param name="rowname"></param>
        /// <returns></returns>
        public List<string> ConverToList(DataRow[] drs,string rowname)
        {
            // Collects the named column of each row as a string, in row order. An empty array
            // yields an empty list, and a DBNull value becomes an empty string through ToString.
            List<string> lst = new List<string>();
            for(int i = 0; i < drs.Length; i++)
            {
                lst.Add(drs[i][rowname].ToString());
            }
            return lst;
        }

        public void InitYjxx()
        {
            // When ParamsData is a Hashtable, it supplies the citation code under YYBM. Any other
            // or missing ParamsData falls back to a fixed code.
            Hashtable paramTable = ParamsData as Hashtable;
            if (paramTable != null)
            {
                stryybm = paramTable["YYBM"].ToString();
            }
            else
            {
                stryybm = "A14900000159008";
            }
            // Resets to the citation list tab before loading.
            this.TabSelectedIndex = 0;
            InitYyyjWithYybm(stryybm);
        }
        #endregion
        #endregion

        #region 法规库
        #region F界面属性
        private Dictionary<string, string> searchTypes;
        /// <summary>
        /// 检索类型列表
        /// </summary>
        public Dictionary<string, string> SearchTypes
        {
            get { return searchTypes; }
            set
            {
                searchTypes = value;
                RaisePropertyChanged("SearchTypes");
            }
        }
        /// <summary>
        /// 法规库列表
        /// </summary>
        private DataTable fgklist;
        public DataTable FgkList
        {
            get { return fgklist; }
            set
            {
                fgklist = value;
                RaisePropertyChanged("FgkList");
            }
        }
        /// <summary>
        /// 当前选择的检索类型
        /// </summary>
        private KeyValuePair<string, string> selectedSearchType;
        public KeyValuePair<string, string> SelectedSearchType
        {
            get { return selectedSearchType; }
            set
            {
                selectedSearchType = value;
                RaisePropertyChanged("SelectedSearchType");

            }
        }
        /// <summary>
        /// 当前搜索文本
        /// </summary>
        private string searchText;
        /// <summary>
        /// Raises no change notification: the view writes this value, and LoadFGK reads the backing
        /// field.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
            }
        }
        /// <summary>
        /// 弹出的搜索框中的检索文字
        /// </summary>
        private string searchWz;
        public string SearchWz
        {
            get { return searchWz; }
            set
            {
                searchWz = value;
            }
        }
        /// <summary>
        ///  当前页码
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// Zero-based: LoadFGK sends PageIndex + 1 as PACKGENO, so page 0 is requested as "1".
        /// Assigning the current value raises no notification.
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                if (value != pageIndex)
                {
                    pageIndex = value;
                    RaisePropertyChanged("PageIndex");
                }
            }
        }
        /// <summary>
        ///  单页显示
        /// </summary>
        private int pageSize = 100;
        /// <summary>
        /// Defaults to 100 rows per request, sent as PACKGESIZE.
        /// </summary>
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                if (value != pageSize)
                {
                    pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }
        /// <summary>
        ///  总页数
        /// </summary>
        private int totalPage;
        public int TotalPage
        {
            get { return totalPage; }
            set
            {
                if (value != totalPage)
                {
                    totalPage = value;
                    RaisePropertyChanged("TotalPage");
                }
            }
        }

        //明细选项卡
        private int btabSelectedIndex;
        /// <summary>
        /// Detail tab inside the search tab; both double-click handlers set it to 1 to show
        /// FGContent.
        /// </summary>
        public int BTabSelectedIndex
        {
            get { return btabSelectedIndex; }
            set
            {
                btabSelectedIndex = value;
                RaisePropertyChanged("BTabSelectedIndex");

            }
        }

        /// <summary>
        /// 双击后当前法规库中选择的项
        /// </summary>
        private DataRowView selectedItem;
        /// <summary>
        /// Bound to the selected search-result row; FGDoubleClick reads its FGBM.
        /// </summary>
        public DataRowView SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// 当前界面上使用查看法规
        /// </summary>
        public DataRow dr_currentfg;
        /// <summary>
        /// 查看的当前法规内容
        /// </summary>
        private string fgcontent;
        /// <summary>
        /// Holds the complete HTML page built by InitFGZW. Assigning an identical string raises no
        /// notification.
        /// </summary>
        public string FGContent
        {
            get { return this.fgcontent; }
            set
            {
                if (this.fgcontent != value)
                {
                    this.fgcontent = value;
                    this.RaisePropertyChanged("FGContent");
                }
            }
        }
        #endregion
        #region 属性命令
        /// <summary>
        /// 检索按钮命令
        /// </summary>
        ICommand searchCommand;
        /// <summary>
        /// Runs LoadFGK with the current text, search type and paging values.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                if (searchCommand == null)
                {
                    searchCommand = new DelegateCommand(LoadFGK);
                }
                return searchCommand;
            }
        }

       

        /// <summary>
        /// 双击查看法规详情命令
        /// </summary>
        ICommand fgdoubleClickCommand;
        public ICommand FGDoubleClickCommand
        {
            get
            {
                if (fgdoubleClickCommand == null)
                {
                    fgdoubleClickCommand = new DelegateCommand(FGDoubleClick);
                }
                return fgdoubleClickCommand;
            }
        }

        /// <summary>
        /// 双击检索出来的法规条文检索
        /// </summary>
        ICommand searchZwCommand;
        public ICommand SearchZwCommand
        {
            get
            {
                if (searchZwCommand == null)
                {
                    searchZwCommand = new DelegateCommand<string>(SearchZwFun);
                }
                return searchZwCommand;
            }
        }
        #endregion


        #region F方法
        /// <summary>
        /// 初始化检索类型
        /// </summary>
        public void InitSerchType()
        {
            // Keys 1, 2 and 3 are sent as TJLX by LoadFGK. The constructor argument is only an
            // initial capacity, so the third entry still fits.
            SearchTypes = new Dictionary<string, string>(2);
            SearchTypes.Add("1", "标题");
            SearchTypes.Add("2", "全文检索");
            SearchTypes.Add("3", "文号");

            // A KeyValuePair of two strings compares by value, so this equals the first dictionary
            // entry and the bound selector can show it as selected.
            SelectedSearchType = new KeyValuePair<string, string>("1", "标题");

        }

        /// <summary>
        /// 使用搜索条件，加载法规库
        /// </summary>
        private void LoadFGK()
        {

            // A null or empty search text only shows a prompt; no request is sent.
            if (String.IsNullOrEmpty(searchText))
            {
                MessageBoxNotification notification = new MessageBoxNotification();
                notification.Content = "请输入要搜索的关键字";
                notification.ParentWindow = Window;
                ShowDialogRequest.Raise(notification);
            }
            else
            {
                // Example: a title search on the first page with default paging sends TJLX "1", TJ
                // the keyword, PACKGENO "1" and PACKGESIZE "100".
                Hashtable hs = new Hashtable();
                hs.Add("USERBM", AppContext.CurrentUser.UserID);
                hs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
                hs.Add("TJLX", selectedSearchType.Key);
                hs.Add("TJ", searchText);
                hs.Add("PACKGENO", (pageIndex + 1).ToString());
                hs.Add("PACKGESIZE", pageSize.ToString());

                var result = FGKCXMgr.GetFGKList(hs);
                if (result.Success)
                {
                    // The ITEM table of the result replaces the list; a failed search keeps the
                    // previous list and shows the returned message.
                    this.FgkList = result.Data.Tables["ITEM"];
                }
                else
                {
                    MessageBoxNotification notification = new MessageBoxNotification();
                    notification.Content = result.Message;
                    notification.ParentWindow = Window;
                    ShowDialogRequest.Raise(notification);
                }
            }
            return;

        }


        /// <summary>
        /// 查看法规条文详情
        /// </summary>
        private void FGDoubleClick()
        {
            // Fetches full details by FGBM for the current user rather than using the search row,
            // then renders the first returned row.
            DataRowView drv = selectedItem;
            if (drv == null) return;

            var rv = FGKCXMgr.GetFGMX(new Hashtable() { { "USERBM", AppContext.CurrentUser.UserID }, { "FGBM", drv["FGBM"].ToString() } });
            if (rv.Success)
            {
                DataTable dt = rv.Data;
                // A missing or empty result leaves FGContent as it was and returns before the
                // detail-tab switch.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return;
                }
                DataRow dr = dt.Rows[0];
                InitFGZW(dr);
            }
            else
            {
                MessageBoxNotification notification = new MessageBoxNotification();
                notification.Content = rv.Message;
                notification.ParentWindow = Window;
                ShowDialogRequest.Raise(notification);
            }
            // Reached on success and after a failed call, so after an error the detail tab shows
            // whichever regulation was displayed before.
            this.BTabSelectedIndex = 1;
        }


        /// <summary>
        /// 双击检索出来的法规条文检索
        /// </summary>
        /// <param name="searchwz"></param>
        public void SearchZwFun(string searchwz)
        {
            return;
        }


        /// <summary>
        /// 查看法规、条文的详情
        /// </summary>
        /// <param name="dr"></param>
        private void InitFGZW(DataRow dr)
        {
            // Remembers the row being shown in dr_currentfg.
            dr_currentfg = dr;
            string html = string.Empty;
            // A row without a YYDZ column makes the indexer throw. The exception is swallowed and
            // html stays empty, so the page is built from the fields instead.
            try
            {
                html = dr_currentfg["YYDZ"].ToString();//如果数据库中有缓存的html则从数据库读取，不生成
            }
            catch
            {
            }
            // Non-empty YYDZ is used as it is, skipping the whole build below.
            if (String.IsNullOrEmpty(html))
            {
                //生成html
                StringBuilder sb = new StringBuilder();
                sb.Append("<h1 class=\"bt center red\">");
                sb.Append(dr["BT"]);
                sb.Append("</h1><hr class=\"line red\"/>");
                sb.Append("<div class=\"center\">");
                sb.Append(dr["WH"]);
                sb.Append("</div>");
                sb.Append("<div><span class=\"red\">【发文日期】</span>");
                // A null date prints nothing. Other values go through DateTime.Parse and
                // ToShortDateString, so the time part is dropped and the format follows the
                // current culture.
                sb.Append(dr["FWRQ"] == DBNull.Value ? "" : DateTime.Parse(dr["FWRQ"].ToString()).ToShortDateString());
                sb.Append("</div>");
                sb.Append("<div><span class=\"red\">【颁布单位】</span>");
                sb.Append(dr["FWDW"]);
                sb.Append("</div><br/>");
                // The validity line appears only when YXX is non-null and not blank. Other fields
                // are appended even when empty, and DBNull appends nothing because its string form
                // is empty.
                if (dr["YXX"] != DBNull.Value && !String.IsNullOrWhiteSpace(dr["YXX"].ToString()))
                {
                    sb.Append("<div><span class=\"red\">【有 效 性】</span>");
                    sb.Append(dr["YXX"]);
                    sb.Append("</div>");
                }
                sb.Append("<div>");
                // ZW is inserted as raw markup, so any tags it contains are rendered rather than
                // shown as text.
                sb.Append(dr["ZW"]);
                sb.Append("</div>");
                html = sb.ToString();
            }



            StringBuilder sb2 = new StringBuilder();
            // Wraps the fragment in a full UTF-8 page with inline styles for the center, red, bt
            // and line classes used above. The body's oncontextmenu handler suppresses the
            // right-click menu in the viewer.
            sb2.Append(@"<html><head><meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" /><style type=""text/css"">body{font-size:13px;margin:0 auto;padding:5px;overflow:auto;zoom:1}.center{text-align:center;}.red{color:red}.bt{margin:0;}.line{border:0;height:2px;background-color:red;}.mr{margin-top:10px;}</style></head><body oncontextmenu=""return false;"">");
            sb2.Append(html);
            sb2.Append("</body></html>");
            // These replacements apply to the whole page, including cached HTML. Each full-width
            // space becomes two &nbsp; entities, and each CRLF becomes <br>, so plain-text line
            // breaks in ZW are displayed.
            FGContent = sb2.ToString().Replace("<br />", "<br/>").Replace("　", "&nbsp;&nbsp;").Replace("\r\n", "<br>");
        }

        #endregion
        #endregion
        
        #region 电子资料界面
        #region F界面属性
        /// <summary>
        /// Once set, ds_tree also serves as the loaded flag for InitDzzlTree.
        /// </summary>
        private DataSet ds_tree;
        private DataTable dt_tree;

        /// <summary>
        /// A copy of the tree table, so the file-grid filter on its DefaultView does not disturb
        /// the Root view used by the tree.
        /// </summary>
        private DataTable dt_grid;

        private DataView drv_dzzl;
        private DataView root;

        private DataRowView dzzlSelectedItem;


        /// <summary>
        /// Tree root view. Child levels are reached through the Parents relation that InitDzzlTree
        /// adds.
        /// </summary>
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
        /// Filtered view bound to the file grid; DzzlClickFun replaces its filter and YyDzzlFun
        /// reads checks from it.
        /// </summary>
        public DataView Drv_dzzl
        {
            get { return drv_dzzl; }
            set
            {
                drv_dzzl = value;
                RaisePropertyChanged("Drv_dzzl");
            }
        }

        /// <summary>
        /// The grid row that DzzlOpenFun opens.
        /// </summary>
        public DataRowView DzzlSelectedItem
        {
            get { return dzzlSelectedItem; }
            set
            {
                dzzlSelectedItem = value;
                RaisePropertyChanged("DzzlSelectedItem");
            }
        }
        #endregion
        #region 界面属性命令

        /// <summary>
        /// 单击目录树命令
        /// </summary>
        private ICommand dzzlClickCommand;
        public ICommand DzzlClickCommand
        {
            get
            {
                if (dzzlClickCommand == null)
                {
                    // Receives the clicked tree node's ID as its parameter.
                    dzzlClickCommand = new DelegateCommand<string>(DzzlClickFun);
                }
                return dzzlClickCommand;
            }
        }
        private ICommand yydzzlCommand;
        public ICommand YydzzlCommand
        {
            get
            {
                if (yydzzlCommand == null)
                {
                    yydzzlCommand = new DelegateCommand(YyDzzlFun);
                }
                return yydzzlCommand;
            }
        }
        private ICommand dzzlDoubleClkCommand;
        public ICommand DzzlDoubleClkCommand
        {
            get
            {
                if (dzzlDoubleClkCommand == null)
                {
                    dzzlDoubleClkCommand = new DelegateCommand(DzzlOpenFun);
                }
                return dzzlDoubleClkCommand;
            }
        }

        #endregion
        #region 方法

        /// <summary>
        /// 刷新电子资料目录树
        /// </summary>
        public void InitDzzlTree()
        {
            // Returns at once after the first load, so later tab visits do not fetch again; the
            // tree is not refreshed while this instance lives.
            if (ds_tree != null) return;
            ds_tree = DzzlMgr.GetRemoteDzzl();
            dt_tree = ds_tree.Tables[0];
            // Links each row's FATHER to a parent ID. The relation is created without constraints,
            // so rows whose FATHER matches no ID, such as the '0' roots, are allowed.
            ds_tree.Relations.Add("Parents", dt_tree.Columns["ID"], dt_tree.Columns["FATHER"], false);
            this.Root = new DataView(dt_tree);
            this.Root.RowFilter = "IsDeleted=0 AND [FATHER]='0'";//根节点

            // The initial grid shows rows across the whole tree that are not deleted and have JC=1
            // and TYPE=1.
            dt_grid = dt_tree.Copy();
            dt_grid.DefaultView.RowFilter = "IsDeleted=0 AND JC=1 and TYPE=1";
            this.Drv_dzzl = dt_grid.DefaultView;
        }

     
        /// <summary>
        /// 查看附件列表
        /// </summary>
        /// <param name="param"></param>
        public void DzzlClickFun(object param)
        {
            string str = param as string;
            // Shows the undeleted children of the clicked node. Single quotes are doubled for the
            // filter literal, so an ID a'b becomes FATHER='a''b'. A null parameter matches rows
            // with an empty FATHER.
            dt_grid.DefaultView.RowFilter = "IsDeleted=0 AND FATHER='" + (str ?? string.Empty).Replace("'", "''") + "'";

            // Reassigning the same view raises the notification so the grid rebinds to the new
            // filter.
            this.Drv_dzzl = dt_grid.DefaultView;


        }

        //添加电子资料
        public void YyDzzlFun()
        {

            // Reads checks from a snapshot of the currently filtered rows, so only files visible
            // in the grid count. Each checked file becomes a new citation, with DIR as its name
            // and ID as its code. Existing DZZLBM values are not compared, so adding a file twice
            // yields two rows. Nothing is saved until SaveYyyjFun or a delete runs.
            DataRow[] dr = this.Drv_dzzl.ToTable().Select("IsChecked='True'");
            if (dr != null && dr.Length > 0)
            {
                foreach (DataRow row in dr)
                {
                    var id = row["ID"].ToString();
                    DataRow yrow = this.Dt_yyzl.NewRow();
                    yrow["DZZLMC"] = row["DIR"].ToString();
                    yrow["DZZLBM"] = id;
                    Dt_yyzl.Rows.Add(yrow);
                }
            }
        }

        /// <summary>
        /// 查看电子资料附件
        /// </summary>
        public void DzzlOpenFun()
        {
            var drv = DzzlSelectedItem;

            // With no workspace root (Init clears it when the directory is missing), only a
            // message is shown.
            if (!String.IsNullOrEmpty(localroot))
            {
                        //打开当前选择的文件
                        if (drv != null)
                        {
                            // Forward slashes in PATH become backslashes, and the result is
                            // appended to localroot by plain concatenation. The joined path is
                            // therefore correct only when one of the two parts supplies the
                            // separator.
                            var path = localroot + drv["PATH"].ToString().Replace("/", @"\");
                            // A path that resolves outside the root is not opened and nothing is
                            // reported; with no row selected nothing happens either.
                            if (IsUnderRoot(localroot, path))
                            {
                                Process.Start(path);
                            }
                        }
            }
            else
            {
                MessageBoxNotification notification = new MessageBoxNotification();
                notification.Content = "您还未选定本项目工作空间，暂不能查看选定文件";
                notification.ParentWindow = Window;
                ShowDialogRequest.Raise(notification);
            }
        }

        private string localroot;

        private static bool IsUnderRoot(string root, string path)
        {
            // GetFullPath resolves .. segments, and exactly one trailing separator is forced onto
            // the root so a sibling folder with a longer name does not match. For root C:\work,
            // C:\work\sub\a.doc passes, C:\work2\a.doc fails, and C:\work\..\x.doc resolves to
            // C:\x.doc and fails. The comparison ignores case.
            string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        #endregion
        #region 选定处理命令
        private ICommand ccbCommand;
        private ICommand selectionChangedCommand;
        public ICommand CcbCommand
        {
            get
            {
                if (ccbCommand == null)
                {
                    ccbCommand = new DelegateCommand(CcbTest);
                }
                return ccbCommand;
            }
        }

        public void CcbTest()
        {
            // Opens the view registered as PzcxView as a modal child of this window.
            WindowOption option = new WindowOption
            {
                ID = "PzcxView",
                IsModalWindow = true,
                ParentWindow = Window,
            };
            ShowWindowRequest.Raise(option);
        }
        public ICommand SelectionChangedCommand
        {
            get { return selectionChangedCommand; }
        }

        /// <summary>
        /// Order matters: InitYjxx sets stryybm and loads the citations, then the search types are
        /// filled. The workspace root is resolved last, from the first row of DzzlMgr.GetWorkPath;
        /// with no rows, localroot stays null.
        /// </summary>
        public override void Init()
        {
            base.Init();
            InitYjxx();

            this.TabSelectedIndex = 0;
            this.InitSerchType();

           DataTable dt= DzzlMgr.GetWorkPath();
           if (dt != null && dt.Rows.Count > 0)
            {
                localroot = dt.Rows[0]["PATH"].ToString();
                // A configured but missing directory is treated like no workspace, so DzzlOpenFun
                // prompts instead of opening.
                if(!Directory.Exists(localroot))
                {
                    localroot = String.Empty;
                }
          }
        }
        #endregion
    }

    
}
