using System.Collections.Generic;

namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 菜单项
    /// </summary>
    public class MenuItemData
    {
        /// <summary>
        /// 视图的类名 (WindowOption.ID)
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// 数据编号, e.g. the form code of a form menu item
        /// </summary>
        public string DataID { get; set; }

        /// <summary>
        /// 参数 (WindowOption.Content)
        /// </summary>
        public object Params { get; set; }

        /// <summary>
        /// 是否模态窗口
        /// </summary>
        public bool IsModalWindow { get; set; }

        /// <summary>
        /// 是否允许关闭
        /// </summary>
        public bool AllowCloseWindow { get; set; }

        /// <summary>
        /// 是否默认打开
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// 子菜单
        /// </summary>
        public List<MenuItemData> Items { get; set; }
    }
}
