using System;
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
    public partial class TODOListView
    {
        public TODOListView()
        {
            InitializeComponent();
        }

        public TODOListView(TODOListViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain auto-property without change notification, so bindings will not see later
        /// assignments.
        /// </summary>
        public String Title { get; set; }
    }
}
