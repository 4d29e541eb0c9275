using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    /// <summary>
    /// 修改密码视图
    /// </summary>
    public partial class ChangePasswordView
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ChangePasswordView()
        {
            // Builds the window without a view model; the overload below passes vm on.
            InitializeComponent();
        }

        public ChangePasswordView(ChangePasswordViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
