using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Dgsjly;
using CALRIDEX.PRIVELIX.Desktop.ValidationRule;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Dgsjly
{
    public partial class DgYezView
    {
        public DgYezView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// base(vm) runs before the body, so the view model is handed over before the XAML loads.
        /// </summary>
        public DgYezView(DgYezViewModel vm) : base(vm)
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
    }
}
