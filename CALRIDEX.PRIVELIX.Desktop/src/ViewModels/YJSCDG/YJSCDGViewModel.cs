/*
 * Only sets the window title; this view model holds no state or commands of its own.
 */
using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.YJSCDG
{
    /// <summary>
    /// 一键生成底稿ViewModel；底稿列表（HbMgr.GetYJSCDGMenu）和生成过程由视图完成
    /// </summary>
    public class YJSCDGViewModel : ViewModelBase
    {
        public YJSCDGViewModel()
        {
            Title = "一键生成底稿";
        }
    }
}
