/*
 * Runs the desktop client as a single instance, prepares the process and shows the login window.
 * The constructor takes a named mutex and hooks App_Exit to give it back. OnStartup stores the
 * command-line arguments and fixes the thread culture. It then installs the logger and type-mapper
 * factories, runs the update check and opens "LoginView". Exceptions that reach the dispatcher are
 * logged through the installed logger factory and shown in a modal "ExceptionView" window, which
 * keeps the application alive.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.Core.TypeMapper;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.PRIVELIX.Desktop;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CALRIDEX.PRIVELIX.Desktop
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// 强制单例运行
        /// </summary>
        System.Threading.Mutex mutex;

        /// <summary>
        /// A false runone means another process already owns the mutex, so this instance exits with
        /// code -1. Exit is only subscribed when this instance owns the mutex, so App_Exit never
        /// releases a mutex it does not hold.
        /// </summary>
        public App()
        {
            // 强制单例运行
            bool runone;
            //初始化Mutex实例,第一个参数主要用来设置初始化时所在的线程是否拥有Mutex的所有权,第二个参数是互斥器的名称,第三个参数用于接收返回是否拥有初始线程的值
            mutex = new System.Threading.Mutex(true, "{36FCF6F5-15B7-42C3-B5D5-CFC73AE07DE5}", out runone);
            //如果不止一个线程想要申请该互斥体的所有权,那么Mutex会将其放入缓冲队列
            if (!runone)
            {
                //关闭当前应用程序实例
                this.Shutdown(-1);
                return;
            }

            this.Exit += new System.Windows.ExitEventHandler(App_Exit);//App_Exit事件在关闭窗体时发生
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The raw arguments are kept in AppContext for later code, before the first one is
            // trimmed below.
            AppContext.StartupArgs = e.Args;

            //URL调用时的传参信息
            var urlArg = "";
            if (e.Args != null && e.Args.Length > 0)
            {
                // Drops the first 7 characters and the last one: a 10-character argument
                // "abcdefghij" becomes Substring(7, 2) = "hi". An argument shorter than 8
                // characters makes Substring throw.
                urlArg = e.Args[0].Substring(7, e.Args[0].Length - 8);
            }
            AppContext.UrlArg = urlArg;

            //设置当前时间格式为西方日历(GB),短日期格式yyyy-MM-dd，避免使用存储过程获取系统时间时，将日期解析为yyyy-dd-MM，导致存入数据库的时间字符串为1601-01-01
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("zh-CN");
            cultureInfo.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            // Only the current (UI) thread gets this culture, and only once OnStartup has run.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;

            //初始化操作，设置工厂类
            ConfigureFactories();

            // The update check runs before the login window is shown. It may start the updater and
            // request shutdown.
            CheckUpdate();
            WindowOption option = new WindowOption() { ID = "LoginView", Title = AppContext.SystemName };
            MVVMHelper.ShowWindow(option);
        }

        /// <summary>
        /// Resolves the logger and type-mapper factories from the container and installs them as
        /// the static current instances. The exception handler depends on LoggerFactory.Create, so
        /// this must run before any window can throw. The event aggregator is registered with a
        /// container-controlled lifetime, so every resolve returns the same instance.
        /// </summary>
        private void ConfigureFactories()
        {
            ILoggerFactory loggerFactory = IocContainer.Current.Resolve<ILoggerFactory>();
            LoggerFactory.SetCurrent(loggerFactory);

            ITypeMapperFactory typeMapperFactory = IocContainer.Current.Resolve<ITypeMapperFactory>();
            TypeMapperFactory.SetCurrent(typeMapperFactory);

            IocContainer.Current.RegisterType(typeof(IEventAggregator), typeof(EventAggregator), new Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
        }

        //检测更新
        private void CheckUpdate()
        {
            // Nothing happens if the call fails, returns no data, or the updater executable is
            // missing. Otherwise the updater is launched, and this instance shuts down only when
            // IS_UP is "Y"; for any other value both keep running.
            var ret = UpgradeMgr.GetNewVersionInfo();
            if (ret.Success && ret.Data != null)
            {
                var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CALRIDEX.PRIVELIX.Upgrade.exe");
                if (File.Exists(fileName))
                {
                    Process.Start(fileName);
                    if (ret.Data.IS_UP == "Y") this.Shutdown();
                }
            }
        }

        #region 异常处理

        /// <summary>
        /// The two COM error codes checked first are swallowed silently, with no log entry and no
        /// window.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is COMException && ((COMException)e.Exception).ErrorCode == -2147221040)
            {
                e.Handled = true;
                return;
            }
            if (e.Exception is COMException && ((COMException)e.Exception).ErrorCode == -2146827682)//除数为零
            {
                e.Handled = true;
                return;
            }

            StringBuilder sb = new StringBuilder();
            ExceptionMgr.FormatException(e.Exception, sb);
            string detail = sb.ToString();

            string message = e.Exception.Message;
            // Only one level of inner exception is used for the short message; the full chain is
            // still in detail.
            if (e.Exception.InnerException != null)
            {
                message = e.Exception.InnerException.Message;
            }

            ILogger exLogger = LoggerFactory.Create("exception");
            exLogger.LogError("{0}{1}{2}", message, Environment.NewLine, detail);

            // The dialog is parented to the active window, or to MainWindow when none is active.
            Window activeWindow = this.Windows.OfType<Window>().FirstOrDefault(win => win.IsActive);
            if (activeWindow == null)
            {
                activeWindow = this.MainWindow;
            }

            WindowOption option = new WindowOption()
            {
                ID = "ExceptionView",
                Title = "系统异常",
                IsModalWindow = true,
                ParentWindow = activeWindow,
                Content = new ErrorInfo() { Message = message, Detail = detail }
            };

            MVVMHelper.ShowWindow(option);
            // Marking the exception handled stops WPF from terminating the application.
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Releasing and closing the mutex lets a new instance acquire it.
        /// </summary>
        void App_Exit(object sender, ExitEventArgs e)
        {
            //释放
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
