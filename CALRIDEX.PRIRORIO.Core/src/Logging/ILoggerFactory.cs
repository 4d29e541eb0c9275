namespace CALRIDEX.PRIRORIO.Core.Logging
{
    /// <summary>
    /// 介面 - log factory
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// 建立 log 物件
        /// </summary> 
        /// <param name="logName">日誌檔名</param>
        /// <returns>log物件</returns>
        ILogger Create(string logName);
    }
}
