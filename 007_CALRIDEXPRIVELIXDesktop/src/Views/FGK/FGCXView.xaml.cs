using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FGK;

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
    }
}
