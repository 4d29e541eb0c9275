/*
 * Code-behind of the enterprise subject mapping detail view: it holds no behaviour, and its
 * constructors differ only in whether a view model goes to the base class.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 企业科目对应详细
    /// </summary>
    public partial class QyKmdyDetailView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public QyKmdyDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">企业科目对应详细视图模型</param>
        public QyKmdyDetailView(QyKmdyDetailViewModel vm)
            : base(vm)
        {
            // Runs after the base has received vm, since the base constructor is called before
            // this body.
            InitializeComponent();
        }

        #endregion
    }
}
