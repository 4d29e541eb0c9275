/*
 * Window whose only constructor passes a ZtImpViewModel to the MVVMWindow base and then loads its
 * XAML.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;
using System.Windows;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ZtImpView.xaml 的交互逻辑
    /// </summary>
    public partial class ZtImpView : MVVMWindow
    {
        public ZtImpView(ZtImpViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
