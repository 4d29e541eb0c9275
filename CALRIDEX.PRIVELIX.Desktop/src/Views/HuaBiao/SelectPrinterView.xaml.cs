/*
 * Code-behind of the printer selection window with no logic of its own: both constructors load the
 * XAML content, the second after giving its view model to the base class.
 */
using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao;

namespace CALRIDEX.PRIVELIX.Desktop.Views.HuaBiao
{
    /// <summary>
    /// 打印机选择窗口
    /// </summary>
    public partial class SelectPrinterView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectPrinterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">打印机选择窗口的视图模型</param>
        public SelectPrinterView(SelectPrinterViewModel vm)
            : base(vm)
        {
            // The base constructor has already run with vm at this point.
            InitializeComponent();
        }

        #endregion
    }
}
