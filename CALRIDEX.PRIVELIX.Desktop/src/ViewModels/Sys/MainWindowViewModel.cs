/*
 * Drives the main shell window: it loads the permitted function list in the background, turns the
 * flat table into a menu tree, and opens menu entries either as owned windows or as tabs that are
 * reused by ID. Init starts a one-minute clock and shows the progress bar. When loading completes,
 * it fills MainMenuSource and then opens the auto-open entries through the same MenuClick path a
 * user click takes. OrgnizeMenu and OpenDefaultWindow share the defaultWindows list: the first
 * fills it on the worker thread, and the second reads it after the worker has finished. The
 * remaining commands raise dialogs or window requests, restart or exit the process, or start
 * external files.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    /// <summary>
    /// 主窗口ViewModel
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Created and started in Init rather than in the constructor; each one-minute tick
        /// refreshes DateString, so the shown date changes within a minute of midnight.
        /// </summary>
        private DispatcherTimer timer;
        // 当前时间
        private string dateString;

        // 隐藏主菜单开关是否选中
        private bool isMainMenuChecked;

        #endregion Members

        #region Properties

        // 主菜单
        public List<MenuItemData> MainMenuSource
        {
            get { return mainMenuSource; }
            // The list is replaced as a whole rather than changed in place, because List raises no
            // collection notifications; the property-changed event is what makes the bound menu
            // refresh.
            private set
            {
                mainMenuSource = value;

                RaisePropertyChanged("MainMenuSource");
            }
        }

        // Tab页
        public ObservableCollection<TabItemData> TabSource { get; set; }

        // 被选中的Tab页
        public TabItemData SelectedTabItem
        {
            get { return selectedTabItem; }
            // Stores the value only when null-ness changes or the ID differs, so assigning a
            // different instance with the same ID keeps the existing tab object; the change
            // notification is raised on every call, even when nothing was stored.
            set
            {
                // 解决不能选中第一个Tab页的问题
                if ((value == null && selectedTabItem != null) ||
                    (value != null && (selectedTabItem == null || (selectedTabItem != null && selectedTabItem.ID != value.ID))))
                {
                    selectedTabItem = value;
                }

                RaisePropertyChanged("SelectedTabItem");
            }
        }

        public string DateString
        {
            get { return dateString; }
            set
            {
                if (value != dateString)
                {
                    dateString = value;

                    RaisePropertyChanged("DateString");
                }
            }
        }

        public bool IsMainMenuChecked
        {
            get { return isMainMenuChecked; }
            set
            {
                if (isMainMenuChecked != value)
                {
                    isMainMenuChecked = value;

                    RaisePropertyChanged("IsMainMenuChecked");
                }
            }
        }

        public string MainMenuVisibility
        {
            get { return mainMenuVisibility; }
            set
            {
                if (value != mainMenuVisibility)
                {
                    mainMenuVisibility = value;

                    RaisePropertyChanged("MainMenuVisibility");
                }
            }
        }
        /// <summary>
        /// Holds the name of a System.Windows.Visibility member as text and starts as "Visible".
        /// </summary>
        private string mainMenuVisibility = "Visible";

        public MenuItemData SelectedMenuItem
        {
            get { return selectedMenuItem; }
            set
            {
                if (value != selectedMenuItem)
                {
                    selectedMenuItem = value;

                    RaisePropertyChanged("SelectedMenuItem");
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Sets dateString directly, so no change notification is raised here; the format gives
        /// year-month-day followed by the full weekday name in the current culture. MainMenuSource
        /// starts as an empty list so bindings see a non-null source before Init finishes.
        /// </summary>
        public MainWindowViewModel()
        {
            dateString = DateTime.Now.ToString("yyyy-MM-dd dddd");
            TabSource = new ObservableCollection<TabItemData>();
            MainMenuSource = new List<MenuItemData>(0);
            defaultWindows = new List<MenuItemData>();
        }

        #region Commands

        // 菜单项点击命令
        public ICommand MenuClickCommand
        {
            get
            {
                if (menuClickCommand == null)
                {
                    // Typed command: the view passes the clicked MenuItemData as the parameter,
                    // which may be null.
                    menuClickCommand = new DelegateCommand<MenuItemData>(MenuClick);
                }

                return menuClickCommand;
            }
        }

        // 网络设置命令
        public ICommand NetSettingCommand
        {
            get
            {
                if (netSettingCommand == null)
                {
                    netSettingCommand = new DelegateCommand(() =>
                    {
                        ShowWindowRequest.Raise(new WindowOption { ID = "NetSettingView", Title = "网络设置", IsModalWindow = true, ParentWindow = Window });
                    });
                }

                return netSettingCommand;
            }
        }

        // 修改密码命令
        public ICommand ChangePasswordCommand
        {
            get
            {
                if (changePasswordCommand == null)
                {
                    changePasswordCommand = new DelegateCommand(() =>
                    {
                        ShowWindowRequest.Raise(new WindowOption { ID = "ChangePasswordView", IsModalWindow = true, ParentWindow = Window });
                    });
                }

                return changePasswordCommand;
            }
        }

        // 更换用户命令
        public ICommand ChangeUserCommand
        {
            get
            {
                if (changeUserCommand == null)
                {
                    changeUserCommand = new DelegateCommand(() =>
                    {
                        var msgboxNotification = new MessageBoxNotification
                        {
                            Content = "您确定要更换用户吗?",
                            Button = MessageBoxButton.OKCancel,
                            Icon = MessageBoxImage.Question,
                            ParentWindow = Window
                        };

                        ShowDialogRequest.Raise(msgboxNotification);
                        // Only an explicit Cancel result stops here; any other result continues to
                        // the restart.
                        if (msgboxNotification.Result == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        // Shuts down with exit code 0 and, once App_Exit has released the
                        // single-instance mutex, restarts the running executable with the same
                        // startup arguments, so the user sees a fresh login rather than switching
                        // accounts in place.
                        var exePath = Assembly.GetExecutingAssembly().Location;
                        // The handler is attached before Shutdown is called so that it runs during
                        // the exit sequence; exePath is read up front and captured by the closure.
                        System.Windows.Application.Current.Exit += (s, e) =>
                        {
                            if (Application.AppContext.StartupArgs == null)
                            {
                                System.Diagnostics.Process.Start(exePath);
                            }
                            else
                            {
                                // The stored startup arguments are joined with single spaces into
                                // one command-line string for the new process.
                                System.Diagnostics.Process.Start(exePath, string.Join(" ", Application.AppContext.StartupArgs));
                            }
                        };

                        System.Windows.Application.Current.Shutdown(0);
                    });
                }

                return changeUserCommand;
            }
        }

        // 检查新版本命令
        public ICommand CheckNewVersionCommand
        {
            get
            {
                if (checkNewVerCommand == null)
                {
                    checkNewVerCommand = new DelegateCommand(() =>
                    {
                        // The upgrade executable is expected in the application base directory;
                        // when it is present it is started as a separate process and this
                        // application keeps running.
                        string upgradeExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CALRIDEX.PRIVELIX.Upgrade.exe");
                        if (!File.Exists(upgradeExe))
                        {
                            ShowDialogRequest.Raise(new MessageBoxNotification { Content = "升级程序缺失，请重新安装", ParentWindow = Window });
                            return;
                        }

                        System.Diagnostics.Process.Start(upgradeExe);
                    });
                }

                return checkNewVerCommand;
            }
        }

        // 帮助命令
        public ICommand HelpCommand
        {
            get
            {
                if (helpCommand == null)
                {
                    helpCommand = new DelegateCommand(() =>
                    {
                        // The path is docs/help.pdf under the application base directory; a
                        // missing file produces an information message instead of a call to
                        // Process.Start.
                        string chmPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "docs", "help.pdf");
                        if (!File.Exists(chmPath))
                        {
                            ShowDialogRequest.Raise(new MessageBoxNotification
                            {
                                Icon = MessageBoxImage.Asterisk,
                                Content = "帮助文件未找到",
                                ParentWindow = Window,
                            });
                            return;
                        }

                        System.Diagnostics.Process.Start(chmPath);
                    });
                }

                return helpCommand;
            }
        }

        // 关于命令
        public ICommand AboutCommand
        {
            get
            {
                if (aboutCommand == null)
                {
                    aboutCommand = new DelegateCommand(() =>
                    {
                        ShowWindowRequest.Raise(new WindowOption { ID = "AboutView", IsModalWindow = true, ParentWindow = Window });
                    });
                }

                return aboutCommand;
            }
        }

        // 法规查询命令
        public ICommand FGCXCommand
        {
            get
            {
                if (fgcxCommand == null)
                {
                    fgcxCommand = new DelegateCommand(() =>
                    {
                        // Unlike the other window requests, this one is not modal, so the main
                        // window stays usable while it is open.
                        ShowWindowRequest.Raise(new WindowOption { ID = "FGCXView", Title = "法规查询", IsModalWindow = false, ParentWindow = Window });
                    });
                }

                return fgcxCommand;
            }
        }

        // 显示/隐藏主菜单
        public ICommand MainMenuVisibleCommand
        {
            get
            {
                if (mainMenuVisibleCommand == null)
                {
                    mainMenuVisibleCommand = new DelegateCommand(() =>
                    {
                        // Reads the field, so it relies on the binding having already written
                        // IsMainMenuChecked before the command runs: checked collapses the menu,
                        // unchecked shows it.
                        if (isMainMenuChecked)
                        {
                            MainMenuVisibility = "Collapsed";
                        }
                        else
                        {
                            MainMenuVisibility = "Visible";
                        }
                    });
                }

                return mainMenuVisibleCommand;
            }
        }

        #endregion Commands

        #region Methods

        public override void Init()
        {
            base.Init();

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMinutes(1);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();

            // Every branch of the completion handler below closes the progress bar, including the
            // error branch.
            ShowProgressBarRequest.Raise(null);

            // rtv and menus are captured locals that are written on the worker thread and read in
            // RunWorkerCompleted, which runs only after DoWork has finished.
            ReturnValue<DataSet> rtv = null;
            List<MenuItemData> menus = null;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                rtv = FunctionMgr.GetFunctionList();
                // These early returns leave menus null; if rtv reported success, the completion
                // handler then collapses the menu.
                if (!rtv.Success)
                {
                    return;
                }

                DataTable dtMenu = rtv.Data.Tables["ITEM"];
                if (dtMenu == null)
                {
                    return;
                }

                // Builds the tree from the ITEM table, starting at the rows whose parent code
                // equals the fixed root code; as a side effect it fills defaultWindows.
                menus = OrgnizeMenu(dtMenu.DefaultView, "CP02009");
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // When DoWork throws, rtv can still be null here, so the exception in e.Error is
                // reported first.
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = e.Error.Message,
                        ParentWindow = Window
                    });
                    return;
                }

                // Outcomes: success with a non-empty tree shows the menu and opens the default
                // windows; success with an empty tree or a missing ITEM table collapses the menu;
                // failure shows rtv.Message. For example, an ITEM table with no rows under the
                // root code yields an empty list, so Count is 0 and the menu collapses.
                if (rtv.Success)
                {
                    if (menus != null)
                    {
                        // Copied into a new list and assigned through the setter so the change
                        // notification fires, before the default windows are opened.
                        MainMenuSource = new List<MenuItemData>(menus);
                        OpenDefaultWindow();
                        if (MainMenuSource.Count == 0)
                        {
                            MainMenuVisibility = "Collapsed";
                        }
                    }
                    else
                    {
                        MainMenuVisibility = "Collapsed";
                    }

                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = rtv.Message,
                        ParentWindow = Window
                    });
                }
            };

            worker.RunWorkerAsync();
        }

        public override void OnClosing(CancelEventArgs e)
        {
            // base.OnClosing runs first, and this method only ever sets Cancel to true, so a
            // cancel set earlier stays in place.
            base.OnClosing(e);

            var msgNotification = new MessageBoxNotification
            {
                Content = "您确定要退出系统吗?",
                Button = MessageBoxButton.OKCancel,
                Icon = MessageBoxImage.Question,
                ParentWindow = Window
            };

            ShowDialogRequest.Raise(msgNotification);

            // Any result other than OK keeps the window open.
            if (msgNotification.Result != MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
        }

        #region Private Methods

        private void MenuClick(MenuItemData item)
        {
            // The selection is recorded before any checks, so clicking an entry without an ID
            // still updates SelectedMenuItem.
            SelectedMenuItem = item;

            if (item == null || string.IsNullOrWhiteSpace(item.ID))
            {
                return;
            }

            var window = new WindowOption { ID = item.ID, Title = item.Header, Content = item.Params, IsModalWindow = item.IsModalWindow };
            // MVVMHelper resolves the view from the option's ID; a null result means nothing is
            // shown.
            var view = MVVMHelper.GetView(window);
            if (view == null)
            {
                return;
            }

            // Only modal windows and normal views are handled; any other ViewType opens nothing.
            switch (view.ViewType)
            {
                case ViewType.ModalWindow:
                    // The view is owned by the main window, and item.IsModalWindow is passed on to
                    // decide how it is shown.
                    var mvvmWindow = view as CALRIDEX.PRIRORIO.WPF.Controls.MVVMWindow;
                    mvvmWindow.Owner = Window;
                    MVVMHelper.ShowWindow(mvvmWindow, item.IsModalWindow);
                    break;
                case ViewType.NormalView:
                    // Tabs are unique by ID: a second click on the same entry selects the existing
                    // tab instead of creating another view.
                    var existTab = TabSource.OfType<TabItemData>().Where(tab => tab.ID == item.ID);
                    if (existTab.Any())
                    {
                        SelectedTabItem = existTab.First();
                    }
                    else
                    {
                        SelectedTabItem = new TabItemData
                        {
                            ID = item.ID,
                            Header = item.Header,
                            Content = view as UIElement,
                            AllowClose = item.AllowCloseWindow
                        };
                        TabSource.Add(SelectedTabItem);
                    }
                    break;
            }
        }

        private void OpenDefaultWindow()
        {
            // Each flagged entry goes through MenuClick, so normal views become tabs, the last
            // normal view opened stays selected, and SelectedMenuItem ends as the last entry.
            var result = from item in defaultWindows
                         where item.IsOpen
                         select item;
            result.ToList().ForEach(item => { MenuClick(item); });
        }

        /// <summary>
        /// Builds one menu level recursively: RowFilter keeps the rows whose FMLBM equals parentID,
        /// ordered by SXH, and each row's MLBM becomes the parentID for its children. For example,
        /// a row with MLBM "A" gets as Items every row whose FMLBM is "A". ID comes from GNBM, and
        /// the header is GNMC unless that is DBNull or blank, in which case MLMC is used. Rows
        /// whose SFZY is "Y" are marked IsOpen and also appended to defaultWindows.
        /// </summary>
        private List<MenuItemData> OrgnizeMenu(DataView dv, string parentID)
        {
            List<MenuItemData> items = new List<MenuItemData>();

            dv.RowFilter = "FMLBM='" + parentID + "'";
            dv.Sort = "SXH";
            foreach (DataRowView rowView in dv)
            {
                MenuItemData item = new MenuItemData
                {
                    ID = rowView["GNBM"].ToString(),
                    Header = rowView["GNMC"] == DBNull.Value || string.IsNullOrWhiteSpace(rowView["GNMC"].ToString()) ? rowView["MLMC"].ToString() : rowView["GNMC"].ToString(),
                    IsOpen = rowView["SFZY"].ToString() == "Y",
                    IsExpanded = true,
                };

                item.Items = OrgnizeMenu(dv, rowView["MLBM"].ToString());
                items.Add(item);

                if (item.IsOpen)
                {
                    defaultWindows.Add(item);
                }
            }
            return items;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Uses the same format as the constructor.
            DateString = DateTime.Now.ToString("yyyy-MM-dd dddd");
        }

        #endregion Private Methods

        #endregion Methods

        #region Fields

        // 菜单项点击命令
        private ICommand menuClickCommand;

        // 网络设置命令
        private ICommand netSettingCommand;

        // 修改密码命令
        private ICommand changePasswordCommand;

        // 更换用户命令
        private ICommand changeUserCommand;

        // 检查新版本命令
        private ICommand checkNewVerCommand;

        // 帮助命令
        private ICommand helpCommand;

        // 关于命令
        private ICommand aboutCommand;

        // 法规查询命令
        private ICommand fgcxCommand;

        private TabItemData selectedTabItem;

        private MenuItemData selectedMenuItem;
        private ICommand mainMenuVisibleCommand;
        private List<MenuItemData> mainMenuSource;
        /// <summary>
        /// Holds the entries whose SFZY is "Y"; OrgnizeMenu collects them and OpenDefaultWindow
        /// opens them.
        /// </summary>
        private List<MenuItemData> defaultWindows;

        #endregion Fields
    }
}
