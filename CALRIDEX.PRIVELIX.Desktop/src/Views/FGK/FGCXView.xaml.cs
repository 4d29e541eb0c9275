using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FGK;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace CALRIDEX.PRIVELIX.Desktop.Views.FGK
{
    /// <summary>
    /// FGCXView.xaml 的交互逻辑
    /// </summary>
    public partial class FGCXView
    {
        public FGCXView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model goes to the base class before InitializeComponent runs.
        /// </summary>
        public FGCXView(FGCXViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Double-click runs the view model command held in the control's Tag (MouseDoubleClick also fires when an
        /// item has handled the click).
        /// </summary>
        void RunTagCommand(object sender, MouseButtonEventArgs e)
        {
            ViewServices.TagCommand.Run(sender);
        }

        /// <summary>
        /// Stands in for the pager control: it hands the view model its navigation command (load the page in
        /// PageIndex) and a page size.
        /// </summary>
        void FGCXView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as FGCXViewModel;
            if (vm == null)
            {
                return;
            }
            if (vm.PageSize == 0)
            {
                vm.PageSize = 20;
            }
            vm.NaviagePageCommand = new DelegateCommand(() => vm.PageChangedCommand.Execute(vm.PageIndex));
        }

        /// <summary>
        /// Steps the page by the button's Tag (-1 previous, 1 next) and loads it; no page before the first.
        /// </summary>
        void Page_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as FGCXViewModel;
            if (vm == null)
            {
                return;
            }
            long page = vm.PageIndex + int.Parse((string)((FrameworkElement)sender).Tag);
            if (page < 1)
            {
                return;
            }
            vm.PageIndex = (uint)page;
            vm.PageChangedCommand.Execute(vm.PageIndex);
        }
    }
}
