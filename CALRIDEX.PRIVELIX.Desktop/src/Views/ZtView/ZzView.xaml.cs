using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;
using CALRIDEX.PRIRORIO.WPF.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// ZzView.xaml 的交互逻辑
    /// </summary>
    public partial class ZzView : CALRIDEX.PRIRORIO.WPF.Controls.MVVMUserControl
    {
        public ZzView()
        {
            InitializeComponent();
        }

        public ZzView(ZzViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Needs this control inside a ContentControl that is itself inside a ContentControl,
            // or the casts throw. A host 1000 wide gives grids 734; a host narrower than 266
            // gives zero, since WPF rejects a negative Width.
            dg1.Width = System.Math.Max(0, (((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth) - 266);
            dg2.Width = dg1.Width;
            // Leaves 40 for the text above the tree.
            treeview.Height = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40);
            dg1.Height = treeview.Height;
            dg2.Height = treeview.Height;
        }

        private void NSDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = System.Math.Max(0, this.ActualWidth - 250);
        }

        /// <summary>
        /// Previous / next page buttons (Tag -1 or 1); the page stays within 1 and the last page of
        /// TotalRecords.
        /// </summary>
        private void Page_Click(object sender, RoutedEventArgs e)
        {
            ZzViewModel vm = DataContext as ZzViewModel;
            uint page = vm == null ? 0 : ViewServices.PageButtons.Step(sender, vm.PageIndex, vm.PageSize, vm.TotalRecords);
            if (page > 0)
            {
                vm.PageIndex = page;
                vm.PageChangedCommand.Execute(vm.PageIndex);
            }
        }
    }
}
