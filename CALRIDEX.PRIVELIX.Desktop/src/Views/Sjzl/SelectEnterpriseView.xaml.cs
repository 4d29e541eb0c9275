/*
 * Code-behind of the enterprise selection view: both constructors load the XAML-defined content,
 * and only the second hands a view model to the base class first.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 企业选择
    /// </summary>
    public partial class SelectEnterpriseView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectEnterpriseView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">企业选择视图模型</param>
        public SelectEnterpriseView(SelectEnterpriseViewModel vm)
            : base(vm)
        {
            // By this point the base constructor has already been given vm.
            InitializeComponent();
        }

        #endregion
    }
}
