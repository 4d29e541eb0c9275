/*
 * Project info view: it builds its XAML content, optionally passing a ProjectInfoViewModel to the
 * base class, and on load gives the Text bindings of two text boxes the shared decimal exception
 * filter.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Project;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Project
{
    /// <summary>
    /// 项目-项目视图
    /// </summary>
    public partial class ProjectInfoView
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectInfoView()
        {
            InitializeComponent();
        }

        public ProjectInfoView(ProjectInfoViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }


        private void MVVMUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both boxes need a bound Text property; otherwise GetBindingExpression returns null
            // and reading ParentBinding throws.
            var be = tbxYJQYSDS.GetBindingExpression(TextBox.TextProperty);
            var b = be.ParentBinding;
            b.UpdateSourceExceptionFilter = ValidationRule.UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;
            be = tbxLRZE.GetBindingExpression(TextBox.TextProperty);
            b = be.ParentBinding;
            b.UpdateSourceExceptionFilter = ValidationRule.UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;
        }
    }
}
