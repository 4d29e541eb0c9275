/*
 * Plain view that builds its XAML content, optionally after handing a DGSJHZViewModel to the base
 * class.
 */
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.YJSCDG;

namespace CALRIDEX.PRIVELIX.Desktop.Views.YJSCDG
{
	public partial class DGSJHZ
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public DGSJHZ()
		{
			InitializeComponent();
		}

        public DGSJHZ(DGSJHZViewModel vm)
			: base(vm)
		{   
			InitializeComponent();
		}
	}
}
