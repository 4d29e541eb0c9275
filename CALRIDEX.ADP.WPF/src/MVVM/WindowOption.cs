using System.Windows;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 窗口参数: which view to open and how. Title is the caption, Content becomes the view model's
    /// ParamsData.
    /// </summary>
    public class WindowOption : Notification
    {
        /// <summary>
        /// 视图的类名, e.g. "LoginView"; its view model is named with "View" replaced by "ViewModel".
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 是否模态: a modal window blocks until it is closed.
        /// </summary>
        public bool IsModalWindow { get; set; }

        /// <summary>
        /// 父窗口 (may be null).
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// 返回值: the view model's Result once a modal window has closed.
        /// </summary>
        public object WindowResult { get; internal set; }
    }
}
