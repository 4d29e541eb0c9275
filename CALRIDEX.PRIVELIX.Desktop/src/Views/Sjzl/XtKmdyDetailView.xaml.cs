/*
 * Code-behind of the system subject mapping detail view: it only loads its XAML content, either
 * without a view model or after passing one to the base class.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 系统科目对应详细
    /// </summary>
    public partial class XtKmdyDetailView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public XtKmdyDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">系统科目对应详细视图模型</param>
        public XtKmdyDetailView(XtKmdyDetailViewModel vm)
            : base(vm)
        {
            // This body runs only after the base constructor has received vm.
            InitializeComponent();
        }

        #endregion
    }
}
