/*
 * Code-behind for a window rather than a user control: its base MVVMWindow receives the
 * PzViewModel, and the parameterless constructor passes no view model to the base.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// PzView.xaml 的交互逻辑
    /// </summary>
    public partial class PzView : MVVMWindow
    {
        public PzView()
        {
            InitializeComponent();
        }
        public PzView(PzViewModel vm):base(vm)
        {
            InitializeComponent();
        }
    }
}
