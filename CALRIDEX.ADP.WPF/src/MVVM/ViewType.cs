namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 视图类型
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// 普通视图 (a user control, shown in a tab or a host window)
        /// </summary>
        NormalView,

        /// <summary>
        /// 窗口 (an MVVMWindow)
        /// </summary>
        ModalWindow
    }
}
