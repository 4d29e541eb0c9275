/*
 * Window for the ExcelZddzView XAML, built either without a view model or with an
 * ExcelZddzViewModel that is passed to the MVVMWindow base constructor.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager;
using System.Windows;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtManager
{
    /// <summary>
    /// ExcelZddzView.xaml 的交互逻辑
    /// </summary>
    public partial class ExcelZddzView : MVVMWindow
    {
        public ExcelZddzView()
        {
            InitializeComponent();
        }
        public ExcelZddzView(ExcelZddzViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
