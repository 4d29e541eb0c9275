using System.Windows;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewServices
{
    /// <summary>
    /// 控件 Tag 中绑定的视图模型命令
    /// </summary>
    public static class TagCommand
    {
        /// <summary>
        /// 执行 sender 的 Tag 中的命令（可执行时）
        /// </summary>
        public static void Run(object sender)
        {
            ICommand command = ((FrameworkElement)sender).Tag as ICommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
