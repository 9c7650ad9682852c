using System;
using System.Collections;
using System.Collections.Specialized;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.Interfaces.BackupTemplate
{
    // A backup template deployment, handed in by the host; this library only reads it.

    /// <summary>
    /// What a deployment does with a plan of the template's name that already exists.
    /// </summary>
    public enum DeploymentType
    {
        ReDeploy,
        RenameAndDisableOldDeployNew,
        Disable,
        RemoveOnly
    }

    /// <summary>
    /// Engine used by a template's full backups.
    /// </summary>
    public enum PolicyBackupType
    {
        LiteSpeed,
        FastCompression
    }

    /// <summary>
    /// How a template's backups expire.
    /// </summary>
    public enum BackupExpireType
    {
        None,
        DaysSpecific,
        DateSpecific
    }

    /// <summary>
    /// When a fast compression backup is skipped: changed pages or size growth below the
    /// threshold.
    /// </summary>
    public enum SmartDiffSizeMode
    {
        SkipOnChangeSmallerThreshold,
        SkipOnSizeSmallerThreshold
    }

    /// <summary>
    /// Template names for NotificationOption values (INotification.NotificationType holds one).
    /// </summary>
    public static class NotificationType
    {
        public const NotificationOption None = NotificationOption.DoNotUse;
        public const NotificationOption OnFailure = NotificationOption.FailureOnly;
        public const NotificationOption Always = NotificationOption.NotifyEveryTime;
    }

    public interface IDeployment
    {
        IBackupTemplate BackupTemplate { get; }
        DeploymentType DeploymentType { get; }
        /// <summary>Database names for a ListBox selection.</summary>
        ICollection CustomDatabaseList { get; }
        StringCollection BackupLocation { get; }
        string NotificationOperator { get; }
    }

    /// <summary>
    /// Settings shared by a template's full backups and its log backups.
    /// </summary>
    public interface IBackupOptions
    {
        IBackupDestination BackupDestination { get; }
        IEncryption Encryption { get; }
        IBackupExpire BackupExpire { get; }
        IAdvancedOptions AdvancedOptions { get; }
        INotification Notification { get; }
        VerificationOption VerificationType { get; }
        LoggingType LoggingType { get; }
        AdaptiveCompression AdaptiveCompression { get; }
        /// <summary>Days backups are kept; 0 or less keeps them.</summary>
        int CleanUpDays { get; }
        bool IsOptimizeOLR { get; }
        bool IsDoubleClickRestore { get; }
        bool IsDCRStubloaderOnly { get; }
        bool PerformChecksum { get; }
        bool ContinueOnError { get; }
        bool CopyOnly { get; }
    }

    public interface IBackupTemplate : IBackupOptions
    {
        string TemplateName { get; }
        PolicyBackupType BackupType { get; }
        IDatabaseSelection DatabaseSelection { get; }
        ISchedule Schedule { get; }
        IFastCompressionOptions FastCompressionOptions { get; }
        ITLogScheduleOptions TLogScheduleOptions { get; }
    }

    /// <summary>
    /// Log backups of a template, with their own schedule.
    /// </summary>
    public interface ITLogScheduleOptions : IBackupOptions
    {
        bool AllowTLogSchedule { get; }
        ISchedule Schedule { get; }
    }

    public interface IDatabaseSelection
    {
        DatabaseSelectionType SelectionType { get; }
        ExcludeMode ExcludeMode { get; }
        /// <summary>Wildcards or regular expressions, as SelectionType says.</summary>
        StringCollection Expressions { get; }
    }

    public interface IBackupDestination
    {
        string BackupFileNameFormat { get; }
        bool CreateSubdirectoryForDatabase { get; }
        bool CreateSubdirectoryForServer { get; }
        bool CreateSubdirectoryForInstance { get; }
    }

    public interface IEncryption
    {
        bool UseEncryption { get; }
        EncryptionLevelType EncryptionLevel { get; }
        string EncryptionPassword { get; }
    }

    public interface IBackupExpire
    {
        BackupExpireType ExpireType { get; }
        int ExpireAfterDays { get; }
        DateTime ExpireOnDate { get; }
    }

    /// <summary>
    /// Backup engine tuning; -1 (PriorityType.none) asks for the server's default.
    /// </summary>
    public interface IAdvancedOptions
    {
        int Throttle { get; }
        PriorityType Priority { get; }
        int BufferCount { get; }
        int Affinity { get; }
        int Threads { get; }
        long MaxTransferSize { get; }
        int Compression { get; }
        int RetryAttempts { get; }
        int RetryInterval { get; }
    }

    public interface INotification
    {
        NotificationOption NotificationType { get; }
    }

    public interface IFastCompressionOptions
    {
        DayOfWeek[] ExcludeDays { get; }
        SmartDiffBackupSet FastCompressionType { get; }
        SmartDiffSizeMode SizeMode { get; }
        bool VerifyBackupExists { get; }
        string AlternateBackupFolder { get; }
        bool EnableBackupEscalation { get; }
        int TimeIntervalDays { get; }
        int DataChangeThreshold { get; }
    }
}
