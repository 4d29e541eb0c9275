/*
 * Collects the old, new and confirmation passwords, validates them and changes the password on a
 * background thread. Each property setter re-runs validation for that property, so errors show as
 * the user types. The save command validates everything first and stops silently on any failure.
 * The call then runs on a BackgroundWorker while a progress bar is shown. Its result is reported
 * in a dialog, and the window closes only on success.
 */
using System.ComponentModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using MvvmValidation;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    public class ChangePasswordViewModel : ValidatableViewModelBase
    {
        private string oldPassword;
        private string newPassword;
        private string confirmPassword;
        
        public string OldPassword
        {
            get { return oldPassword; }
            // The setter assigns the field before validating, so the rule reads the new value.
            set { oldPassword = value; RaisePropertyChanged("OldPassword"); Validator.Validate(() => OldPassword); }
        }
        public string NewPassword
        {
            get { return newPassword; }
            set { newPassword = value; RaisePropertyChanged("NewPassword"); Validator.Validate(() => NewPassword); }
        }
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { confirmPassword = value; RaisePropertyChanged("ConfirmPassword"); Validator.Validate(() => ConfirmPassword); }
        }

        #region Command

        private System.Windows.Input.ICommand saveCommand;

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                // The command is created on first access and then reused for every later binding.
                if (saveCommand == null)
                    saveCommand = new DelegateCommand(() =>
                    {
                        var result = Validator.ValidateAll();
                        if (!result.IsValid) return;
                        
                        ShowProgressBarRequest.Raise(null);

                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += (sender, e) =>
                        {
                            // This runs off the UI thread, reading the password fields as they are
                            // when the worker starts.
                            e.Result=UserMgr.ChangePassword(oldPassword, newPassword);
                        };
                        worker.RunWorkerCompleted += (sender, e) =>
                        {
                            CloseProgressBarRequest.Raise(null);
                            // The progress bar is closed before any error is rethrown, so it never
                            // stays open after a failure.
                            if (e.Error != null)
                            {
                                throw e.Error;
                            }   
                             
                            // The result carries a Success flag and a Message, which is shown to
                            // the user when the change is refused.
                            var retVal = e.Result as ReturnValue;  
                            if (retVal.Success)
                            {
                                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "密码修改成功", ParentWindow = Window });
                                // On success the message is shown and then the window-close
                                // request is raised.
                                CloseWindowRequest.Raise(null);
                            }
                            else
                            {   
                                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = retVal.Message , ParentWindow = Window});
                            }   
                        }; 

                        worker.RunWorkerAsync(); 
                    });
                return saveCommand;
            }
        }

        #endregion

        #region Constructor

        public ChangePasswordViewModel()
        {
            ConfigureValidationRules();
        }

        #endregion

        #region Validate

        void ConfigureValidationRules()
        {
            Validator.AddRequiredRule(() => OldPassword, "原密码不能为空");
            Validator.AddRequiredRule(() => NewPassword, "新密码不能为空");
            // The rule is attached to both NewPassword and ConfirmPassword, so editing either one
            // re-checks the match. It compares the backing fields with ordinal string equality, so
            // "abc" against "abd" fails, and two nulls count as matching.
            Validator.AddRule(() => NewPassword, () => ConfirmPassword, () =>
            {
                return RuleResult.Assert(newPassword == confirmPassword, "新密码和确认密码不一致");
            });
        }

        #endregion
    }
}
