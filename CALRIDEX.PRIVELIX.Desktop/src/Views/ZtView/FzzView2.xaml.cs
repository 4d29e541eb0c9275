using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// FzzView2.xaml 的交互逻辑
    /// </summary>
    public partial class FzzView2 : MVVMUserControl
    {
        public FzzView2()
        {
            InitializeComponent();
        }
        public FzzView2(FzzViewModel2 vm):base(vm)
        {
            InitializeComponent();
        }
        /// <summary>
        /// This sizes the grid the same way as TzView but with a smaller height margin, so a 1000
        /// by 700 host gives 985 by 660. Both parents must be ContentControls.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 15);
            dg1.Height = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40);
        }

        /// <summary>
        /// Previous / next page buttons (Tag -1 or 1); the page stays within 1 and the last page of
        /// TotalRecords.
        /// </summary>
        private void Page_Click(object sender, RoutedEventArgs e)
        {
            FzzViewModel2 vm = DataContext as FzzViewModel2;
            uint page = vm == null ? 0 : ViewServices.PageButtons.Step(sender, vm.PageIndex, vm.PageSize, vm.TotalRecords);
            if (page > 0)
            {
                vm.PageIndex = page;
                vm.PageChangedCommand.Execute(vm.PageIndex);
            }
        }

        /// <summary>
        /// Runs the command bound to the sender's Tag when its selection changes (the view model
        /// loads the chosen category's items, or takes the chosen item's name, in that command).
        /// </summary>
        private void RunTagCommand(object sender, SelectionChangedEventArgs e)
        {
            ViewServices.TagCommand.Run(sender);
        }
    }
}
