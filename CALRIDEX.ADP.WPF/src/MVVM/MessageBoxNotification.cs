using System.Windows;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 消息框参数: Content is the message text; Result holds the user's answer after
    /// ShowDialogRequest.Raise returns.
    /// </summary>
    public class MessageBoxNotification : Notification
    {
        /// <summary>
        /// 按钮 (OK unless set).
        /// </summary>
        public MessageBoxButton Button { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public MessageBoxImage Icon { get; set; }

        /// <summary>
        /// 父窗口 (may be null).
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// 用户的选择
        /// </summary>
        public MessageBoxResult Result { get; set; }
    }
}
