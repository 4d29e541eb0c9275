using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;
using System.Windows;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;


namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 凭证补传
    /// </summary>
    public partial class PzbcView
    {

        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public PzbcView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">凭证补传视图模型</param>
        public PzbcView(PzbcViewModel vm)
            : base(vm)
        {
            // base(vm) runs first; controls named in the XAML are created only by
            // InitializeComponent, so any handler using them belongs after it.
            InitializeComponent();
        } 
        #endregion

        /// <summary>
        /// 当前视图模型（树和下拉框的选择不能直接绑定到命令，由下面的处理程序选中行并执行命令）
        /// </summary>
        PzbcViewModel Vm
        {
            get { return DataContext as PzbcViewModel; }
        }

        /// <summary>
        /// A subject picked in the tree goes into the selected voucher row (its code; KmSelectedCommand adds the name).
        /// </summary>
        void Km_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var node = e.NewValue as TreeViewItemModel;
            if (Vm == null || node == null || Vm.DataGridSelectedItem == null)
            {
                return;
            }
            Vm.DataGridSelectedItem.KmDm = node.ID;
            Vm.KmSelectedCommand.Execute(node);
        }

        /// <summary>
        /// The combo box's row becomes the selected row before FzflSelectedCommand runs for the chosen class.
        /// </summary>
        void Fzfl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Vm == null || e.AddedItems.Count == 0)
            {
                return;
            }
            Vm.DataGridSelectedItem = ((FrameworkElement)sender).DataContext as Bcpz;
            Vm.FzflSelectedCommand.Execute(e.AddedItems[0]);
        }

        /// <summary>
        /// The tree's row becomes the selected row before FzxmSelectedCommand runs for the chosen item.
        /// </summary>
        void Fzxm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Vm == null || e.NewValue == null)
            {
                return;
            }
            Vm.DataGridSelectedItem = ((FrameworkElement)sender).DataContext as Bcpz;
            Vm.FzxmSelectedCommand.Execute(e.NewValue);
        }

        /// <summary>
        /// The ticked row becomes PzcxSelectedItem before SelectedSamePzzhCommand runs.
        /// </summary>
        void Pzcx_Click(object sender, RoutedEventArgs e)
        {
            if (Vm != null)
            {
                Vm.PzcxSelectedItem = ((FrameworkElement)sender).DataContext as Bcpz;
            }
        }
    }
}
