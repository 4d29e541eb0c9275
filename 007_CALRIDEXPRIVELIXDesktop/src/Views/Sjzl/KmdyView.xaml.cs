using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 科目对应
    /// </summary>
    public partial class KmdyView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public KmdyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">科目对应视图模型</param>
        public KmdyView(KmdyViewModel vm)
            : base(vm)
        {
            // The view model is passed up to the base before the XAML-defined controls of the
            // account mapping view exist.
            InitializeComponent();
        }

        #endregion
    }
}
