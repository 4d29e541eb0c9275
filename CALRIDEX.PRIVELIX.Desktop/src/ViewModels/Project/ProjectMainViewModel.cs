/*
 * Hosts the project window: a root command box, a command tree under the chosen root, and tabs for
 * opened views. Init loads project info and the function menu on a background worker, merges the
 * project info into AppContext, and builds the menu tree, hanging the table catalog under
 * table-view rows. rootCodes and defaultWindows are filled during that build and read only after
 * the worker completes. Completion selects the first root and opens each item flagged to open by
 * default. MenuClick turns a menu item into a modal window or a tab, and prints tables when the
 * printer dialog returns a choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.BLL.Project;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao;
using CALRIDEX.PRIVELIX.Desktop.Views.YJSCDG;
using Microsoft.Practices.Prism.Commands;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Project
{
    /// <summary>
    /// 项目主窗口ViewModel
    /// </summary>
    public class ProjectMainViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// 项目级菜单的根编码：功能菜单中 FMLBM 为此值的行是项目窗口的根命令（工序）
        /// </summary>
        private const string PROJECT_MENU_ROOT = "XM";

        /// <summary>
        /// 表格视图；GNBM 为此值的菜单行以表格目录中 PARENT_BBZLDM 等于其 MLBM 的表种为子项，
        /// 没有子项时直接打开 MLBM 所指的表格
        /// </summary>
        private const string HUABIAO_VIEW_ID = "HuaBiaoView";

        // 根命令编码（MLBM） → 根命令；在加载菜单的后台线程中填写
        private Dictionary<string, MenuItemData> rootCodes = new Dictionary<string, MenuItemData>();

        // 打开项目时默认打开的菜单项
        private List<MenuItemData> defaultWindows = new List<MenuItemData>();

        #endregion Members

        #region Properties

        /// <summary>
        /// 根命令（cbbRootCmds）
        /// </summary>
        public List<MenuItemData> RootCmds
        {
            get { return rootCmds; }
            private set
            {
                rootCmds = value;
                RaisePropertyChanged("RootCmds");
            }
        }

        /// <summary>
        /// 选中的根命令；其子项显示在命令树中
        /// </summary>
        public MenuItemData SelectedRootCmd
        {
            get { return selectedRootCmd; }
            set
            {
                selectedRootCmd = value;
                RaisePropertyChanged("SelectedRootCmd");
                // The tree follows the selected root's children; a null root gives an empty list
                // rather than null, so the tree binding always has a list.
                Cmds = value == null ? new List<MenuItemData>(0) : value.Items;
            }
        }

        /// <summary>
        /// 命令树（tvCmds）
        /// </summary>
        public List<MenuItemData> Cmds
        {
            get { return cmds; }
            private set
            {
                cmds = value;
                RaisePropertyChanged("Cmds");
            }
        }

        /// <summary>
        /// Tab页（tabCtrl）
        /// </summary>
        public ObservableCollection<TabItemData> TabSource { get; set; }

        /// <summary>
        /// 被选中的Tab页
        /// </summary>
        public TabItemData SelectedTabItem
        {
            get { return selectedTabItem; }
            set
            {
                selectedTabItem = value;
                RaisePropertyChanged("SelectedTabItem");
            }
        }

        #endregion Properties

        public ProjectMainViewModel()
        {
            // The bound lists start empty so the window can bind before the background load in
            // Init finishes.
            TabSource = new ObservableCollection<TabItemData>();
            rootCmds = new List<MenuItemData>(0);
            cmds = new List<MenuItemData>(0);
        }

        #region Commands

        /// <summary>
        /// 菜单项点击命令
        /// </summary>
        public ICommand MenuClickCommand
        {
            get
            {
                if (menuClickCommand == null)
                {
                    // The command parameter is the clicked MenuItemData; MenuClick ignores nulls
                    // and items with a blank ID.
                    menuClickCommand = new DelegateCommand<MenuItemData>(MenuClick);
                }
                return menuClickCommand;
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// 加载项目信息和项目菜单
        /// </summary>
        public override void Init()
        {
            base.Init();

            // The progress bar is closed in RunWorkerCompleted, which runs after success, failure
            // and exceptions alike.
            ShowProgressBarRequest.Raise(null);
            // These two are written on the worker thread and read in the completion handler; roots
            // left null means a load failed, while an empty list means there was no menu table.
            string message = null;
            List<MenuItemData> roots = null;
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // 项目信息：后续各功能都从 AppContext.CurrentProjectInfo 读取
                ReturnValue<ProjectInfo> rtInfo = ProjectInfoMgr.GetProjectInfo();
                if (!rtInfo.Success)
                {
                    message = rtInfo.Message;
                    return;
                }
                // This has to run before the catalog query below, which reads FQRQ and CURRENTDATE
                // from the merged project info.
                AppContext.CurrentProjectInfo = MergeProjectInfo(rtInfo.Data);

                ReturnValue<DataSet> rtMenu = FunctionMgr.GetFunctionList();
                if (!rtMenu.Success)
                {
                    message = rtMenu.Message;
                    return;
                }
                // Only the ITEM table of the returned set holds menu rows; a missing set or table
                // gives an empty menu instead of an error.
                DataTable dtMenu = rtMenu.Data == null ? null : rtMenu.Data.Tables["ITEM"];
                if (dtMenu == null)
                {
                    roots = new List<MenuItemData>(0);
                    return;
                }

                // 表格目录（app.db），按项目的会计制度和日期筛选
                var pi = AppContext.CurrentProjectInfo;
                DataTable dtHuabiao = HbMgr.GetHuabiaoMenu(new Hashtable { { "FQRQ", pi.FQRQ }, { "CURRENT_DATE", pi.CURRENTDATE } });
                // Builds the whole tree from the XM root rows and, as a side effect, fills
                // rootCodes and defaultWindows.
                roots = OrgnizeMenu(dtMenu, PROJECT_MENU_ROOT, dtHuabiao);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                if (e.Error != null)
                {
                    // Rethrowing raises the worker's exception on the UI thread and skips
                    // assigning the menu.
                    throw e.Error;
                }
                if (roots == null)
                {
                    // Shows the failing step's message, or a generic text when that step gave
                    // none.
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = string.IsNullOrWhiteSpace(message) ? "项目信息加载失败！" : message,
                        ParentWindow = Window
                    });
                    return;
                }
                RootCmds = roots;
                SelectedRootCmd = roots.FirstOrDefault();
                // This runs after RootCmds is set, so default views open into a loaded window;
                // each one goes through the same duplicate-tab check as a click.
                defaultWindows.ForEach(MenuClick);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 选中编码为 id 的根命令（工序），命令树只显示它的子项
        /// </summary>
        /// <param name="id">根命令编码（菜单行的 MLBM）</param>
        public void FilterItems(string id)
        {
            MenuItemData root;
            // A null or unknown code leaves the current root and tree unchanged.
            if (id != null && rootCodes.TryGetValue(id, out root))
            {
                SelectedRootCmd = root;
            }
        }

        /// <summary>
        /// 把服务器保存的项目信息并入当前项目信息（设置 CurrentTODO 时已由待办项目行填写）；
        /// 待办项目行没有日期时，当前日期取本机时间（本地数据库的当前时间），未封账按当前日期
        /// </summary>
        internal static ProjectInfo MergeProjectInfo(ProjectInfo loaded)
        {
            // The server copy overwrites a field only when its value is non-null, and XMBM only
            // when it is non-empty; other current values are kept. The instance already in
            // AppContext is changed in place and returned. loaded must not be null.
            ProjectInfo pi = AppContext.CurrentProjectInfo ?? new ProjectInfo();
            if (!string.IsNullOrEmpty(loaded.XMBM))
            {
                pi.XMBM = loaded.XMBM;
            }
            pi.QSRQ_Q = loaded.QSRQ_Q ?? pi.QSRQ_Q;
            pi.QSRQ_Z = loaded.QSRQ_Z ?? pi.QSRQ_Z;
            pi.YJQYSDS = loaded.YJQYSDS ?? pi.YJQYSDS;
            pi.LRZE = loaded.LRZE ?? pi.LRZE;
            pi.QYSDSJNFS_DM = loaded.QYSDSJNFS_DM ?? pi.QYSDSJNFS_DM;
            pi.QYSDSHSFS_DM = loaded.QYSDSHSFS_DM ?? pi.QYSDSHSFS_DM;
            // Example: a to-do row without dates leaves both fields at default(DateTime).
            // CURRENTDATE then becomes the local time now, and FQRQ becomes that day at midnight.
            // A row that has dates keeps both.
            if (pi.CURRENTDATE == default(DateTime))
            {
                pi.CURRENTDATE = DateTime.Now;
            }
            if (pi.FQRQ == default(DateTime))
            {
                pi.FQRQ = pi.CURRENTDATE.Date;
            }
            return pi;
        }

        /// <summary>
        /// 打开菜单项对应的视图：模态窗口直接显示，普通视图放入Tab页（同一菜单项只开一个Tab页）
        /// </summary>
        private void MenuClick(MenuItemData item)
        {
            // Catalog directory nodes carry an empty ID, so clicking them opens nothing.
            if (item == null || string.IsNullOrWhiteSpace(item.ID))
            {
                return;
            }

            // 同一视图的不同表种各占一个Tab页
            string tabID = string.IsNullOrEmpty(item.DataID) ? item.ID : item.ID + "_" + item.DataID;
            // If a tab with this ID is already open, it is brought forward instead of creating a
            // second view.
            var existTab = TabSource.FirstOrDefault(tab => tab.ID == tabID);
            if (existTab != null)
            {
                SelectedTabItem = existTab;
                return;
            }

            // Items with a DataID pass themselves, wrapped in Helper, so the view can read the
            // table kind; other items pass their Params.
            var window = new WindowOption
            {
                ID = item.ID,
                Title = item.Header,
                Content = string.IsNullOrEmpty(item.DataID) ? item.Params : new Helper { CurrentMenuItemData = item },
                IsModalWindow = item.IsModalWindow
            };
            var view = MVVMHelper.GetView(window);
            // A null from GetView ends the click with nothing opened.
            if (view == null)
            {
                return;
            }

            switch (view.ViewType)
            {
                case ViewType.ModalWindow:
                    var mvvmWindow = view as CALRIDEX.PRIRORIO.WPF.Controls.MVVMWindow;
                    // The project window owns the dialog, so the dialog stays above it.
                    mvvmWindow.Owner = Window;
                    // 打印设置确定后，在选定的打印机上打印勾选的表格
                    mvvmWindow.Closed += (sender, e) =>
                    {
                        // Printing happens only when the view model is a SelectPrinterViewModel
                        // whose Result is a Hashtable; any other view model or Result is ignored.
                        var printing = view.ViewModel as SelectPrinterViewModel;
                        var chosen = printing == null ? null : printing.Result as Hashtable;
                        if (chosen != null)
                        {
                            // These casts rely on the keys and types that SelectPrinterViewModel's
                            // OkCommand stores.
                            YJSCDGView.PrintPapers((string)chosen["PRINTER"], (List<HuaBiaoMenu>)chosen["MENUS"]);
                        }
                    };
                    MVVMHelper.ShowWindow(mvvmWindow, item.IsModalWindow);
                    break;
                case ViewType.NormalView:
                    // The new tab is selected before it is added; whether it can be closed follows
                    // the item's AllowCloseWindow.
                    SelectedTabItem = new TabItemData
                    {
                        ID = tabID,
                        Header = item.Header,
                        Content = view as UIElement,
                        AllowClose = item.AllowCloseWindow
                    };
                    TabSource.Add(SelectedTabItem);
                    break;
            }
        }

        /// <summary>
        /// 由功能菜单行（FMLBM 为父编码，按 SXH 排序）构建菜单树；表格视图的菜单行挂上表格目录
        /// </summary>
        private List<MenuItemData> OrgnizeMenu(DataTable dtMenu, string parentID, DataTable dtHuabiao)
        {
            var items = new List<MenuItemData>();
            // Single quotes in the code are doubled so the DataTable filter stays a valid string
            // literal; matching rows come back ordered by SXH.
            foreach (DataRow row in dtMenu.Select("FMLBM='" + parentID.Replace("'", "''") + "'", "SXH"))
            {
                string code = row["MLBM"].ToString();
                // The header is GNMC, or MLMC when GNMC is null or blank; SFZY equal to Y marks a
                // view that opens by default.
                var item = new MenuItemData
                {
                    ID = row["GNBM"].ToString(),
                    Header = row["GNMC"] == DBNull.Value || string.IsNullOrWhiteSpace(row["GNMC"].ToString()) ? row["MLMC"].ToString() : row["GNMC"].ToString(),
                    IsOpen = row["SFZY"].ToString() == "Y",
                    IsExpanded = true
                };
                // Only rows directly under XM become root commands that FilterItems can select.
                if (parentID == PROJECT_MENU_ROOT)
                {
                    rootCodes[code] = item;
                }
                // 默认打开的视图常驻，其余Tab页可以关闭
                item.AllowCloseWindow = !item.IsOpen;
                // A table-view row with catalog children becomes a directory with an empty ID, so
                // clicks on it are ignored. Without children, it opens the table kind named by its
                // own MLBM.
                if (item.ID == HUABIAO_VIEW_ID)
                {
                    item.Items = OrgnizeHuabiao(dtHuabiao, code);
                    if (item.Items.Count > 0)
                    {
                        item.ID = string.Empty;
                    }
                    else
                    {
                        item.DataID = code;
                    }
                }
                else
                {
                    // Other rows recurse, with their MLBM as the next parent code.
                    item.Items = OrgnizeMenu(dtMenu, code, dtHuabiao);
                }
                items.Add(item);

                // Descendants are added to defaultWindows during the recursion above, so each item
                // is queued after its descendants and default views open children first.
                if (item.IsOpen)
                {
                    defaultWindows.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// 表格目录中父表种为 parentCode 的表种；有下级的为目录，其余打开表格视图
        /// </summary>
        private List<MenuItemData> OrgnizeHuabiao(DataTable dtHuabiao, string parentCode)
        {
            var items = new List<MenuItemData>();
            if (dtHuabiao == null)
            {
                return items;
            }
            // Catalog rows are taken in table order, with quotes escaped the same way as in
            // OrgnizeMenu.
            foreach (DataRow row in dtHuabiao.Select("PARENT_BBZLDM='" + parentCode.Replace("'", "''") + "'"))
            {
                string bbzlDm = row["BBZL_DM"].ToString();
                // A row that names itself as its own parent is treated as a leaf, which stops
                // recursion on that self-reference.
                var children = bbzlDm == parentCode ? new List<MenuItemData>(0) : OrgnizeHuabiao(dtHuabiao, bbzlDm);
                // Nodes with children are directories, with an empty ID and no DataID; leaves open
                // HuaBiaoView for their table kind and can always be closed.
                items.Add(new MenuItemData
                {
                    ID = children.Count > 0 ? string.Empty : HUABIAO_VIEW_ID,
                    Header = row["TITLE"].ToString(),
                    DataID = children.Count > 0 ? null : bbzlDm,
                    AllowCloseWindow = true,
                    IsExpanded = false,
                    Items = children
                });
            }
            return items;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Backing fields for the properties above; the constructor sets rootCmds and cmds to empty
        /// lists.
        /// </summary>
        private ICommand menuClickCommand;
        private List<MenuItemData> rootCmds;
        private MenuItemData selectedRootCmd;
        private List<MenuItemData> cmds;
        private TabItemData selectedTabItem;

        #endregion Fields

        /// <summary>
        /// 传给菜单视图的参数（ParamsData）：当前菜单项
        /// </summary>
        public class Helper
        {
            /// <summary>
            /// 当前菜单项；DataID 为表种代码
            /// </summary>
            public MenuItemData CurrentMenuItemData { get; set; }
        }
    }
}
