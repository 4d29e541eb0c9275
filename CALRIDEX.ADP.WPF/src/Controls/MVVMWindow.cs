using System.ComponentModel;
using System.Windows;
using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// MVVM窗口: its DataContext is its view model, whose Window it becomes and whose requests it
    /// answers; closing it asks the view model's OnClosing first.
    /// </summary>
    public class MVVMWindow : Window, IView
    {
        private readonly ViewModelBase viewModel;
        private readonly Overlay overlay;

        /// <summary>
        /// 构造函数 (without a view model)
        /// </summary>
        public MVVMWindow()
            : this(null)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">视图模型 (may be null)</param>
        public MVVMWindow(ViewModelBase vm)
        {
            overlay = new Overlay(this, false);
            viewModel = vm;
            if (vm != null)
            {
                DataContext = vm;
                vm.Window = this;
                new ViewRequestHandler(this, vm, new Overlay(this, true));
                Closing += MVVMWindow_Closing;
            }
        }

        /// <summary>
        /// 视图类型
        /// </summary>
        public ViewType ViewType
        {
            get { return ViewType.ModalWindow; }
        }

        /// <summary>
        /// 视图模型
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// 显示遮罩: dims this window, e.g. while a child window is open.
        /// </summary>
        public void ShowOverlay()
        {
            overlay.Show();
        }

        /// <summary>
        /// 隐藏遮罩
        /// </summary>
        public void HideOverlay()
        {
            overlay.Hide();
        }

        private void MVVMWindow_Closing(object sender, CancelEventArgs e)
        {
            viewModel.OnClosing(e);
        }
    }
}
