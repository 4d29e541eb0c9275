namespace CALRIDEX.PRIRORIO.Core.Logging
{
    /// <summary>
    /// log factory 入口: the program sets the configured factory once at start-up.
    /// </summary>
    public static class LoggerFactory
    {
        private static ILoggerFactory _currentLoggerFactory;

        /// <summary>
        /// 設定目前的 log factory
        /// </summary>
        /// <param name="loggerFactory">log factory</param>
        public static void SetCurrent(ILoggerFactory loggerFactory)
        {
            _currentLoggerFactory = loggerFactory;
        }

        /// <summary>
        /// 建立 log 物件. Until SetCurrent is called, the factory registered in IocContainer is used.
        /// </summary>
        /// <param name="logName">日誌檔名</param>
        /// <returns>log物件</returns>
        public static ILogger Create(string logName)
        {
            if (_currentLoggerFactory == null)
            {
                _currentLoggerFactory = IocContainer.Current.Resolve<ILoggerFactory>();
            }
            return _currentLoggerFactory.Create(logName);
        }
    }
}
