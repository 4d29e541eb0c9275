/*
 * Code-behind of the voucher check view: once it is built with a view model, its Loaded handler
 * gives that model a paging command that loads whatever page PageIndex names.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Pzjc;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Pzjc
{
    /// <summary>
    /// 凭证检查
    /// </summary>
    public partial class PzjcView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">凭证检查视图模型</param>
        public PzjcView(PzjcViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// 分页：把“载入 PageIndex 页”的命令交给视图模型，查询命令由它载入第一页
        /// </summary>
        void PzjcView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as PzjcViewModel;
            if (vm == null) return;
            // PageIndex is read each time the command runs, not now: if it is 3 then,
            // PageChangedCommand.Execute(3) runs, and any later Loaded replaces this command.
            vm.NaviagePageCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(() => vm.PageChangedCommand.Execute(vm.PageIndex));
        }
    }
}
