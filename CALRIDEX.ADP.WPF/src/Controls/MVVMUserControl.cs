using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// MVVM用户控件: its DataContext is its view model, whose requests it answers; once loaded, the
    /// window that hosts it becomes the view model's Window.
    /// </summary>
    public class MVVMUserControl : UserControl, IView
    {
        private readonly ViewModelBase viewModel;
        private readonly Overlay progressBar;

        /// <summary>
        /// 构造函数 (without a view model)
        /// </summary>
        public MVVMUserControl()
            : this(null)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">视图模型 (may be null)</param>
        public MVVMUserControl(ViewModelBase vm)
        {
            progressBar = new Overlay(this, true);
            viewModel = vm;
            if (vm != null)
            {
                DataContext = vm;
                new ViewRequestHandler(this, vm, progressBar);
                Loaded += MVVMUserControl_HostLoaded;
            }
        }

        /// <summary>
        /// 视图类型
        /// </summary>
        public ViewType ViewType
        {
            get { return ViewType.NormalView; }
        }

        /// <summary>
        /// 视图模型
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// 显示进度条 (the same one the view model's ShowProgressBarRequest shows)
        /// </summary>
        public void ShowProgressBar()
        {
            progressBar.Show();
        }

        /// <summary>
        /// 关闭进度条
        /// </summary>
        public void CloseProgressBar()
        {
            progressBar.Hide();
        }

        private void MVVMUserControl_HostLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                viewModel.Window = window;
            }
        }
    }
}
