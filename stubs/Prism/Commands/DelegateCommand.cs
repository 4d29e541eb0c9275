// Stand-in for Prism 4's Microsoft.Practices.Prism.Commands.DelegateCommand and DelegateCommand<T>:
// an ICommand that runs a delegate. The program only ever builds them from an execute delegate, so
// they can always execute.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// A command that runs an action without a parameter.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="executeMethod">what the command does</param>
        public DelegateCommand(Action executeMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
            this.executeMethod = executeMethod;
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action; the parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            executeMethod();
        }
    }

    /// <summary>
    /// A command that runs an action with the command parameter as a <typeparamref name="T"/>.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="executeMethod">what the command does with its parameter</param>
        public DelegateCommand(Action<T> executeMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
            this.executeMethod = executeMethod;
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action with the parameter cast to T (null gives T's default value).
        /// </summary>
        public void Execute(object parameter)
        {
            executeMethod(parameter == null ? default(T) : (T)parameter);
        }
    }
}
