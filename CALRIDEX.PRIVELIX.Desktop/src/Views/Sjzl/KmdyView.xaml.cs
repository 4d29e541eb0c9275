using System.Windows;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl;
using System.Windows.Controls;
using System.Windows.Input;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sjzl
{
    /// <summary>
    /// 科目对应
    /// </summary>
    public partial class KmdyView
    {
        #region Ctor

        /// <summary>
        /// 构造函数
        /// </summary>
        public KmdyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">科目对应视图模型</param>
        public KmdyView(KmdyViewModel vm)
            : base(vm)
        {
            // The view model is passed up to the base before the XAML-defined controls of the
            // account mapping view exist.
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Double-click runs the view model command held in the control's Tag (MouseDoubleClick also fires when an
        /// item has handled the click).
        /// </summary>
        void RunTagCommand(object sender, MouseButtonEventArgs e)
        {
            ViewServices.TagCommand.Run(sender);
        }

        /// <summary>
        /// 当前视图模型（TreeView.SelectedItem 不能绑定，选中的科目由下面的处理程序传给它）
        /// </summary>
        KmdyViewModel Vm
        {
            get { return DataContext as KmdyViewModel; }
        }

        /// <summary>
        /// The system subject chosen in the tree becomes XtkmSelectedItem.
        /// </summary>
        void tvXtkm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Vm != null)
            {
                Vm.XtkmSelectedItem = e.NewValue as Kmdy_Xtkm;
            }
        }

        /// <summary>
        /// The enterprise subject chosen in the tree becomes QykmSelectedItem.
        /// </summary>
        void tvQykm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Vm != null)
            {
                Vm.QykmSelectedItem = e.NewValue as Kmdy_Qykm;
            }
        }

        /// <summary>
        /// The tick box's row becomes the selected subject before SelectedQykmCommand runs (Click is raised before the
        /// command).
        /// </summary>
        void cbQykm_Click(object sender, RoutedEventArgs e)
        {
            if (Vm != null)
            {
                Vm.QykmSelectedItem = ((FrameworkElement)sender).DataContext as Kmdy_Qykm;
            }
        }
    }
}
