using System;

namespace Quest.MaintenancePlan.Interfaces.Delegates
{
    /// <summary>
    /// How a worker's job ended; Ok and Success are the same result.
    /// </summary>
    public enum WorkCompleteResult
    {
        Success = 0,
        Failure = 1,
        Ok = Success
    }

    public delegate void NotifyWorkCompleteHandler(object sender, NotifyWorkCompleteArgs e);

    /// <summary>
    /// End of a worker's job: its caption, result, message and the exception of a failure.
    /// </summary>
    public class NotifyWorkCompleteArgs : EventArgs
    {
        public NotifyWorkCompleteArgs(string caption, WorkCompleteResult result, string message, Exception exception)
        {
            Caption = caption;
            Result = result;
            Message = message;
            Exception = exception;
        }

        public string Caption { get; private set; }
        public WorkCompleteResult Result { get; private set; }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }
}
