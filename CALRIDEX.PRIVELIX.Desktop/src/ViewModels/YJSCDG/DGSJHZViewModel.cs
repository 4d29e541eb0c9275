using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.YJSCDG
{
    /// <summary>
    /// 底稿数据汇总ViewModel
    /// </summary>
    public class DGSJHZViewModel : ViewModelBase
    {
    }
}
