/*
 * Adapts the ILoggerService calls onto one NLog logger, passing each message and level straight
 * through with no formatting or filtering of its own, so which messages are written is left to
 * NLog's configuration.
 */
namespace CobraMote.Infrastructure
{
    using System;

    using NLog;

    public class NLogLoggerService : ILoggerService
    {
        private readonly Logger mLogger;

        public NLogLoggerService()
        {
            // GetCurrentClassLogger names the logger after this class, so every entry is filed
            // under this class rather than under the class that called it.
            mLogger = LogManager.GetCurrentClassLogger();
        }

        public void Info(string message)
        {
            mLogger.Info(message);
        }

        public void Warn(string message)
        {
            mLogger.Warn(message);
        }

        public void Debug(string message)
        {
            mLogger.Debug(message);
        }

        public void Error(string message)
        {
            mLogger.Error(message);
        }

        public void Error(string message, Exception x)
        {
            mLogger.ErrorException(message, x);
        }

        public void Fatal(string message)
        {
            mLogger.Fatal(message);
        }

        public void Fatal(string message, Exception x)
        {
            mLogger.FatalException(message, x);
        }
    }
}
