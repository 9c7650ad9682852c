using System.Diagnostics;

namespace Quest.Shared.Log.WinLog
{
    /// <summary>
    /// The host's Windows event log writer.
    /// </summary>
    public interface IWinLogHelper
    {
        void WriteEntryToLog(string message, EventLogEntryType type);
    }
}
