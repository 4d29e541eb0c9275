/*
 * Keeps the upgrade program to one instance: the constructor claims a named system mutex, shuts
 * down with code -1 if another process owns it, and otherwise hooks mutex release on exit and
 * installs the logger factory.
 */
namespace CALRIDEX.PRIVELIX.Upgrade
{
    using CALRIDEX.PRIRORIO.Core;
    using CALRIDEX.PRIRORIO.Core.Logging;
    using Microsoft.Practices.Unity;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;

    public partial class App : Application
    {
        private Mutex mutex;

        public App()
        {
            bool flag;
            this.mutex = new Mutex(true, "{D263B087-99C7-44DA-9D93-A62DDF06C0E6}", out flag);
            // Exit is hooked only when this process owns the mutex, since ReleaseMutex on an
            // unowned mutex throws.
            if (!flag)
            {
                Application.Current.Shutdown(-1);
            }
            else
            {
                base.Exit += new ExitEventHandler(this.App_Exit);
                this.ConfigureFactories();
            }
        }

        private void ConfigureFactories()
        {
            ILoggerFactory current = IocContainer.Current.Resolve<ILoggerFactory>(new ResolverOverride[0]);
            LoggerFactory.SetCurrent(current);
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            if (this.mutex != null)
            {
                this.mutex.ReleaseMutex();
                this.mutex.Close();
            }
        }
    }
}
