/*
 * Holds one Unity container for the whole process, built once from the application's configuration
 * file and exposed through Current.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.Configuration;

namespace CALRIDEX.PRIRORIO.Core
{
    /// <summary>
    /// DI/IOC控制反轉容器
    /// </summary>
    public static class IocContainer
    {
        private static IUnityContainer _currentContainer;

        /// <summary>
        /// 目前容器
        /// </summary>
        public static IUnityContainer Current { get { return _currentContainer; } }

        /// <summary>
        /// Runs once, before the first access to Current; if loading the configuration throws,
        /// every later use of the type throws TypeInitializationException.
        /// </summary>
        static IocContainer()
        {
            ConfigureContainer();
        }

        private static void ConfigureContainer()
        {
            _currentContainer = new UnityContainer().LoadConfiguration();
        }
    }
}
