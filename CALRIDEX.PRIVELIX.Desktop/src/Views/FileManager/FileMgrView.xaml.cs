using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FileManager;
using System.Windows.Input;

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

        /// <summary>
        /// Double-click runs the view model command held in the control's Tag (MouseDoubleClick also fires when an
        /// item has handled the click).
        /// </summary>
        void RunTagCommand(object sender, MouseButtonEventArgs e)
        {
            ViewServices.TagCommand.Run(sender);
        }
    }
}
