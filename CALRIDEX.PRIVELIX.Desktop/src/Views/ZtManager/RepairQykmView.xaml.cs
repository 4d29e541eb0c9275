/*
 * Window for the RepairQykmView XAML, built either without a view model or with a
 * RepairQykmViewModel that is passed to the MVVMWindow base constructor.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;
using System.Windows;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// RepairQykmView.xaml 的交互逻辑
    /// </summary>
    public partial class RepairQykmView : MVVMWindow
    {
        public RepairQykmView()
        {
            InitializeComponent();
        }
        public RepairQykmView(RepairQykmViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
