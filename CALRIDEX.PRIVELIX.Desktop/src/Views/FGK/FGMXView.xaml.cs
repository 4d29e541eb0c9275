using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.FGK;

namespace CALRIDEX.PRIVELIX.Desktop.Views.FGK
{
    /// <summary>
    /// FGMXView.xaml 的交互逻辑
    /// </summary>
    public partial class FGMXView
    {
        public FGMXView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model goes to the base class before InitializeComponent runs.
        /// </summary>
        public FGMXView(FGMXViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// WebBrowser has no bindable HTML, so FGContent is shown here when the view opens and whenever it changes.
        /// </summary>
        void FGMXView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as FGMXViewModel;
            if (vm == null)
            {
                return;
            }
            System.Action show = () =>
            {
                if (!string.IsNullOrEmpty(vm.FGContent))
                {
                    wbContent.NavigateToString(vm.FGContent);
                }
            };
            show();
            vm.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "FGContent")
                {
                    Dispatcher.Invoke(show);
                }
            };
        }
    }
}
