using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    /// <summary>
    ///登录
    /// </summary>
    public partial class LoginView
    {
        #region Ctor 

        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginView()
            : this(null)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginView(LoginViewModel vm)
            : base(vm)
        {
            InitializeComponent();
            // Subscribed after InitializeComponent. Focus waits for Loaded because the text boxes
            // cannot take keyboard focus before the window is shown.
            this.Loaded += LoginWindow_Loaded;
        }

        #endregion

        #region Methods

        void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        private void SetFocus()
        {
            // A null or empty user name gets the focus; an already filled one sends the cursor to
            // the password box.
            if (string.IsNullOrEmpty(this.txtUserName.Text))
            {
                this.txtUserName.Focus();
            }
            else
            {
                this.txtPwd.Focus();
            }
        }

        #endregion

        /// <summary>
        /// The password box has no bindable Password, so each change goes to the view model here.
        /// </summary>
        void txtPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as LoginViewModel;
            if (vm != null)
            {
                vm.Password = txtPwd.Password;
            }
        }
    }
}
