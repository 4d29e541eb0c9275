/*
 * Window whose only constructor passes a ZtExcelDzViewModel to the MVVMWindow base and then loads
 * its XAML.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;
using System.Windows;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ZtExcelDzView.xaml 的交互逻辑
    /// </summary>
    public partial class ZtExcelDzView : MVVMWindow
    {
        public ZtExcelDzView(ZtExcelDzViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
