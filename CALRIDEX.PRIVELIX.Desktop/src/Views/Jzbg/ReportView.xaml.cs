using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Jzbg;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Jzbg
{
    /// <summary>
    /// 报表展示
    /// </summary>
    public partial class ReportView
    { 
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public ReportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">报表展示视图模型</param>
        public ReportView(ReportViewModel vm)
            : base(vm)
        {
            // base(vm) runs first; the elements declared in XAML exist only after
            // InitializeComponent returns.
            InitializeComponent();
            // WebBrowser.Source is no dependency property: the page is opened once the view model's Init has set ReportUrl.
            Loaded += (s, e) => browser.Navigate(vm.ReportUrl);
        }

        #endregion
    }
}
