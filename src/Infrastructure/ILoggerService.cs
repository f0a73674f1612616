/*
 * Logging contract at five levels, where Error and Fatal each have an overload that also takes the
 * exception behind the message.
 */
using System;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// Writes messages to the program's log.
    /// </summary>
    public interface ILoggerService
    {
        void Info(string message);

        void Warn(string message);

        void Debug(string message);

        void Error(string message);

        void Error(string message, Exception x);

        void Fatal(string message);

        void Fatal(string message, Exception x);
    }
}
