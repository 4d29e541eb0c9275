/*
 * Code-behind for a user control that hands its OffsetSummaryViewModel the dgOffsetSummaryTable
 * grid and the dgCell cell style after the XAML is built.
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
    /// OffsetSummaryView.xaml 的交互逻辑
    /// </summary>
    public partial class OffsetSummaryView : MVVMUserControl
    {
        /// <summary>
        /// Without a view model, no grid or style is handed over.
        /// </summary>
        public OffsetSummaryView()
        {
            InitializeComponent();
        }
        public OffsetSummaryView(CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz.OffsetSummaryViewModel vm)
            : base(vm)
        {
            InitializeComponent();
            vm._grid = this.dgOffsetSummaryTable;
            // FindResource searches this control's resources and then its ancestors' resources,
            // and throws if dgCell is not found.
            vm._cell = (Style)this.FindResource("dgCell");

        }
    }

   
}
