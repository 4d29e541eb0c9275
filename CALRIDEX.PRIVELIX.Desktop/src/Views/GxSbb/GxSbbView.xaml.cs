/*
 * Defines a window class, derived from MVVMWindow, whose only code is two constructors. Both load
 * the window's markup, and one of them first hands a GxSbbViewModel to the base class.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using CALRIDEX.PRIVELIX.Desktop.ViewModels;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.GxSbb;
using CALRIDEX.PRIVELIX.Seedwork;
using Microsoft.Practices.Unity;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Windows.Controls.Image;
using TabControl = System.Windows.Controls.TabControl;
using ToolTip = System.Windows.Controls.ToolTip;
using IDataObject = System.Windows.Forms.IDataObject;

namespace CALRIDEX.PRIVELIX.Desktop.Views.GxSbb
{
    /// <summary>
    /// GxSbbView.xaml 的交互逻辑
    /// </summary>
    public partial class GxSbbView : MVVMWindow
    {
        /// <summary>
        /// Calls the base constructor with no view model, then loads the markup.
        /// </summary>
        public GxSbbView()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call returns.
            InitializeComponent();
        }

        /// <summary>
        /// Passes the view model to the window base before the XAML is loaded.
        /// </summary>
        public GxSbbView(GxSbbViewModel vm)
            : base(vm)
        {
            // Loads the same markup as the parameterless constructor.
            InitializeComponent();
        }
    }
}
