using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;
using System.Windows;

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

        /// <summary>
        /// 当前修改密码视图模型（密码框的 Password 不能绑定，每次修改由下面的处理程序传给它）
        /// </summary>
        private ChangePasswordViewModel PasswordViewModel
        {
            get { return DataContext as ChangePasswordViewModel; }
        }

        /// <summary>
        /// The old password box's text goes to OldPassword.
        /// </summary>
        void pwdOld_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordViewModel != null)
            {
                PasswordViewModel.OldPassword = pwdOld.Password;
            }
        }

        /// <summary>
        /// The new password box's text goes to NewPassword.
        /// </summary>
        void pwdNew_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordViewModel != null)
            {
                PasswordViewModel.NewPassword = pwdNew.Password;
            }
        }

        /// <summary>
        /// The confirmation box's text goes to ConfirmPassword.
        /// </summary>
        void pwdConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordViewModel != null)
            {
                PasswordViewModel.ConfirmPassword = pwdConfirm.Password;
            }
        }
    }
}
