/*
 * People grid view that gives its view model this view's Dispatcher and passes the selected grid
 * row to it.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.UnionModification;

namespace CALRIDEX.PRIVELIX.Desktop.Views.UnionModification
{
    public partial class UnionPeopleView
    {
        private UnionPeopleViewModel _vm = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        public UnionPeopleView()
        {
            InitializeComponent();
        }

        public UnionPeopleView(UnionPeopleViewModel vm)
            : base(vm)
        {
            InitializeComponent();
            _vm = vm;
            _vm.Dispatcher = this.Dispatcher;
        }

        private void NSDataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            // Only the first added cell counts. Its column DisplayIndex is stored on the row
            // before the row becomes SelectedRow, and this relies on _vm, which only the
            // view-model constructor sets.
            if (e.AddedCells.Count > 0)
            {
                var item = e.AddedCells[0].Item as CALRIDEX.PRIVELIX.Application.Entity.UnionModification.PaperPersonInfo;
                if (item != null)
                {
                    item.ColumnIndex = e.AddedCells[0].Column.DisplayIndex;
                    this._vm.SelectedRow = item;
                }
            }
        }
    }
}
