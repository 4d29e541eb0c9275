using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// FzzView.xaml 的交互逻辑
    /// </summary>
    public partial class FzzView : MVVMUserControl
    {
        public FzzView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Both constructors run InitializeComponent, and only this one passes a view model to the
        /// base.
        /// </summary>
        public FzzView(FzzViewModel vm):base(vm)
        {
            InitializeComponent();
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
