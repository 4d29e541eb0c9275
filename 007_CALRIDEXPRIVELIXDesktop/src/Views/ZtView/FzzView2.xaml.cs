using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// FzzView2.xaml 的交互逻辑
    /// </summary>
    public partial class FzzView2 : MVVMUserControl
    {
        public FzzView2()
        {
            InitializeComponent();
        }
        public FzzView2(FzzViewModel2 vm):base(vm)
        {
            InitializeComponent();
        }
        /// <summary>
        /// This sizes the grid the same way as TzView but with a smaller height margin, so a 1000
        /// by 700 host gives 985 by 660. Both parents must be ContentControls.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 15;
            dg1.Height = ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40;
        }
    }
}
