/*
 * Code-behind for the customer information view. On load it attaches a conversion-failure filter
 * to the Text binding of each listed numeric box. Three tree views report their selections to the
 * view model. Each selection handler reads the view model through CustomerViewModel, which is null
 * unless DataContext holds a CustomerInfoViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Customer;
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIVELIX.Desktop.ValidationRule;
using CALRIDEX.PRIRORIO.WPF.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Customer
{
    public partial class CustomerInfoView
    {
        /// <summary>
        /// Builds the view without handing a view model to the base class. Until DataContext holds
        /// a CustomerInfoViewModel, CustomerViewModel returns null and the tree handlers below do
        /// nothing.
        /// </summary>
        public CustomerInfoView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The base constructor receives vm and finishes before InitializeComponent loads the XAML.
        /// </summary>
        public CustomerInfoView(CustomerInfoViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each box below gets a filter that handles a failed conversion of typed text. The first
        /// three go to int sources, the rest to decimal.
        /// </summary>
        private void MVVMUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //需要随机设值的绑定控件，在此统一添加异常处理
            BindingExpression bbinding = this.tbxCYRS.GetBindingExpression(TextBox.TextProperty);
            // GetBindingExpression returns null when Text has no binding, so every box named here
            // needs a Text binding in the XAML.
            Binding binding = bbinding.ParentBinding;
            // Set on the Binding, so it covers every update from this box to its source.
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.IntExceptionHandler;

            // The two variables are reused for every box. Each three-line block stands alone, so
            // adding a box means copying one block and choosing the handler that matches its
            // source type.
            bbinding = this.tbxSCJYQX.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.IntExceptionHandler;

            bbinding = this.tbxWJCYRS.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.IntExceptionHandler;

            // This is the first decimal-bound box. The order of the blocks has no effect; only the
            // handler paired with each box matters.
            bbinding = this.tbxZCZB.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxSSZB.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxNCZGM.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxZZC.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxJZC.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxZRRTZBL.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxWZTZBL.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxGYTZBL.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;

            bbinding = this.tbxHWCFMJ.GetBindingExpression(TextBox.TextProperty);
            binding = bbinding.ParentBinding;
            binding.UpdateSourceExceptionFilter = UpdateSourceExceptionFilterCallbacks.DecimalExceptionHandler;
        }

        /// <summary>
        /// 当前客户信息视图模型
        /// </summary>
        private CustomerInfoViewModel CustomerViewModel
        {
            // The as cast yields null instead of throwing when DataContext is null or of another
            // type, which is why every handler checks for null.
            get { return DataContext as CustomerInfoViewModel; }
        }

        /// <summary>
        /// The industry chosen in the tree becomes SelectedHY.
        /// </summary>
        void tvHY_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue is null when the selection is cleared, and the cast gives null for items
            // that are not TreeViewItemModel. Either way SelectedHY keeps its previous value.
            var node = e.NewValue as TreeViewItemModel;
            if (node != null && CustomerViewModel != null)
            {
                CustomerViewModel.SelectedHY = node;
            }
        }

        /// <summary>
        /// The region chosen in the registered-address tree becomes SelectedZCJYXZQH.
        /// </summary>
        void tvZCXZQH_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This uses the same guard as the industry tree: a cleared selection or an item of
            // another type leaves SelectedZCJYXZQH unchanged.
            var node = e.NewValue as TreeViewItemModel;
            if (node != null && CustomerViewModel != null)
            {
                CustomerViewModel.SelectedZCJYXZQH = node;
            }
        }

        /// <summary>
        /// The region chosen in the business-address tree becomes SelectedSCJYXZQH.
        /// </summary>
        void tvSCXZQH_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Each tree writes only its own property, so a choice in the business-address tree
            // never changes the registered-address region or the industry.
            var node = e.NewValue as TreeViewItemModel;
            if (node != null && CustomerViewModel != null)
            {
                CustomerViewModel.SelectedSCJYXZQH = node;
            }
        }
    }
}
