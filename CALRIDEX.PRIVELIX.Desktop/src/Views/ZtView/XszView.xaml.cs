/*
 * Code-behind for a user control with two constructors: one hands an XszViewModel to the base
 * MVVMUserControl and the other passes none, and both then run InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// XszView.xaml 的交互逻辑
    /// </summary>
    public partial class XszView : MVVMUserControl
    {
        public XszView()
        {
            InitializeComponent();
        }
        public XszView(XszViewModel vm):base(vm)
        {
            InitializeComponent();
        }
    }
}
