 /*
  * Code-behind of the bookkeeping report view: it only builds its XAML content, either alone or
  * after a view model has been handed to the base class.
  */
 using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Jzbg;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Jzbg
{
    /// <summary>
    /// 记账报告
    /// </summary>
    public partial class JzbgView
    {
       #region 构造函数

       /// <summary>
       ///初始化实例
       /// </summary>
        public JzbgView()
        {
            // No view model reaches the base from this constructor.
            InitializeComponent();
        }

        /// <summary>
        /// 使用视图模型初始化实例
        /// </summary>
        /// <param name="vm">视图模型</param>
        public JzbgView(JzbgViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        #endregion
    }
}
