/*
 * Code-behind for a user control whose two grids and tree view are resized to fit the
 * ContentControl two levels up each time this control's size changes.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// YezView.xaml 的交互逻辑
    /// </summary>
    public partial class YezView : MVVMUserControl
    {
        public YezView()
        {
            InitializeComponent();
        }
        public YezView(YezViewModel vm):base(vm)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Parent and its Parent must both be ContentControls, or the casts throw.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width is that ancestor's width less 266, floored at zero, so 1000 gives 734; dg2
            // copies it.
            dg1.Width = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 266);
            dg2.Width = dg1.Width;
            treeview.Height = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40);
            // The tree view height is already floored at zero, so both grids can copy it
            // unchanged.
            dg1.Height = treeview.Height;
            dg2.Height = treeview.Height;
        }
    }
}
