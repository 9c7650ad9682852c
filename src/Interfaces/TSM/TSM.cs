using System.Collections;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.Interfaces.TSM
{
    /// <summary>
    /// Tivoli Storage Manager settings of a backup.
    /// </summary>
    public interface ITSMStorage
    {
        string ClientNode { get; }
        string ClientOwnerPassword { get; }
        string ConfigurationFile { get; }
        string ManagementClass { get; }
        bool UsePasswordAccessGenerate { get; }
        bool IsArchive { get; }
        ArrayList BackupTo { get; }
        ArrayList BackupPath { get; }
    }

    /// <summary>
    /// One backup kept by the storage manager.
    /// </summary>
    public interface ITSMBackup
    {
        string HighLevel { get; }
        string LowLevel { get; }
        string ManagementClass { get; }
        string PointInTime { get; }
        string Server { get; }
        string Database { get; }
        PlanBackupType BackupType { get; }
    }
}
