using System;

namespace Quest.MaintenancePlan.Interfaces.Enumerations
{
    /// <summary>
    /// Which databases a plan or task works on; None to Specific are numbered as the SSIS
    /// maintenance tasks number them. The other names are the plan's, the template's and the
    /// selection editor's words for the same choices.
    /// </summary>
    public enum DatabaseSelectionType
    {
        None = 0,
        AllDatabases = 1,
        SystemDatabases = 2,
        AllUserDatabases = 3,
        SpecifiedDatabases = 4,
        Wildcard = 5,
        Regex = 6,
        NotInPlan = 7,
        NotSelected = None,
        AllSystemDatabases = SystemDatabases,
        Selected = SpecifiedDatabases,
        SelectDatabases = SpecifiedDatabases,
        Specific = SpecifiedDatabases,
        SpecificDatabases = SpecifiedDatabases,
        ListBox = SpecifiedDatabases,
        Mask = Wildcard,
        Masks = Wildcard,
        MatchingWildcard = Wildcard,
        Regexes = Regex,
        RegularExpression = Regex,
        MatchingRegex = Regex,
        Custom = NotInPlan
    }

    /// <summary>
    /// Databases left out of a plan or task. The plan's legacy names (IgnoreEmptyStateDb,
    /// IgnoreInStandby, IgnoreInLoad, IgnoreReadOnly), the selection editor's names and the job
    /// info names share the task's bits.
    /// </summary>
    [Flags]
    public enum ExcludeMode
    {
        None = 0,
        IgnoreOffline = 0x1,
        IgnoredSelected = 0x2,
        IgnoreLogShipping = 0x4,
        IgnoreMirrorDestination = 0x8,
        ReadOnly = 0x10,
        Masked = 0x20,
        Regex = 0x40,
        Deleted = 0x80,
        IgnoreReplica = 0x100,
        Primary = 0x200,
        Secondary = 0x400,
        SystemDatabases = 0x800,
        ExcludeOffline = IgnoreOffline,
        AllowOnline = IgnoreOffline,
        IgnoreEmptyStateDb = IgnoreOffline,
        Excluded = IgnoredSelected,
        ExcludeUser = IgnoredSelected,
        LogShippingSource = IgnoreLogShipping,
        ExcludeStandby = IgnoreLogShipping,
        IgnoreInStandby = IgnoreLogShipping,
        IgnoreInLoad = IgnoreMirrorDestination,
        IgnoreReadOnly = ReadOnly,
        Regeded = Regex,
        IgnoreSecondaryReplica = IgnoreReplica,
        IgnoreReplicaType = IgnoreReplica,
        AgUsePrimary = Primary,
        AgUseSecondary = Secondary,
        DatabaseExistsOnSecondaryReplica = Secondary,
        SystemDb = SystemDatabases
    }

    /// <summary>
    /// Options the database selection editor offers.
    /// </summary>
    [Flags]
    public enum AdvancedMode
    {
        None = 0,
        New = 0x1,
        ExcludeMask = 0x2,
        Regex = 0x4,
        Deleted = 0x8,
        LogShippng = 0x10,
        Mask = 0x20,
        IncludeWildcard = 0x40,
        IncludeRegex = 0x80,
        ReadOnly = 0x100,
        AllowesOnline = 0x200,
        IgnoreSecondaryReplica = 0x400,
        Primary = 0x800,
        Secondary = 0x1000,
        Excluded = 0x2000,
        Ordered = 0x4000
    }

    /// <summary>
    /// Which engine's availability group choices the selection editor shows.
    /// </summary>
    public enum AvailabilityGroupMode
    {
        All = 0,
        Native = 1,
        LiteSpeed = 2,
        SmartDiff = 3
    }

    /// <summary>
    /// sys.databases.recovery_model.
    /// </summary>
    public enum RecoveryModel
    {
        Simple = 3,
        SIMPLE = Simple
    }

    /// <summary>
    /// Availability replica role; 0 when the database has no replica.
    /// </summary>
    public enum ReplicaRole
    {
        None = 0,
        PRIMARY = 1,
        SECONDARY = 2,
        Secondary = SECONDARY
    }

    /// <summary>
    /// Availability database synchronization_state; -1 when the database has no replica.
    /// </summary>
    public enum ReplicaState
    {
        NONE = -1,
        NOT_SYNCHRONIZING = 0,
        SYNCHRONIZING = 1,
        SYNCHRONIZED = 2,
        REVERTING = 3,
        INITIALIZING = 4
    }

    /// <summary>
    /// sysjobhistory.run_status; Unknown (-1) when a run has no status.
    /// </summary>
    public enum RunResult
    {
        Unknown = -1,
        Failed = 0,
        Succeeded = 1,
        Retry = 2,
        Canceled = 3,
        InProgress = 4
    }
}
