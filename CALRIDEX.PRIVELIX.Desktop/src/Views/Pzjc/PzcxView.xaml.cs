using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Pzjc;
 

namespace CALRIDEX.PRIVELIX.Desktop.Views.Pzjc
{
    /// <summary>
    /// 凭证查询
    /// </summary>
    public partial class PzcxView
    {
        //调用Windows的API函数得到屏幕大小
        [DllImport("user32")]
        public static extern int GetSystemMetrics(int nIndex);

        #region Ctor
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">凭证查询视图模型</param>
        public PzcxView(PzcxViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
        #endregion

        void MVVMUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both casts assume a ContentControl parent and grandparent; any other parent chain
            // makes them throw. Below 266 wide the result is held at zero, since WPF rejects a
            // negative width.
            this.dg1.Width = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualWidth - 266);

            this.treeview.Height = System.Math.Max(0, ((ContentControl)((ContentControl)this.Parent).Parent).ActualHeight - 40);
            // Derived from the tree view height, so this must stay after it: at 1280×800 the grid
            // is 1014 by 705 and the tree 760 high.
            this.dg1.Height = System.Math.Max(0, this.treeview.Height - 55);
        }

        /// <summary>
        /// 分页：把“载入 PageIndex 页”的命令交给视图模型，查询命令由它载入第一页
        /// </summary>
        void PzcxView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as PzcxViewModel;
            if (vm == null) return;
            vm.NaviagePageCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(() => vm.PageChangedCommand.Execute(vm.PageIndex));
        }
    }

}
