using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// MxzView.xaml 的交互逻辑
    /// </summary>
    public partial class MxzView : MVVMUserControl
    {
        public MxzView()
        {
            InitializeComponent();
        }
        public MxzView(MxzViewModel vm):base(vm)
        {
            InitializeComponent();
        }
        /// <summary>
        /// The tree height is set first because the grid height is derived from it. For example, a
        /// 1266 by 800 host gives a grid width of 1000, a tree height of 760 and a grid height of
        /// 735.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 266);
            treeview.Height = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40);
            dg1.Height = System.Math.Max(0, treeview.Height - 25);
        }

        /// <summary>
        /// Stands in for a pager control: gives the view model the command that loads the page in
        /// PageIndex (its query commands call it after resetting to page 1).
        /// </summary>
        private void MVVMUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MxzViewModel vm = DataContext as MxzViewModel;
            if (vm != null)
            {
                vm.NaviagePageCommand = new DelegateCommand(() => vm.PageChangedCommand.Execute(vm.PageIndex));
            }
        }

        /// <summary>
        /// Previous / next page buttons (Tag -1 or 1); the page stays within 1 and the last page of
        /// TotalRecords.
        /// </summary>
        private void Page_Click(object sender, RoutedEventArgs e)
        {
            MxzViewModel vm = DataContext as MxzViewModel;
            uint page = vm == null ? 0 : ViewServices.PageButtons.Step(sender, vm.PageIndex, vm.PageSize, vm.TotalRecords);
            if (page > 0)
            {
                vm.PageIndex = page;
                vm.PageChangedCommand.Execute(vm.PageIndex);
            }
        }
    }
}
