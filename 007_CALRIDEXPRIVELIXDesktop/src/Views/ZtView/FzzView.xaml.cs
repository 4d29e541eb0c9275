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
    }
}
