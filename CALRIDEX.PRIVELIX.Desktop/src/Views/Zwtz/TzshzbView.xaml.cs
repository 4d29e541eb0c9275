/*
 * Code-behind for a user control that passes its TzshzbViewModel to the base MVVMUserControl and
 * builds its XAML; unlike its sibling views in this folder, it gives the view model no grid or
 * style.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz;
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Zwtz
{
    /// <summary>
    /// TzshzbView.xaml 的交互逻辑
    /// </summary>
    public partial class TzshzbView : MVVMUserControl
    {
        public TzshzbView()
        {
            InitializeComponent();
        }
        public TzshzbView(TzshzbViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

    }
}
