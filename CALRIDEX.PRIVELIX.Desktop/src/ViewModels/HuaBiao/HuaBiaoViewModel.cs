using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao
{
    /// <summary>
    /// 表格填报ViewModel；ParamsData 为 ProjectMainViewModel.Helper，表格的加载、提取和保存由视图完成
    /// </summary>
    public class HuaBiaoViewModel : ViewModelBase
    {
    }
}
