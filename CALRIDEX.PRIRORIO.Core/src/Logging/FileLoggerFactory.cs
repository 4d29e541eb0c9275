/*
 * Maps a log name to a file path and appends formatted entries to that file. The factory resolves
 * the path under the application base directory. Each FileLogger builds one text entry per call
 * and appends it under a lock shared by every instance.
 */
using System;
using System.IO;
using System.Text;

namespace CALRIDEX.PRIRORIO.Core.Logging
{
    /// <summary>
    /// log factory: 每個 log 名稱一個檔案, logs\&lt;name&gt;.log under the application base directory.
    /// </summary>
    public class FileLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// 建立 log 物件
        /// </summary>
        /// <param name="logName">日誌檔名</param>
        /// <returns>log物件</returns>
        public ILogger Create(string logName)
        {
            // The name "sync" becomes BaseDirectory\logs\sync.log.
            return new FileLogger(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"), logName + ".log"));
        }
    }

    /// <summary>
    /// log元件: appends one line per entry (time, level, message, exception) to its file.
    /// </summary>
    public class FileLogger : ILogger
    {
        /// <summary>
        /// Static, so writes from all FileLogger instances in the process are serialised, whatever
        /// file they target.
        /// </summary>
        private static readonly object WriteLock = new object();
        private readonly string _path;

        /// <summary>
        /// log元件
        /// </summary>
        /// <param name="path">日誌檔路徑</param>
        public FileLogger(string path)
        {
            _path = path;
        }

        public void Debug(string message, params object[] args)
        {
            Write("DEBUG", message, null, args);
        }

        public void Debug(string message, Exception exception, params object[] args)
        {
            Write("DEBUG", message, exception, args);
        }

        public void Debug(object item)
        {
            // A null item is logged as an empty message.
            Write("DEBUG", item == null ? string.Empty : item.ToString(), null, null);
        }

        public void Fatal(string message, params object[] args)
        {
            Write("FATAL", message, null, args);
        }

        public void Fatal(string message, Exception exception, params object[] args)
        {
            Write("FATAL", message, exception, args);
        }

        public void LogInfo(string message, params object[] args)
        {
            Write("INFO", message, null, args);
        }

        public void LogWarning(string message, params object[] args)
        {
            Write("WARN", message, null, args);
        }

        public void LogError(string message, params object[] args)
        {
            Write("ERROR", message, null, args);
        }

        public void LogError(string message, Exception exception, params object[] args)
        {
            Write("ERROR", message, exception, args);
        }

        private void Write(string level, string message, Exception exception, object[] args)
        {
            StringBuilder line = new StringBuilder();
            // Local time with milliseconds, followed by the level in brackets.
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(" [").Append(level).Append("] ");
            // string.Format is applied only when args are given, so braces in a message without
            // args are written as they are; "saved {0} rows" with 3 becomes "saved 3 rows".
            line.Append(args != null && args.Length > 0 ? string.Format(message, args) : message);
            if (exception != null)
            {
                // The exception's ToString output, including any stack trace, starts on its own
                // line.
                line.Append(Environment.NewLine).Append(exception);
            }
            line.Append(Environment.NewLine);
            lock (WriteLock)
            {
                // The folder is created on each write, so a deleted logs directory comes back; the
                // file is opened and closed for every entry.
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.AppendAllText(_path, line.ToString(), Encoding.UTF8);
            }
        }
    }
}
