/*
 * Runs a paged search over a regulation library and opens a chosen regulation in a detail window.
 * A search resets PageIndex to 1 and runs the navigation command that the pager control injects.
 * The pager reports page numbers through PageChangedCommand, which calls LoadFGK. LoadFGK queries
 * on a background worker using the current user, the search type, the search text, the page number
 * and PageSize, then puts the "ITEM" table into FgkList and turns the next-page button on or off.
 * A double click passes the selected row's regulation code to the detail window, and the static
 * Self reference lets other screens call Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.FGK;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.FGK
{
    /// <summary>
    /// View model for the paged regulation search; Self exposes the open instance so other screens
    /// can refresh it.
    /// </summary>
    public class FGCXViewModel : ViewModelBase
    {
        // 公共变量
        private static FGCXViewModel self;
        /// <summary>
        /// Sent as "TJ" in the query; Init seeds it from ParamsData.
        /// </summary>
        private string searchText;

        /// <summary>
        /// Maps the search-type key sent as "TJLX" to its display label.
        /// </summary>
        private Dictionary<string, string> searchTypes;
        public static FGCXViewModel Self
        {
            get { return self; }
        }

        /// <summary>
        /// Only the Key reaches the query; the Value is the label shown.
        /// </summary>
        private KeyValuePair<string, string> selectedSearchType;

        public KeyValuePair<string, string> SelectedSearchType
        {
            get { return selectedSearchType; }
            set
            {
                selectedSearchType = value;
                this.RaisePropertyChanged("SelectedSearchType");
            }
        }

        public Dictionary<string, string> SearchTypes
        {
            get { return searchTypes; }
        }

        /// <summary>
        /// Holds the "ITEM" table from the last successful load; a failed load leaves it unchanged.
        /// </summary>
        private DataTable fgklist;

        public DataTable FgkList
        {
            get { return fgklist; }
            set
            {
                fgklist = value;
                this.RaisePropertyChanged("FgkList");
            }
        }

        private DataRowView selectedItem;

        public DataRowView SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Notification fires only on a real change, so the same text again raises nothing.
                if (value != searchText)
                {
                    searchText = value;
                    this.RaisePropertyChanged("SearchText");
                }
            }
        }

        /// <summary>
        /// Paging is 1-based; SearchCommand resets it to 1.
        /// </summary>
        private uint pageIndex;

        public uint PageIndex
        {
            get { return pageIndex; }
            set
            {
                if (value != pageIndex)
                {
                    pageIndex = value;
                    this.RaisePropertyChanged("PageIndex");
                }
            }
        }
        /// <summary>
        /// PageSize is never set here; the view sets it when it is still 0. It is sent to the query
        /// as-is.
        /// </summary>
        private uint pageSize;

        public uint PageSize
        {
            get { return pageSize; }
            set
            {
                if (value != pageSize)
                {
                    pageSize = value;
                    this.RaisePropertyChanged("PageSize");
                }
            }
        }

        private uint totalPage;

        public uint TotalPage
        {
            get { return totalPage; }
            set
            {
                if (value != totalPage)
                {
                    totalPage = value;
                    this.RaisePropertyChanged("TotalPage");
                }
            }
        }

        private uint totalRecords;
        public uint TotalRecords
        {
            get { return totalRecords; }
            set
            {
                if (value != totalRecords)
                {
                    totalRecords = value;
                    this.RaisePropertyChanged("TotalRecords");
                }
            }
        }

        /// <summary>
        /// Starts true, so the pager can move forward before any page has loaded.
        /// </summary>
        private bool enableNextPageButton = true;
        public bool EnableNextPageButton
        {
            get { return enableNextPageButton; }
            set
            {
                if (value != enableNextPageButton)
                {
                    enableNextPageButton = value;
                    this.RaisePropertyChanged("EnableNextPageButton");
                }
            }
        }

        #region Command

        private ICommand doubleClickCommand;

        public ICommand DoubleClickCommand
        {
            get
            {
                if (doubleClickCommand == null)
                {
                    doubleClickCommand = new DelegateCommand(DoubleClick);
                }
                return doubleClickCommand;
            }
        }

        private ICommand searchCommand;
        public ICommand SearchCommand
        {
            get
            {
                if (searchCommand == null)
                {
                    // A new search restarts at page 1 and lets the pager control, via the injected
                    // command, trigger the load.
                    searchCommand = new DelegateCommand(() =>
                    {
                        // If PageIndex is already 1, no change notification is raised.
                        PageIndex = 1;

                        // Both the null check and CanExecute must pass; otherwise the search
                        // command only resets the page index.
                        if (naviagePageCommand != null && naviagePageCommand.CanExecute(null))
                        {
                            naviagePageCommand.Execute(null);
                        }
                    });
                }
                return searchCommand;
            }
        }

        private ICommand pageChangedCommand;

        public ICommand PageChangedCommand
        {
            get
            {
                if (pageChangedCommand == null)
                {
                    // A null page number falls back to page 1.
                    pageChangedCommand = new DelegateCommand<uint?>(newPage =>
                    {
                        uint? pageIndex = newPage;
                        // For example, a null page from the pager loads page 1, and 5 loads page
                        // 5.
                        LoadFGK(pageIndex.HasValue ? (uint)pageIndex : 1);
                    });
                }
                return pageChangedCommand;
            }
        }

        /// <summary>
        /// Write-only: the pager control supplies its navigation command through binding; until it
        /// does, SearchCommand only resets the page index.
        /// </summary>
        private ICommand naviagePageCommand;

        public ICommand NaviagePageCommand
        {
            set
            {
                // This is a reference comparison, so binding the same command again does nothing.
                if (naviagePageCommand != value)
                {
                    naviagePageCommand = value;
                }
            }
        }

        #endregion

        #region 初始化

        // 构造函数
        public FGCXViewModel()
        {
            // Each construction replaces the static reference with the newest instance.
            self = this;
            // The default search type is full text, key "2".
            searchTypes = new Dictionary<string, string>(6)
            {
                {"1", "标题"},
                {"2", "全文检索"},
                {"3", "文号"}
            };
            // The field is set directly, so construction raises no notification; the value matches
            // key "2" in SearchTypes.
            selectedSearchType = new KeyValuePair<string, string>("2", "全文检索");
        }

        public override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Clearing the static reference stops callers from refreshing a closed window.
            self = null;
        }

        //初始化菜单
        public override void Init()
        {
            base.Init();
            // Init only fills the search text and starts no load; loading waits for a search or a
            // pager page change.
            if (ParamsData != null)
            {
                SearchText = ParamsData.ToString();
            }
        }
        #endregion
        // 刷新菜单
        public void Refresh()
        {
            // Refresh resets the search type to full text and reloads page 1 with the current
            // search text.
            SelectedSearchType = new KeyValuePair<string, string>("2", "全文检索");

            // Activating and restoring the window brings a minimized or hidden search window to
            // the front before it reloads.
            Window.Activate();
            Window.WindowState = System.Windows.WindowState.Normal;

            // The default argument loads page 1, and the PageIndex property keeps its current
            // value.
            LoadFGK();
        }

        // 关闭菜单
        public void CloseView()
        {
            this.CloseWindowRequest.Raise(null);
        }

        /// <summary>
        /// 加载法规库
        /// </summary>
        /// <param name="pageIndex">页码</param>
        private void LoadFGK(uint pageIndex = 1)
        {
            // Every path through the completion handler closes this progress bar.
            ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                // searchText, selectedSearchType and pageSize are read on the worker thread when
                // it runs, not when LoadFGK is called.
                var user = AppContext.CurrentUser;
                var htPara = new Hashtable()
                {
                    {"USERBM", user.UserID},
                    {"SWSBM", user.EnterpriseID},
                    {"TJLX", selectedSearchType.Key},
                    {"TJ", searchText},
                    {"PACKGENO", pageIndex.ToString()},
                    {"PACKGESIZE", pageSize.ToString()}
                };
                // The business call's ReturnValue travels to the completion handler through
                // e.Result.
                e.Result = FGKCXMgr.GetFGKList(htPara);

            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                // An exception from the worker is stored in e.Error; rethrowing it raises it on
                // the UI thread after the progress bar closes.
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }

                // The cast yields null for any other result type, and result.Success is then read
                // from that null.
                var result = e.Result as ReturnValue<DataSet>;
                if (result.Success)
                {

                    // If the data set has no "ITEM" table this is null, and the next-page button
                    // is disabled below.
                    FgkList = result.Data.Tables["ITEM"];

                    if (fgklist != null)
                    {
                        // An empty page means the previous page was the last one, so forward
                        // paging stops here.
                        if (fgklist.Rows.Count == 0)
                        {
                            EnableNextPageButton = false;
                        }
                        else
                        {
                            // The total record count is unknown, so the largest uint (4294967295)
                            // is set; the pager keeps moving forward until a page comes back
                            // empty, which disables the next button.
                            TotalRecords = (uint)(Math.Pow(2, 32) - 1);
                            EnableNextPageButton = true;
                        }
                    }
                    else
                    {
                        EnableNextPageButton = false;
                    }

                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    // On failure the service message is shown and FgkList keeps its previous rows.
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = result.Message,
                        ParentWindow = this.Window
                    });
                }
            };
            bw.RunWorkerAsync();

        }

        // 双击事件
        private void DoubleClick()
        {
            // Without a selected row the double click is ignored; otherwise the regulation code is
            // passed to the detail window as its parameter.
            DataRowView drv = selectedItem;
            // The empty defaults are never used, because a missing selection returns early.
            string strBM = "";
            string strTitle = "";
            if (drv != null)
            {
                // FGBM becomes the detail window's ParamsData, and BT becomes its title.
                strBM = drv["FGBM"].ToString();
                strTitle = drv["BT"].ToString();
            }
            else
            {
                return;
            }
            // The "FGMXView" ID picks the detail window; IsModalWindow blocks this window until
            // that one closes.
            var windowOpt = new WindowOption
            {
                ID = "FGMXView",
                Title = strTitle,
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = strBM
            };
            this.ShowWindowRequest.Raise(windowOpt);
        }
    }
}
