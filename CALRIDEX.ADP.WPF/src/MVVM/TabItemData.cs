namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// Tab页: an item of an NSTabControl; Content is the view shown in the tab.
    /// </summary>
    public class TabItemData
    {
        /// <summary>
        /// 编号 (the menu item's ID)
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// 视图
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// 是否显示关闭按钮
        /// </summary>
        public bool AllowClose { get; set; }
    }
}
