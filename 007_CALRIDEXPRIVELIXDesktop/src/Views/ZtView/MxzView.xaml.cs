using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// MxzView.xaml 的交互逻辑
    /// </summary>
    public partial class MxzView : MVVMUserControl
    {
        public MxzView()
        {
            InitializeComponent();
        }
        public MxzView(MxzViewModel vm):base(vm)
        {
            InitializeComponent();
        }
        /// <summary>
        /// The tree height is set first because the grid height is derived from it. For example, a
        /// 1266 by 800 host gives a grid width of 1000, a tree height of 760 and a grid height of
        /// 735.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 266;
            treeview.Height = ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40;
            dg1.Height = treeview.Height - 25;
        }
    }
}
