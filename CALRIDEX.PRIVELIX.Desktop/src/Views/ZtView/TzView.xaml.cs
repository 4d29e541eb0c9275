using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// TzView.xaml 的交互逻辑
    /// </summary>
    public partial class TzView : MVVMUserControl
    {
        public TzView()
        {
            InitializeComponent();
        }
        public TzView(TzViewModel vm):base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both the parent and its parent must be ContentControls, otherwise the cast throws. For
        /// example, a 1000 by 700 host gives a grid of 985 by 635.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 15);
            dg1.Height = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 65);
        }

        /// <summary>
        /// Stands in for a pager control: gives the view model the command that loads the page in
        /// PageIndex (its query commands call it after resetting to page 1).
        /// </summary>
        private void MVVMUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TzViewModel vm = DataContext as TzViewModel;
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
            TzViewModel vm = DataContext as TzViewModel;
            uint page = vm == null ? 0 : ViewServices.PageButtons.Step(sender, vm.PageIndex, vm.PageSize, vm.TotalRecords);
            if (page > 0)
            {
                vm.PageIndex = page;
                vm.PageChangedCommand.Execute(vm.PageIndex);
            }
        }
    }
}
