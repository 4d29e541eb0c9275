/*
 * Project main window that hosts tab pages and protects unsaved work. Showing and closing it shows
 * and hides an overlay on an owning MVVMWindow, and minimizing it also minimizes the application's
 * main window. Before the window or a single tab closes, GetSaver looks for an ISaver with pending
 * changes. The user then chooses to save, discard or cancel, and a failed save or a cancel keeps
 * the window or tab open.
 */
using System;
using System.ComponentModel;
using CALRIDEX.PRIRORIO.Core.Domain;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Project;



namespace CALRIDEX.PRIVELIX.Desktop.Views.Project
{
    /// <summary>
    /// 主Windows视图
    /// </summary>
    public partial class ProjectMainView
    {
        /// <summary>
        /// Fixed HTML page with a single image link, rendered into wbQQ by the constructor through
        /// NavigateToString; MainWindowView holds the same markup.
        /// </summary>
        private String _content =  @"
            <html>
            <head>
                <title>qq</title>
            </head>
            <body  scroll=""no"">
                <a style=""position:absolute;width:auto;left:0; margin-left:0px;right:auto;margin-right:auto;height:auto;top:0;margin-top:0px;bottom:auto;margin-bottom:auto;""
                   href=""tencent://message/?Menu=yes&amp;uin=10000001&amp;Service=58&amp;SigT=SIGT_PLACEHOLDER&amp;SigU=SIGU_PLACEHOLDER"">
                    <img border=""0"" alt=""QQ""  src=""http://www.service.example/wz/work/app/images/qq.jpg"" />
                </a>
            </body>
            </html>";

        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectMainView()
            : this(null)
        {
        }

        public ProjectMainView(ProjectMainViewModel vm)
            : base(vm)
        {
            InitializeComponent();

            // Loaded and Closed are paired so the overlay shown on the owner is removed again, and
            // Activated undoes a minimize.
            Loaded += ProjectMainView_Loaded;
            Closing += ProjectMainView_Closing;
            Closed += ProjectMainView_Closed;
            Activated += MVVMWindow_Activated;

            this.StateChanged += MVVMWindow_StateChanged;


            wbQQ.NavigateToString(_content);
        }


        void ProjectMainView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only an owner of type MVVMWindow gets the overlay; with no owner, or another kind of
            // owner, nothing happens.
            MVVMWindow window = Owner as MVVMWindow;
            if (window == null)
                return;
            window.ShowOverlay();
        }

        /// <summary>
        /// 关闭事件处理
        /// </summary>
        void ProjectMainView_Closing(object sender, CancelEventArgs e)
        {
            // result carries over between tabs: once the user ticks the apply-to-all option
            // (SameAction), later tabs reuse that answer instead of prompting again.
            MessageDialogResult result = null;
            TabItemData itemData;
            ISaver saver;
            foreach (object obj in tabCtrl.Items)
            {
                itemData = obj as TabItemData;
                saver = GetSaver(itemData);
                if (saver != null)
                {
                    if (result == null || (result != null && result.SameAction == false))
                    {
                        result = MessageDialog.Show(true, "\"" + itemData.Header + "\"数据已更改，\r\n是否保存？", "提示信息", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question, this, "应用于后续的所有的操作", "保存", "不保存");
                    }

                    switch (result.MessageBoxResult)
                    {
                        case System.Windows.MessageBoxResult.Yes:
                            // A failed save cancels the whole close and stops checking further
                            // tabs, while tabs already saved stay saved.
                            if (saver.Save() == false)
                            {
                                e.Cancel = true;
                                return;
                            }
                            break;
                        case System.Windows.MessageBoxResult.No:
                            //不保存
                            if (result.SameAction)
                            {
                                return;
                            }
                            break;
                        case System.Windows.MessageBoxResult.Cancel:
                            e.Cancel = true;
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// 关闭处理
        /// </summary>
        void ProjectMainView_Closed(object sender, EventArgs e)
        {
            MVVMWindow window = Owner as MVVMWindow;
            if (window == null)
                return;
            window.HideOverlay();
        }

        /// <summary>
        /// Minimizing this window also minimizes Application.Current.MainWindow, so both leave the
        /// screen together.
        /// </summary>
        void MVVMWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        /// <summary>
        /// When the window comes back to the front while minimized, it is restored as Maximized,
        /// not to its previous size.
        /// </summary>
        void MVVMWindow_Activated(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        /// <summary>
        /// Close check for a single tab: it shows a plain Yes/No/Cancel prompt without the
        /// apply-to-all option, and any answer other than Yes or Cancel lets the tab close unsaved.
        /// </summary>
        void NSTabControl_TabItemClosing(object sender, NSTabItemCancelEventArgs e)
        {
            NSTabItem tabItem = sender as NSTabItem;
            if (tabItem == null)
                return;
            TabItemData itemData = tabItem.Content as TabItemData;
            ISaver saver = GetSaver(itemData);
            if (saver == null)
                return;
            var result = MessageDialog.Show("\"" + tabItem.Header + "\"数据已更改，\r\n是否保存？", "提示信息", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question, this, "保存", "不保存");
            switch (result)
            {
                case System.Windows.MessageBoxResult.Yes:
                    if (saver.Save() == false)
                    {
                        e.Cancel = true;
                        return;
                    }
                    break;
                case System.Windows.MessageBoxResult.Cancel:
                    e.Cancel = true;
                    return;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a saver only when the tab has unsaved changes. The view model is checked before
        /// the view itself, and a null item, content that is not an IView, no ISaver, or Changed
        /// being false all give null.
        /// </summary>
        private ISaver GetSaver(TabItemData itemData)
        {
            if (itemData == null)
                return null;
            var view = itemData.Content as CALRIDEX.PRIRORIO.WPF.MVVM.IView;
            if (view == null)
                return null;
            var saver = view.ViewModel as ISaver;
            if (saver == null)
                saver = view as ISaver;
            if (saver == null || !saver.Changed)
                return null;

            return saver;
        }
    }
}
