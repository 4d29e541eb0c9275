using System.ComponentModel;
using System.Windows;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.ViewModel;

namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 视图模型基类。
    /// The view that hosts the view model (MVVMWindow or MVVMUserControl) sets Window and answers
    /// the requests; MVVMHelper sets ParamsData and then calls Init.
    /// </summary>
    public abstract class ViewModelBase : NotificationObject
    {
        private string title;

        /// <summary>
        /// 构造函数
        /// </summary>
        protected ViewModelBase()
        {
            ShowWindowRequest = new InteractionRequest<WindowOption>();
            ShowDialogRequest = new InteractionRequest<MessageBoxNotification>();
            ShowProgressBarRequest = new InteractionRequest<Notification>();
            CloseProgressBarRequest = new InteractionRequest<Notification>();
            CloseWindowRequest = new InteractionRequest<Notification>();
        }

        /// <summary>
        /// 窗口标题: used as the window caption when the WindowOption gives none.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// 所在窗口: the view's own window, or for a user control the window that hosts it.
        /// </summary>
        public Window Window { get; set; }

        /// <summary>
        /// 参数: the WindowOption's Content, set before Init runs.
        /// </summary>
        public object ParamsData { get; set; }

        /// <summary>
        /// 返回值: handed back as WindowOption.WindowResult when the modal window closes.
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// 打开窗口: the view opens the window the option names (see MVVMHelper.ShowWindow).
        /// </summary>
        public InteractionRequest<WindowOption> ShowWindowRequest { get; private set; }

        /// <summary>
        /// 消息框: Raise returns after the user answered, with the answer in the notification's Result.
        /// </summary>
        public InteractionRequest<MessageBoxNotification> ShowDialogRequest { get; private set; }

        /// <summary>
        /// 显示进度条 (Raise(null)).
        /// </summary>
        public InteractionRequest<Notification> ShowProgressBarRequest { get; private set; }

        /// <summary>
        /// 关闭进度条 (Raise(null)); closing a closed progress bar does nothing.
        /// </summary>
        public InteractionRequest<Notification> CloseProgressBarRequest { get; private set; }

        /// <summary>
        /// 关闭窗口 (Raise(null)): closes the window that hosts the view.
        /// </summary>
        public InteractionRequest<Notification> CloseWindowRequest { get; private set; }

        /// <summary>
        /// 初始化: called once the view is joined to the view model and ParamsData is set.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// Tells the view that every property may have changed, so bindings made before Init read
        /// what Init set.
        /// </summary>
        internal void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// 窗口关闭前: setting e.Cancel keeps the window open.
        /// </summary>
        public virtual void OnClosing(CancelEventArgs e)
        {
        }
    }
}
