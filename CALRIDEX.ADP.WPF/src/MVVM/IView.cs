namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 视图: implemented by MVVMWindow and MVVMUserControl.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// 视图类型
        /// </summary>
        ViewType ViewType { get; }

        /// <summary>
        /// 视图模型 (null for a view made without one).
        /// </summary>
        ViewModelBase ViewModel { get; }
    }
}
