/*
 * About view with no logic beyond building its XAML content, optionally after passing an
 * AboutViewModel to the base class.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    /// <summary>
    /// 关于视图
    /// </summary>
    public partial class AboutView
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }

        public AboutView(AboutViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
