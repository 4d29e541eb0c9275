using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz;
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Zwtz
{
    /// <summary>
    /// ShtzView.xaml 的交互逻辑
    /// </summary>
    public partial class ShtzView : MVVMUserControl
    {
        public ShtzView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the view with its ShtzViewModel, while the parameterless constructor runs
        /// InitializeComponent without handing any view model to the base.
        /// </summary>
        public ShtzView(ShtzViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
