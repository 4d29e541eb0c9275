using System;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands
{
    /// <summary>
    /// 委托命令
    /// </summary>
    public class MyDelegateCommand : ICommand
    {
        /// <summary>
        /// 执行动作
        /// </summary>
        public Action<object> ExecuteAction { get; set; }
        /// <summary>
        /// CanExecuteFunc判断函数
        /// </summary>
        public Func<object, bool> CanExecuteFunc { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MyDelegateCommand()
        {
        }

        /// <summary>
        /// 是否可执行
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // With no predicate set, the command is always executable.
            if (CanExecuteFunc == null)
                return true;
            return CanExecuteFunc(parameter);
        }

        /// <summary>
        /// Can Execute 状态变更时执行
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // With no action set, executing is a no-op rather than an error.
            if (ExecuteAction == null)
                return;
            ExecuteAction(parameter);
        }
    }
}
