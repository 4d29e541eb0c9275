using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FGK;

namespace CALRIDEX.PRIVELIX.Desktop.Views.FGK
{
    /// <summary>
    /// FGMXView.xaml 的交互逻辑
    /// </summary>
    public partial class FGMXView
    {
        public FGMXView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model goes to the base class before InitializeComponent runs.
        /// </summary>
        public FGMXView(FGMXViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
