using System;


namespace CALRIDEX.PRIRORIO.Core.Logging
{
    /// <summary>
    /// 介面 - log元件
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// debug日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="args">帶入訊息參數</param>
        void Debug(string message, params object[] args);

        /// <summary>
        /// debug日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="exception">例外</param>
        /// <param name="args">帶入訊息參數</param>
        void Debug(string message, Exception exception, params object[] args);

        /// <summary>
        /// debug
        /// </summary>
        /// <param name="item">物件</param>
        void Debug(object item);

        /// <summary>
        /// fatal日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="args">帶入訊息參數</param>
        void Fatal(string message, params object[] args);

        /// <summary>
        /// fatal日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="exception">例外</param>
        /// <param name="args">帶入訊息參數</param>
        void Fatal(string message, Exception exception, params object[] args);

        /// <summary>
        /// info日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="args">帶入訊息參數</param>
        void LogInfo(string message, params object[] args);

        /// <summary>
        /// warn日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="args">帶入訊息參數</param>
        void LogWarning(string message, params object[] args);

        /// <summary>
        /// error日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="args">帶入訊息參數</param>
        void LogError(string message, params object[] args);

        /// <summary>
        /// error日誌
        /// </summary>
        /// <param name="message">訊息</param>
        /// <param name="exception">例外</param>
        /// <param name="args">帶入訊息參數</param>
        void LogError(string message, Exception exception, params object[] args);
    }
}
