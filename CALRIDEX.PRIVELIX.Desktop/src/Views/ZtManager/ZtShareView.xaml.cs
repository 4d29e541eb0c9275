/*
 * Code-behind for a user control that can only be built from a ZtShareViewModel, which the base
 * MVVMUserControl receives before InitializeComponent builds the XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ZtShareView.xaml 的交互逻辑
    /// </summary>
    public partial class ZtShareView : MVVMUserControl
    {
        public ZtShareView(ZtShareViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
