/*
 * Code-behind for a user control that passes its ZtQuoteViewModel to the base MVVMUserControl
 * constructor and then builds the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ZtQuoteView.xaml 的交互逻辑
    /// </summary>
    public partial class ZtQuoteView : MVVMUserControl
    {
        public ZtQuoteView(ZtQuoteViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the other constructor with a null view model, so InitializeComponent still
        /// runs exactly once.
        /// </summary>
        public ZtQuoteView()
            : this(null)
        {

        }
    }
}
