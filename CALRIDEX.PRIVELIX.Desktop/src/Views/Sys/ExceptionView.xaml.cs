/*
 * Code-behind of the exception display view: its constructors only build the XAML content, one of
 * them after handing a view model to the base class.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    /// <summary>
    ///异常显示
    /// </summary>
    public partial class ExceptionView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExceptionView()
        {
            // The base class receives no view model from this constructor.
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">异常显示视图模型</param>
        public ExceptionView(ExceptionViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        #endregion
    }
}
