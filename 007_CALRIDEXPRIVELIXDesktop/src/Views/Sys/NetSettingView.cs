using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    public partial class NetSettingView
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public NetSettingView()
        {
            // Builds the window without a view model; the overload passes vm on.
            InitializeComponent();
        }

        public NetSettingView(NetSettingViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
