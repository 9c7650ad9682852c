using Quest.MaintenancePlan.Interfaces.Delegates;

namespace Quest.MaintenancePlan.Interfaces
{
    /// <summary>
    /// Work that runs apart from the caller and reports its end through WorkComplete.
    /// </summary>
    public interface INotifyWorker
    {
        string Caption { get; }
        void Execute();
        event NotifyWorkCompleteHandler WorkComplete;
    }
}
