/*
 * Gives the library one shared LogWriter whose methods turn each level into an EnumSeverity and
 * hand the message or exception to Settings.WriteLog. The Debug family takes its arguments and
 * writes nothing.
 */
using System;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL;

namespace Quest.MaintenancePlan.Interfaces.Loggining
{
    /// <summary>
    /// The library's log. Everything goes to the host's Settings.Logger through Settings.WriteLog;
    /// Debug output (object life-time traces) is not written, as the host's log has no debug level.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Made once by the static initializer. The constructor is internal, so code in other
        /// assemblies cannot make its own writer and must log through this instance.
        /// </summary>
        private static readonly LogWriter log = new LogWriter();

        public static LogWriter Log
        {
            get { return log; }
        }
    }

    public sealed class LogWriter
    {
        internal LogWriter()
        {
        }

        public void Debug(string message)
        {
        }

        public void Debug(string message, Exception ex)
        {
        }

        public void DebugFormat(string format, params object[] args)
        {
        }

        public void Info(string message)
        {
            Settings.WriteLog(message, EnumSeverity.Note);
        }

        /// <summary>
        /// The text is formatted with the current culture before Info runs, so a format string that
        /// does not match args throws FormatException here instead of logging.
        /// </summary>
        public void InfoFormat(string format, params object[] args)
        {
            Info(String.Format(format, args));
        }

        public void Warn(string message)
        {
            Settings.WriteLog(message, EnumSeverity.Warning);
        }

        public void Error(string message)
        {
            Settings.WriteLog(message, EnumSeverity.Error);
        }

        public void Error(string message, Exception ex)
        {
            // Writes two entries, the message first and then the exception as a separate Error
            // entry.
            Settings.WriteLog(message, EnumSeverity.Error);
            Settings.WriteLog(ex, EnumSeverity.Error);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Error(String.Format(format, args));
        }

        public void Fatal(string message, Exception ex)
        {
            // The message goes in at Error; only the exception entry carries the FALTAL severity.
            Settings.WriteLog(message, EnumSeverity.Error);
            Settings.WriteLog(ex, EnumSeverity.FALTAL);
        }
    }
}
