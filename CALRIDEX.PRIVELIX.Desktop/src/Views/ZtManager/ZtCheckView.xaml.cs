/*
 * User control whose only constructor passes a ZtCheckViewModel to the MVVMUserControl base and
 * then loads its XAML.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;
using System.Windows;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ZtCheckView.xaml 的交互逻辑
    /// </summary>
    public partial class ZtCheckView : MVVMUserControl
    {
        public ZtCheckView(ZtCheckViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
