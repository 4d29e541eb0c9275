/*
 * The only constructor requires a view model, so this view can't be built without one, and the
 * base receives it before the XAML content is loaded.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Pzjc;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Pzjc
{
    /// <summary>
    /// 大额现帐
    /// </summary>
    public partial class DgxzView
    {
         #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">大额现帐视图模型</param>
        public DgxzView(DgxzViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        #endregion
    }
}
