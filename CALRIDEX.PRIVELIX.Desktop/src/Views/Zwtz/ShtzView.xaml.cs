/*
 * Forwards two event handlers to a ShtzViewModel: a subject tree selection writes the chosen
 * subject into the row that owns the tree, then runs KmSelectedCommand; a query row click sets
 * that row as PzcxSelectedItem, then runs SelectedSamePzzhCommand.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz;
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Zwtz
{
    /// <summary>
    /// ShtzView.xaml 的交互逻辑
    /// </summary>
    public partial class ShtzView : MVVMUserControl
    {
        public ShtzView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the view with its ShtzViewModel, while the parameterless constructor runs
        /// InitializeComponent without handing any view model to the base.
        /// </summary>
        public ShtzView(ShtzViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// 科目树选中：科目写入当前行，再由 KmSelectedCommand 检查是否末级科目
        /// </summary>
        private void Xtkm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = DataContext as ShtzViewModel;
            var row = ((FrameworkElement)sender).DataContext as CALRIDEX.PRIVELIX.Application.Entity.Zwtz.Pztz;
            var item = e.NewValue as TreeViewItemModel;
            // Stops if the view model or row is missing, or the tree selection was cleared and
            // NewValue is null.
            if (vm == null || row == null || item == null) return;
            // The row becomes current before the command runs, so the command sees it.
            vm.DataGridSelectedItem = row;
            row.KmDm = item.ID;
            // For example, ID 1001 and Name Cash give (1001)Cash.
            row.KmMc = "(" + item.ID + ")" + item.Name;
            vm.KmSelectedCommand.Execute(item);
        }

        /// <summary>
        /// 查询结果勾选：以所点行为当前行，整张凭证一起勾选或取消
        /// </summary>
        private void QueryRow_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ShtzViewModel;
            if (vm == null) return;
            // A sender whose DataContext is not a Pztz leaves this null, and the command still
            // runs.
            vm.PzcxSelectedItem = ((FrameworkElement)sender).DataContext as CALRIDEX.PRIVELIX.Application.Entity.Zwtz.Pztz;
            vm.SelectedSamePzzhCommand.Execute(null);
        }
    }
}
