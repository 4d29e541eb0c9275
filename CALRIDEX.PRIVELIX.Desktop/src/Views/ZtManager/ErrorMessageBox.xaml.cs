/*
 * Window for the ErrorMessageBox XAML, built either without a view model or with an
 * ErrorMessageBoxViewModel that is passed to the MVVMWindow base constructor.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;
using System.Windows;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ErrorMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorMessageBox : MVVMWindow
    {
        public ErrorMessageBox()
        {
            InitializeComponent();
        }
        public ErrorMessageBox(ErrorMessageBoxViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
