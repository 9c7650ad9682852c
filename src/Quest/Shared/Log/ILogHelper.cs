using System;

namespace Quest.Shared.Log
{
    /// <summary>
    /// The host's log, set through Settings.Logger.
    /// </summary>
    public interface ILogHelper
    {
        void WriteErrorToLog(Exception ex);
        void WriteInfoToLog(string message);
        void WriteWarningToLog(string message);
    }
}
