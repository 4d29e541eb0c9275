/*
 * Checks that the configured container hands out a single FileLoggerFactory and that a logger made
 * from it writes an error line into its own file under logs.
 */
using System;
using System.IO;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using Microsoft.Practices.Unity;
using Xunit;

namespace CALRIDEX.Tests
{
    public class CoreTests
    {
        [Fact]
        public void IocContainerResolvesConfiguredLoggerFactoryAndLoggerWritesItsFile()
        {
            ILoggerFactory factory = IocContainer.Current.Resolve<ILoggerFactory>();
            Assert.IsType<FileLoggerFactory>(factory);
            // The empty override array must not change the result: the factory is registered as a
            // singleton.
            Assert.Same(factory, IocContainer.Current.Resolve<ILoggerFactory>(new ResolverOverride[0]));
            LoggerFactory.SetCurrent(factory);

            string name = "coretest-" + Guid.NewGuid().ToString("N");
            LoggerFactory.Create(name).LogError("失败：{0}", 42);

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", name + ".log");
            Assert.Contains("[ERROR] 失败：42", File.ReadAllText(file));
        }
    }
}
