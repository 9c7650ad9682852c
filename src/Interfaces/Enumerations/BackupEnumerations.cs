using System;

namespace Quest.MaintenancePlan.Interfaces.Enumerations
{
    // Where callers use two names for one thing, both names are declared with the same value.
    // ToString() of such a value may give either name, so no caller relies on it.

    /// <summary>
    /// What a backup task backs up (numbered as SMO's BackupActionType). The lower-case names are
    /// the backup engine's: a partial database backup is its log backup (not for master, never
    /// differential).
    /// </summary>
    public enum ActionTypeBackup
    {
        DatabaseBackup = 0,
        FileGroupBackup = 1,
        LogBackup = 2,
        fullDB = DatabaseBackup,
        partialFiles = FileGroupBackup,
        partialDB = LogBackup
    }

    /// <summary>
    /// Kind of a backup (full, differential, log).
    /// </summary>
    public enum PlanBackupType
    {
        Full = 0,
        Differential = 1,
        Log = 2,
        FullBackup = Full,
        Complete = Full,
        IncrementalBackup = Differential,
        LogBackup = Log,
        Logs = Log,
        TransactionLogBackup = Log
    }

    /// <summary>
    /// Destination media of a backup or cleanup task. The Destination* names are the backup
    /// engine task's, the upper-case ones the cleanup task's; File is what a stored device code
    /// reads back as, so a disk destination must be File.
    /// </summary>
    public enum EnumBackupDeviceType
    {
        Disk = 0,
        Tape = 1,
        TSM = 2,
        TSMArchive = 3,
        SmartDisk = 4,
        CDROM = 5,
        VDI = 6,
        SQLServer = 7,
        NETWORK = 8,
        SECURED_FTP = 9,
        File = Disk,
        DISK = Disk,
        DestinationDisk = Disk,
        DestinationTape = Tape,
        DestinationTSM = TSM,
        TsmArchive = TSMArchive,
        DestinationTSMArchive = TSMArchive,
        Archive = TSMArchive,
        SMARTDISK = SmartDisk,
        DestinationSmartDisk = SmartDisk
    }

    /// <summary>
    /// Device code of one backup device, as stored in a device's compact location ("code,path")
    /// and in saved packages. BackupDevice is a named (logical) backup device, File a file on
    /// disk.
    /// </summary>
    public enum LiteSpeedBackupDeviceType
    {
        None = -1,
        BackupDevice = 0,
        File = 1,
        Disk = 2,
        Tape = 3,
        Pipe = 4,
        VDI = 5,
        CDROM = 6,
        BACKUP_TO_DEVICE = BackupDevice,
        BACKUP_TO_FILE = File,
        DISK = Disk,
        TAPE = Tape
    }

    /// <summary>
    /// Device codes used when an engine task's old destination list is converted.
    /// </summary>
    public enum BackupPhisycalDestinationDeviceList
    {
        EngineFile = LiteSpeedBackupDeviceType.File,
        EngineTape = LiteSpeedBackupDeviceType.Tape
    }

    /// <summary>
    /// sysdevices.cntrltype codes (2 disk, 3 diskette, 5 tape, 6 pipe, 7 CD-ROM, 0 file); a tape
    /// backup device is listed by the tape code. Any and Undefine are not codes.
    /// </summary>
    public enum MapDeviceType
    {
        Any = -1,
        File = 0,
        Disk = 2,
        Floppy = 3,
        Tape = 5,
        Pipe = 6,
        Optical = 7,
        Undefine = 100,
        BackupDevice = Tape
    }

    /// <summary>
    /// What to do with backups already on the media.
    /// </summary>
    public enum FileWriteMode
    {
        Append = 0,
        Overwrite = 1
    }

    /// <summary>
    /// Files removed by a cleanup task; xp_delete_file takes 0 for backup and 1 for report files.
    /// </summary>
    public enum FileBackupType
    {
        BackupFile = 0,
        ReportFile = 1,
        AnyFile = 2,
        FileBack = BackupFile,
        FileRpt = ReportFile,
        FileAny = AnyFile
    }

    /// <summary>
    /// Backup engine encryption levels (its -CryptLevel numbers).
    /// </summary>
    public enum EncryptionLevelType
    {
        BitsRC2_40 = 0,
        BitsRC2_56 = 1,
        BitsRC2_112 = 2,
        BitsRC2_128 = 3,
        BitsRC4_128 = 4,
        Bits3DES_168 = 5,
        BitsAES_128 = 6,
        BitsAES_192 = 7,
        BitsAES_256 = 8
    }

    /// <summary>
    /// Backup engine logging (its -Logging numbers).
    /// </summary>
    public enum LoggingType
    {
        None = 0,
        Verbose = 1,
        VerboseOnFailure = 2,
        ErrorsOnly = 3,
        CrashDump = 4
    }

    /// <summary>
    /// Backup engine thread priority; -1 (none) means "not set, use the default".
    /// </summary>
    public enum PriorityType
    {
        InValid = -1,
        Normal = 0,
        AboveNormal = 1,
        High = 2,
        none = InValid
    }

    /// <summary>
    /// Backup engine reliability flags; the lower-case names are the backup template's.
    /// </summary>
    [Flags]
    public enum Reliability
    {
        None = 0,
        Checksum = 1,
        ContinueAfterInvalid = 2,
        All = Checksum | ContinueAfterInvalid,
        none = None,
        performs_checksum = Checksum,
        continues_on_error = ContinueAfterInvalid
    }

    /// <summary>
    /// Backup engine adaptive compression: off, or tuned for speed or for size.
    /// </summary>
    public enum AdaptiveCompression
    {
        None = 0,
        WithFasterCompression = 1,
        WithBetterCompression = 2,
        Off = None
    }

    /// <summary>
    /// Backup-set layout of a fast compression (differential) task.
    /// </summary>
    public enum SmartDiffBackupSet
    {
        SeparateBackup = 0,
        SelfContained = 1
    }

    /// <summary>
    /// Verification of a fast compression backup; None is the backup template's name.
    /// </summary>
    public enum VerificationOption
    {
        DoNotVerify = 0,
        Last = 1,
        Full = 2,
        All = 3,
        None = DoNotVerify
    }

    /// <summary>
    /// When a fast compression task notifies its operator.
    /// </summary>
    public enum NotificationOption
    {
        DoNotUse = 0,
        NotifyEveryTime = 1,
        FailureOnly = 2
    }
}
