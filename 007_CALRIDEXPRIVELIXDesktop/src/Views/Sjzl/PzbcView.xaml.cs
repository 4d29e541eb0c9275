using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;


namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 凭证补传
    /// </summary>
    public partial class PzbcView
    {

        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public PzbcView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">凭证补传视图模型</param>
        public PzbcView(PzbcViewModel vm)
            : base(vm)
        {
            // base(vm) runs first; controls named in the XAML are created only by
            // InitializeComponent, so any handler using them belongs after it.
            InitializeComponent();
        } 
        #endregion
    }
}
