using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.Views.ZtView
{
    /// <summary>
    /// TzView.xaml 的交互逻辑
    /// </summary>
    public partial class TzView : MVVMUserControl
    {
        public TzView()
        {
            InitializeComponent();
        }
        public TzView(TzViewModel vm):base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both the parent and its parent must be ContentControls, otherwise the cast throws. For
        /// example, a 1000 by 700 host gives a grid of 985 by 635.
        /// </summary>
        private void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            dg1.Width = ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 15;
            dg1.Height = ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 65;
        }
    }
}
