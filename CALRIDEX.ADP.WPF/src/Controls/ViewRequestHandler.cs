using System;
using System.Windows;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// Answers a view model's requests for the view that hosts it, on the view's thread; a request
    /// raised from another thread waits until it has been answered.
    /// </summary>
    internal class ViewRequestHandler
    {
        private readonly FrameworkElement view;
        private readonly Overlay progressBar;

        public ViewRequestHandler(FrameworkElement view, ViewModelBase viewModel, Overlay progressBar)
        {
            this.view = view;
            this.progressBar = progressBar;
            viewModel.ShowWindowRequest.Raised += (sender, e) => Run(() => MVVMHelper.ShowWindow((WindowOption)e.Context));
            viewModel.ShowDialogRequest.Raised += (sender, e) => Run(() => ShowDialog((MessageBoxNotification)e.Context));
            viewModel.ShowProgressBarRequest.Raised += (sender, e) => Run(progressBar.Show);
            viewModel.CloseProgressBarRequest.Raised += (sender, e) => Run(progressBar.Hide);
            viewModel.CloseWindowRequest.Raised += (sender, e) => Run(CloseWindow);
        }

        private void ShowDialog(MessageBoxNotification notification)
        {
            Window owner = notification.ParentWindow ?? Window.GetWindow(view);
            string text = notification.Content == null ? string.Empty : notification.Content.ToString();
            string caption = string.IsNullOrEmpty(notification.Title) ? "提示信息" : notification.Title;
            notification.Result = MessageDialog.Show(text, caption, notification.Button, notification.Icon, owner);
        }

        private void CloseWindow()
        {
            Window window = Window.GetWindow(view);
            if (window != null)
            {
                window.Close();
            }
        }

        private void Run(Action action)
        {
            if (view.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                view.Dispatcher.Invoke(action);
            }
        }
    }
}
