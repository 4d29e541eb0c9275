/*
 * Code-behind for a user control that, once its XAML is built, gives the HzxmSjhzViewModel direct
 * references to the dgOffsetSummaryTable grid and the dgCell cell style.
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
    /// HzxmSjhz.xaml 的交互逻辑
    /// </summary>
    public partial class HzxmSjhz : MVVMUserControl
    {
        public HzxmSjhz()
        {
            InitializeComponent();
        }
        public HzxmSjhz(CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz.HzxmSjhzViewModel vm)
            : base(vm)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the grid field and the resources that
            // FindResource searches exist only after it runs.
            vm._grid = this.dgOffsetSummaryTable;
            vm._cell = (Style)this.FindResource("dgCell");

        }
    }

   
}
