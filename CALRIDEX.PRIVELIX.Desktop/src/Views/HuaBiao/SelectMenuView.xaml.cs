/*
 * Code-behind of the menu selection window: each constructor only loads the XAML-defined content,
 * and one passes a view model to the base class first.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao;

namespace CALRIDEX.PRIVELIX.Desktop.Views.HuaBiao
{
    /// <summary>
    /// 菜单选择窗口
    /// </summary>
    public partial class SelectMenuView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectMenuView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">菜单选择窗口的视图模型</param>
        public SelectMenuView(SelectMenuViewModel vm)
            : base(vm)
        {
            // The base constructor has already received vm by the time this runs.
            InitializeComponent();
        }

        #endregion
    }
}
