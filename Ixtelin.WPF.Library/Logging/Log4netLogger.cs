/*
 * Provides info, warning and error logging through one shared instance taken from
 * Singleton<Log4netLogger>. Every message goes to the log4net logger named for this class, not for
 * the caller.
 */
using log4net;

namespace Ixtelin.WPF.Library.Logging
{
    /// <summary>
    /// Writes to log4net; the program configures log4net (appenders, level)
    /// </summary>
    public class Log4netLogger
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(Log4netLogger));

        public static Log4netLogger Instance
        {
            get { return Singleton<Log4netLogger>.Instance; }
        }

        public void LogInfo(string message)
        {
            _log.Info(message);
        }

        public void LogWarning(string message)
        {
            _log.Warn(message);
        }

        public void LogError(string message)
        {
            _log.Error(message);
        }
    }
}
