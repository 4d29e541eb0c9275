using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;
using System.Windows.Controls;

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

        /// <summary>
        /// A combo box has no command of its own: a change of proxy type runs the view model's command.
        /// </summary>
        void cbbProxyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as NetSettingViewModel;
            if (vm != null)
            {
                vm.ProxyTypeChangedCommand.Execute(null);
            }
        }
    }
}
