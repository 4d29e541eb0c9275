/*
 * Drives the login window. Init finds the starting user name on a background worker: from the USB
 * key certificate when the key driver is installed and a key is present, otherwise from a user.tmp
 * file in the application directory. UsingKeyCommand runs when key login is turned on; it checks
 * driver and key, prompts the user to install or insert, and fills the name from the certificate.
 * Login validates the required fields, may demand a key, then on a worker verifies the PIN and
 * fetches an auth code for key users, saves or clears the remembered name and calls UserMgr.Login.
 * Workers write the userName and usingKey fields directly, and completion handlers republish them
 * through the properties.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.WPF.MVVM;

using Microsoft.Practices.Prism.Commands;
using MvvmValidation;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.PRIVELIX.Application.BLL.USBKey;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    /// <summary>
    /// 登录视图的视图模型类
    /// </summary>
    public class LoginViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Shown by CheckKey when a key is required but the driver check fails.
        /// </summary>
        private const string NOKEYDRIVE_INFO = "安全盘用户请先从网站下载并安装驱动和控件"; //NoKeyDrive错误消息
        /// <summary>
        /// Written directly by the Init and Login workers; only the UsingKey property raises change
        /// notification, so those writes reach the view when a completion handler reassigns the
        /// property.
        /// </summary>
        private bool usingKey;
        /// <summary>
        /// Set only after a login fails with message code "10" and cleared by every UserName
        /// assignment; while true, CheckKey refuses to continue without a driver and an inserted
        /// key.
        /// </summary>
        private bool mustUsingKey;
        private string userName;
        private string password;
        /// <summary>
        /// Path of user.tmp in the application base directory, set in Init; Login writes to it, so
        /// Init has to run before Login.
        /// </summary>
        private string userTempFile;
        private ICommand usingKeyCommand;
        private ICommand loginCommand;
        private ICommand netSettingCommand;
        private ICommand forgetPasswordCommand;
        private ICommand helpCommand;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName 
        { 
            get
            {
                return userName;
            }
            set
            {
                // Every assignment clears the key requirement, including the programmatic ones in
                // completion handlers, so a key is demanded again only after another failure with
                // code "10".
                mustUsingKey = false;
                userName = value;
                RaisePropertyChanged("UserName");                
                // Re-runs the required rule on each set, so the empty-name error appears as soon
                // as the value changes, not only on Login.
                Validator.Validate(() => UserName);
            }
        }

        /// <summary>
        /// 用户密码
        /// </summary>
        public string Password 
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                RaisePropertyChanged("Password");                
                Validator.Validate(() => Password);
            }
        }

        /// <summary>
        /// 是否记住用户名
        /// </summary>
        public bool IsRememberUserName { get; set; }

        /// <summary>
        /// 是否使用USBKey
        /// </summary>
        public bool UsingKey
        {
            get
            {
                return usingKey;
            }
            set
            {
                usingKey = value;
                RaisePropertyChanged("UsingKey");
            }
        }

        /// <summary>
        /// 使用安全盘命令
        /// </summary>
        public ICommand UsingKeyCommand 
        {
            get
            {
                if (usingKeyCommand == null)
                {
                    usingKeyCommand = new DelegateCommand(() =>
                        {
                            // Acts only when usingKey is already true; every path that gives up
                            // below resets UsingKey to false so the view stops showing key login.
                            if (!usingKey)
                            {
                                return;
                            }
                            // With no driver, the user is asked to install it; Cancel abandons key
                            // login, while OK re-checks driver and key once through OnlyCheckKey
                            // with no further prompt.
                            if (!USBKeyMgr.ValidateKeyDrive()) //没有安转安全盘驱动时
                            {
                                MessageBoxNotification notification = new MessageBoxNotification
                                {
                                    Content = "请先从网站下载并安装驱动和控件。\r\n安装完成后，点击确定按钮！",
                                    Button = MessageBoxButton.OKCancel,
                                    Icon = MessageBoxImage.Asterisk,
                                    ParentWindow = this.Window
                                };
                                ShowDialogRequest.Raise(notification);
                                if (notification.Result == MessageBoxResult.Cancel)
                                {
                                    UsingKey = false;
                                    return;
                                }
                                else
                                {
                                    //只验证安全盘是否存在，不用登录。
                                    if (!OnlyCheckKey())
                                    {
                                        UsingKey = false;
                                        return;
                                    }
                                }
                            }
                            // Reached when the driver is present or the re-check passed; the key
                            // is checked again here even if OnlyCheckKey has just succeeded.
                            ReturnValue result = USBKeyMgr.CheckKey();
                            if (!result.Success) //未检测到安全盘时
                            {

                                MessageBoxNotification notification = new MessageBoxNotification
                                {
                                    Content = "请先插入安全盘，然后点击确定按钮！",
                                    Button = MessageBoxButton.OKCancel,
                                    Icon = MessageBoxImage.Asterisk,
                                    ParentWindow = this.Window
                                };
                                ShowDialogRequest.Raise(notification);
                                if (notification.Result == MessageBoxResult.Cancel)
                                {
                                    UsingKey = false;
                                    return;
                                }
                                else
                                {
                                    //只验证安全盘是否存在，不用登录。
                                    if (!OnlyCheckKey())
                                    {
                                        UsingKey = false;
                                        return;
                                    }

                                }
                            }
                            // On success the certificate text replaces the name through the
                            // property, which also re-validates it and clears mustUsingKey; on
                            // failure usingKey stays true and only the message is shown.
                            ReturnValue<string> stringResult = USBKeyMgr.GetCertInfo(71);
                            if (stringResult.Success)
                            {
                                UserName = stringResult.Data;
                            }
                            else
                            {
                                ShowDialogRequest.Raise(new MessageBoxNotification
                                {
                                    Content = stringResult.Message,
                                    Icon = MessageBoxImage.Error,
                                    ParentWindow = this.Window
                                });
                            }
                        }
                    );
                }
                return usingKeyCommand;
            }
        }

        /// <summary>
        /// 登录命令
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                if (loginCommand == null)
                {
                    loginCommand = new DelegateCommand(Login);                    
                }
                return loginCommand;
            }
        }

        /// <summary>
        /// 网络设置命令
        /// </summary>
        public ICommand NetSettingCommand
        {
            get
            {
                if (netSettingCommand == null)
                {
                    netSettingCommand = new DelegateCommand(() =>
                    {
                        ShowWindowRequest.Raise(new WindowOption
                        {
                            ID = "NetSettingView",
                            Title = "网络设置",
                            IsModalWindow = true,
                            ParentWindow = this.Window
                        });
                    }
                    );
                }
                return netSettingCommand;
            }
        }

        /// <summary>
        /// 忘记密码命令
        /// </summary>
        public ICommand ForgetPasswordCommand
        {
            get
            {
                if (forgetPasswordCommand == null)
                {
                    forgetPasswordCommand = new DelegateCommand(() =>
                    {
                        // Does nothing when the network parameters are absent or the URL is blank;
                        // otherwise Process.Start hands the URL to the shell.
                        if (NetParamsMgr.NetParams != null && !string.IsNullOrWhiteSpace(NetParamsMgr.NetParams.ForgetPasswordUrl))
                        {
                            System.Diagnostics.Process.Start(NetParamsMgr.NetParams.ForgetPasswordUrl);
                        }
                    }
                    );
                }
                return forgetPasswordCommand;
            }
        }

        /// <summary>
        /// 帮助按钮命令
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (helpCommand == null)
                {
                    helpCommand = new DelegateCommand(() =>
                        {
                            // Resolved against the application base directory, not the working
                            // directory, giving base\docs\help.pdf; the existence check chooses
                            // between opening the file with its associated program and showing an
                            // information box.
                            string helpFilePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "docs", "help.pdf");
                            if (File.Exists(helpFilePath))
                            {
                                Process.Start(helpFilePath);
                            }
                            else
                            {
                                ShowDialogRequest.Raise(new MessageBoxNotification
                                {
                                    Icon = MessageBoxImage.Information,
                                    Content = "帮助文件未找到",
                                    ParentWindow = this.Window
                                });
                            }
                        });
                }
                return helpCommand;
            }
        }

        public LoginViewModel() 
        {
           // The validation rules are registered here, so they are in place before any property
           // setter calls Validator.Validate.
           IsRememberUserName = true;
           ConfigureValidationRules();
        }

        public override void Init()
        {
            base.Init();
            // The indicator stays up until the worker completes and is closed in the completion
            // handler before its error check.
            ShowProgressBarRequest.Raise(null); //显示光标
            userTempFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "user.tmp");
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                ReturnValue<string> result = new ReturnValue<string>
                {
                    Success = true
                };
                // Key detection picks the name source. For example, with the driver installed but
                // the key unplugged, the file is read and the result stays a success.
                if (!USBKeyMgr.ValidateKeyDrive() || !USBKeyMgr.CheckKey().Success) //没有安转安全盘驱动或安全盘未插入时
                {
                    //获取临时文件里的用户名
                    try
                    {
                        // A missing or unreadable file is ignored and leaves userName unchanged;
                        // surrounding whitespace in the saved name is trimmed.
                        string content = File.ReadAllText(userTempFile);
                        if (!string.IsNullOrEmpty(content))
                        {
                            userName = content.Trim();
                        }
                    }
                    catch
                    {
                        //FileIO Exception Not Care.
                    }
                }
                else //安全盘方式
                {
                    // Replaces the successful default; if the certificate read fails, usingKey
                    // stays unchanged and the completion handler shows the returned message.
                    result = USBKeyMgr.GetCertInfo(71);
                    if (result.Success)
                    {
                        userName = result.Data;
                        usingKey = true;
                    }
                }
                e.Result = result;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null); //关闭光标
                if (e.Error != null)
                {
                    throw e.Error;
                }
                ReturnValue<string> result = e.Result as ReturnValue<string>;
                if (result.Success)
                {
                    // Only a successful result republishes the fields through the properties,
                    // which notifies the view, validates the name and clears mustUsingKey.
                    UserName = userName;
                    UsingKey = usingKey;
                }
                else
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = result.Message,
                        ParentWindow = this.Window
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 配置验证规则
        /// </summary>
        private void ConfigureValidationRules()
        {
            // Both fields are required; the property setters and Login's ValidateAll rely on these
            // two rules.
            Validator.AddRequiredRule(() => UserName, "用户名不能为空");
            Validator.AddRequiredRule(() => Password, "密码不能为空");
        }

        /// <summary>
        /// 验证安全盘的登录操作
        /// </summary>
        /// <returns>验证安全盘是否成功，true 成功。false 失败</returns>
        private bool CheckKey()
        {

            // Without the flag this check always passes and usingKey alone decides whether the key
            // is used; with it, login stops at a missing driver or key and shows the reason.
            if (mustUsingKey)
            {
                if (!USBKeyMgr.ValidateKeyDrive()) //没有安转安全盘驱动时
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = NOKEYDRIVE_INFO,
                        Icon = MessageBoxImage.Error,
                        ParentWindow = this.Window
                    });
                    return false;
                }
                ReturnValue result = USBKeyMgr.CheckKey();
                if (!result.Success) //未检测到安全盘时
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = result.Message,
                        Icon = MessageBoxImage.Error,
                        ParentWindow = this.Window
                    });
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 仅验证安全盘的登录操作
        /// </summary>
        /// <returns>验证安全盘是否成功，true 成功。false 失败</returns>
        private bool OnlyCheckKey()
        {
            // Runs the same two checks as CheckKey, but always and without messages, for callers
            // that show their own prompt or only need a yes or no.
            if (!USBKeyMgr.ValidateKeyDrive()) //没有安转安全盘驱动时
            {
                return false;
            }
            ReturnValue result = USBKeyMgr.CheckKey();
            if (!result.Success) //未检测到安全盘时
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 登录方法
        /// </summary>
        private void Login()
        {
            // Validation and the key requirement run before the progress indicator appears, so a
            // rejected attempt needs no cleanup.
            if (!Validator.ValidateAll().IsValid) //必填检查
            {
                return;
            }
            if (!CheckKey()) //如果勾上了使用安全盘，而实际上没有插安全盘，则不往下执行。
            {
                return;
            }
            // Built from the fields as they are now; the key branch may still replace the name
            // with the certificate name.
            User item = new User();
            item.UserName = userName;
            item.Password = password; 
            ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // Starts as a failure, so each early return below reports failure with the key
                // layer's code and message. When usingKey is off or the driver or key is absent,
                // the key branch is skipped and login proceeds with the password and no AuthCode.
                ReturnValue<User> result = new ReturnValue<User> { Success = false };
                //如果需要安全盘功能
                if (usingKey && USBKeyMgr.ValidateKeyDrive() && USBKeyMgr.CheckKey().Success)
                {
                    // The certificate name overrides the typed one, both in the request and in the
                    // userName field that the completion handler redisplays.
                    ReturnValue<string> stringReturn = USBKeyMgr.GetCertInfo(71); //获取证书Common Name
                    if (stringReturn.Success)
                    {
                        userName = stringReturn.Data;
                        item.UserName = userName;
                    }
                    else
                    {
                        result.MessageCode = stringReturn.MessageCode;
                        result.Message = stringReturn.Message;
                        e.Result = result;
                        return;
                    }
                    //安全盘用户验证
                    ReturnValue boolResult = USBKeyMgr.VerifyPin(password); 
                    // In key login the typed password is checked as the key PIN; a rejected PIN
                    // ends the attempt before user.tmp is touched.
                    if (!boolResult.Success)
                    {
                        result.MessageCode = boolResult.MessageCode;
                        result.Message = boolResult.Message;
                        e.Result = result;
                        return;
                    }
                    // Runs only after the PIN is accepted; its data goes with the login request as
                    // the user's AuthCode.
                    stringReturn = USBKeyMgr.ClientHello();
                    if (stringReturn.Success)
                    {
                        item.AuthCode = stringReturn.Data;
                    }
                    else
                    {
                        result.MessageCode = stringReturn.MessageCode;
                        result.Message = stringReturn.Message;
                        e.Result = result;
                        return;
                    }
                }
                #region 记住用户名操作
                //记住或不记住用户名
                try
                {
                    // Written before the login call, so the name is remembered or cleared even if
                    // the login then fails; file errors are ignored.
                    if (IsRememberUserName)
                    {
                        File.WriteAllText(userTempFile, userName);
                    }
                    else
                    {
                        File.WriteAllText(userTempFile, string.Empty);
                    }
                }
                catch
                {
                    //FileIO Exception Not Care.
                }
                #endregion
                //登录操作
                e.Result = UserMgr.Login(item);  
            };
            // Runs even when the worker threw: key state is rechecked, the name is republished and
            // the indicator closed before the error is rethrown. Republishing userName shows the
            // certificate name after a key login and also clears mustUsingKey before the failure
            // branch may set it again.
            worker.RunWorkerCompleted += (sender, e) =>
                {
                    //仅验证安全盘USB Key
                    if (usingKey && !OnlyCheckKey())
                    {
                        // Key login is switched off when the key is no longer usable, so the next
                        // attempt takes the password-only path.
                        UsingKey = false;
                    }
                    //根据登录不同方式的情况下，设置登录视图界面用户名显示的内容。
                    UserName = userName;
                    this.CloseProgressBarRequest.Raise(null);
                    if (e.Error != null)
                    {
                        throw e.Error;
                    }
                    ReturnValue<User> result = e.Result as ReturnValue<User>;
                    //登录失败
                    if (!result.Success)
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification
                        {
                            Content = string.IsNullOrWhiteSpace(result.Message) ? "登录失败！" : result.Message,
                            Icon = MessageBoxImage.Hand,
                            ParentWindow = this.Window
                        });
                        // Set after UserName was reassigned above, so the flag holds until the
                        // user changes the name, and the next Login must pass CheckKey's driver
                        // and key checks.
                        if (result.MessageCode == "10")
                        {
                            mustUsingKey = true;
                        }
                        return;
                    }
                    //登录成功，打开主界面
                    ShowWindowRequest.Raise(new WindowOption
                    {
                        ID = "MainWindowView",
                        Title = AppContext.SystemName
                    });
                    //关闭登录窗口
                    this.CloseWindowRequest.Raise(null);

                };
            // Started after both handlers are attached; Login returns at once, and on success the
            // completion handler opens the main window and closes this one.
            worker.RunWorkerAsync();
        }
    }
}
