/*
 * Code-behind that builds the view from its XAML and hands the given FileUpAndDownViewModel to the
 * base view; it declares no parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FileManager;
using System.Collections.Concurrent;

namespace CALRIDEX.PRIVELIX.Desktop.Views.FileManager
{
    /// <summary>
    /// FileUpAndDownView.xaml 的交互逻辑
    /// </summary>
    public partial class FileUpAndDownView
    {
        public FileUpAndDownView(FileUpAndDownViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
