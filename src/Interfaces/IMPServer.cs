using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.Interfaces.Edit;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.Interfaces
{
    /// <summary>
    /// A server holding maintenance plans, as the host works with it.
    /// </summary>
    public interface IMPServer
    {
        IMPConnection Connection { get; }
        IPlan[] MaintenancePlans { get; }
        string ServerVersion { get; }
        int ServerMajorVersion { get; }
        string UserName { get; }

        void RefreshServer();
        string GetUniqPlanName(string prefix, out string[] list);
        IHistoryItem[] GetHistory();
        IHistoryItem[] GetHistory(IPlan plan);
        IHistoryDetail[] GetHistoryDetail(IHistoryItem historyItem);
        void RemovePlan(IPlan plan);
        INotifyWorker ExecutePlan(IPlan plan);
        IPlanEdit CreatePlan();
        IPlanEdit CreateFromTemplate(object template);
        IPlanEdit CreateLike(IPlan plan);
        IPlanEdit LoadPlan(IPlan plan);
        IPlanEdit Open();
        IPlanEdit Open(IPlan plan);
        void ConvertToLiteSpeed(IPlan plan);
        bool UpgradePlanToLastVersion(IPlan plan);

        /// <summary>
        /// The plan as the server has it now; null when it no longer exists.
        /// </summary>
        IPlan Refresh(IPlan plan);
    }

    /// <summary>
    /// A connection of a plan.
    /// </summary>
    public interface IMPConnection
    {
        string Name { get; set; }
        string ServerVersion { get; }
        int ServerMajorVersion { get; }
        string UserName { get; }
        string GetConnectionString();
    }

    /// <summary>
    /// A plan as listed on a server.
    /// </summary>
    public interface IPlan
    {
        Guid ID { get; }
        string Name { get; }
        string Owner { get; }
        DateTime CreateDate { get; }
        List<ISubplan> Subplans { get; }
        bool Scheduled { get; }
        DateTime LastRunDate { get; }
        RunResult LastRunResult { get; }
        /// <summary>True for an old-style (legacy) plan.</summary>
        bool Legacy { get; }
        /// <summary>True when the plan has just been created by a save.</summary>
        bool NewPlan { get; }
        /// <summary>SQL Server major version the plan was read from.</summary>
        int Sqlver { get; }
    }

    /// <summary>
    /// A subplan of a listed plan.
    /// </summary>
    public interface ISubplan
    {
    }

    /// <summary>
    /// One run of a plan's subplan step.
    /// </summary>
    public interface IHistoryItem
    {
        string PlanName { get; }
        string PlanId { get; }
        string SubplanName { get; }
        string SubplanId { get; }
        string Name { get; }
        string ServerName { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        TimeSpan Duration { get; }
        int ErrorNumber { get; }
        string ErrorMessage { get; }
        RunResult Result { get; }
    }

    /// <summary>
    /// One logged activity within a run.
    /// </summary>
    public interface IHistoryDetail
    {
        string Activity { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        int Error { get; }
        string Message { get; }
        bool Succeeded { get; }
    }

    /// <summary>
    /// SQL Agent schedule settings (sp_add_jobschedule terms).
    /// </summary>
    public interface ISchedule
    {
        bool Enabled { get; }
        FreqTypes FrequencyType { get; }
        int FrequencyInterval { get; }
        FreqSubDayTypes FrequencySubDayType { get; }
        int FrequencySubDayInterval { get; }
        int FrequencyRelativeInterval { get; }
        int FrequencyRecurrenceFactor { get; }
        DateTime ActiveStartDate { get; }
        DateTime ActiveEndDate { get; }
        /// <summary>Only the time of day is used.</summary>
        DateTime ActiveStartTimeOfDay { get; }
        /// <summary>Only the time of day is used.</summary>
        DateTime ActiveEndTimeOfDay { get; }
    }
}
