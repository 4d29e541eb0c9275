using System.Windows;

namespace CALRIDEX.PRIVELIX.Desktop.ViewServices
{
    /// <summary>
    /// 上一页、下一页按钮
    /// </summary>
    public static class PageButtons
    {
        /// <summary>
        /// 按钮（Tag 为 -1 上一页、1 下一页）要转到的页；不在第1页到 totalRecords 的最后一页之间时为 0
        /// </summary>
        public static uint Step(object button, uint pageIndex, uint pageSize, uint totalRecords)
        {
            long page = pageIndex + int.Parse((string)((FrameworkElement)button).Tag);
            return page < 1 || (page - 1) * pageSize >= totalRecords ? 0 : (uint)page;
        }
    }
}
