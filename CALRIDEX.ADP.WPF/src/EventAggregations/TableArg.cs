namespace CALRIDEX.PRIRORIO.WPF.EventAggregations
{
    /// <summary>
    /// 报表保存事件参数
    /// </summary>
    public class TableArg
    {
        /// <summary>
        /// 报表名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 报表种类代码
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 数据是否已更改
        /// </summary>
        public bool IsChange { get; set; }

        /// <summary>
        /// 是否刷新所有报表
        /// </summary>
        public bool RefreshAll { get; set; }
    }
}
