/*
 * Logging behind ILogger, backed by log4net. Configure sets the log file path and loads the XML
 * config. After that, each Log4netLogger writes through the log4net logger named for the type it
 * was given.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Ixtelin.Emily.Common
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Error(Exception ex, string format, params object[] args);
    }

    /// <summary>
    /// ILogger over log4net.
    /// </summary>
    public class Log4netLogger : ILogger
    {
        private readonly ILog log;

        public Log4netLogger(Type type)
        {
            log = LogManager.GetLogger(type);
        }

        /// <summary>
        /// Configures log4net from configFile (beside the program unless rooted); the log file is
        /// name.log in logPath.
        /// </summary>
        public static void Configure(string name, string configFile, string logPath)
        {
            // Set before the config is read, so an appender that takes its file from this property
            // sees the value.
            GlobalContext.Properties["LogFile"] = Path.Combine(logPath, name + ".log");
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile)));
        }

        public void Debug(string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        public void Error(Exception ex, string format, params object[] args)
        {
            // The message is formatted here because log4net's Error takes the exception as a
            // separate argument.
            log.Error(string.Format(format, args), ex);
        }
    }
}
