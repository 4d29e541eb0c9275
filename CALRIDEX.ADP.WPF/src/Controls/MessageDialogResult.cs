using System.Windows;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// 消息框结果 (of the box with an "apply to all" check box)
    /// </summary>
    public class MessageDialogResult
    {
        /// <summary>
        /// 后续操作相同 (the check box was ticked)
        /// </summary>
        public bool SameAction { get; set; }

        /// <summary>
        /// 用户的选择
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; set; }
    }
}
