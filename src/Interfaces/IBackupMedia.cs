using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.Interfaces
{
    /// <summary>
    /// A backup device or file.
    /// </summary>
    public interface IBackupMedia
    {
        string Name { get; }
        string PhysicalLocation { get; }
        LiteSpeedBackupDeviceType Type { get; }
    }

    /// <summary>
    /// One backup set on a media.
    /// </summary>
    public interface IBackupSet
    {
        PlanBackupType Type { get; }
        /// <summary>True when the set holds files or file groups.</summary>
        bool FileAndFilegroups { get; }
        int Position { get; }
        int Id { get; }
        long NativeSize { get; }
        string Name { get; }
        string Guid { get; }
        string Caption { get; }
        IBackupSet FullBackupSet { get; }
        string ServerName { get; }
        string DatabaseName { get; }
        string UserName { get; }
        string Description { get; }
        string MediaName { get; }
        string MediaDescription { get; }
        DateTime Date { get; }
        DateTime FinishDate { get; }
        DateTime Expiration { get; }
        IBackupMedia BackupMedia { get; }
    }

    /// <summary>
    /// The media header of a backup media and the sets on it.
    /// </summary>
    public interface IBackupMediaSet
    {
        string Name { get; }
        string Description { get; }
        int FamilyCount { get; }
        int FamilySequenceNumber { get; }
        int MediaSequenceNumber { get; }
        DateTime MediaDate { get; }
        /// <summary>True when the content was read as a backup engine media.</summary>
        bool IsLiteSpeedMediaSetSet { get; }
        IList<IBackupSet> BackupContentSet { get; }
    }
}
