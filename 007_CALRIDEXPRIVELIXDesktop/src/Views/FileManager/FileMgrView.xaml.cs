using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FileManager;

namespace CALRIDEX.PRIVELIX.Desktop.Views.FileManager
{
    /// <summary>
    /// FileMgrView.xaml 的交互逻辑
    /// </summary>
    public partial class FileMgrView
    {
        public FileMgrView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model goes to the base class before InitializeComponent runs.
        /// </summary>
        public FileMgrView(FileMgrViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
