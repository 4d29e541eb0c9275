using System;
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    public partial class TODOListView
    {
        public TODOListView()
        {
            InitializeComponent();
        }

        public TODOListView(TODOListViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain auto-property without change notification, so bindings will not see later
        /// assignments.
        /// </summary>
        public String Title { get; set; }

        /// <summary>
        /// A double-click selects the row (DoubleClickCommand) and opens it through the view model's handler, which
        /// acts on a click count of 2. WPF counts clicks on button-down only (button-up always reports 1), so the
        /// handler is given the button-down event.
        /// </summary>
        void Bd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as TODOListViewModel;
            if (vm == null)
            {
                return;
            }
            if (e.ClickCount == 2)
            {
                vm.DoubleClickCommand.Execute(((FrameworkElement)sender).DataContext);
            }
            vm.Bd_MouseLeftButtonUp(sender, e);
        }
    }
}
