using System.Windows.Controls;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// 数据表格 (views hand it to their view model, which adds its columns).
    /// </summary>
    public class NSDataGrid : DataGrid
    {
    }
}
