using System;
using Quest.MaintenancePlan.PL.ResManager;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Registry root a RegistryHelper opens.
    /// </summary>
    public enum RootKey
    {
        ClassRoot,
        CurrentUser,
        LocalMashine,
        Users,
        PerformanceData,
        CurrentConfig,
        DynData
    }
}

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    /// <summary>
    /// State bits of an item in a selection list; Normal is no bit set.
    /// </summary>
    [Flags]
    public enum DescriptorFlag
    {
        None = 0,
        Checked = 1,
        Deleted = 2,
        Invalidated = 4,
        AutoSelectable = 8,
        Normal = None
    }

    /// <summary>
    /// State of a menu entry; Enabled is no bit set.
    /// </summary>
    [Flags]
    public enum MenuState
    {
        Enabled = 0,
        Checked = 1,
        Disabled = 2
    }

    /// <summary>
    /// Which pattern list a wildcard editor works on.
    /// </summary>
    public enum WildcardSelectedType
    {
        ExcludeMask,
        ExcludeRegex,
        IncludeMask,
        IncludeRegex
    }

    /// <summary>
    /// Kind of a server file system entry (xp_dirtree's file column: 0 for a folder).
    /// </summary>
    public enum FileType
    {
        Dir = 0,
        File = 1
    }

    /// <summary>
    /// Folder operation on the server.
    /// </summary>
    public enum FileOperation
    {
        MkDir,
        RmDir,
        Rename
    }

    /// <summary>
    /// Backup engine license kind, as the engine reports it.
    /// </summary>
    public enum LiteSpeedLicense
    {
        [DescriptionRes("lsNone")] None = 0,
        [DescriptionRes("lsStandard")] Standard = 1,
        [DescriptionRes("lsProfessional")] Professional = 2,
        [DescriptionRes("lsEnterprise")] Enterprise = 3,
        [DescriptionRes("lsClassic")] Classic = 4,
        [DescriptionRes("lsEvaluation")] Evaluation = 5
    }
}

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
    /// <summary>
    /// Database selection kept in a backup job's info step (stored as its number). It is parsed
    /// by name from a task's DatabaseSelectionType, so every name of that type is here too.
    /// </summary>
    public enum BackupInfoDatabaseSelectionType
    {
        All = 0,
        System = 1,
        User = 2,
        Specific = 3,
        WildcardExpression = 4,
        RegexExpression = 5,
        AllDatabases = All,
        SystemDatabases = System,
        AllSystemDatabases = System,
        AllUserDatabases = User,
        None = Specific,
        NotSelected = Specific,
        SpecifiedDatabases = Specific,
        Selected = Specific,
        SelectDatabases = Specific,
        SpecificDatabases = Specific,
        ListBox = Specific,
        NotInPlan = Specific,
        Custom = Specific,
        Wildcard = WildcardExpression,
        Mask = WildcardExpression,
        Masks = WildcardExpression,
        MatchingWildcard = WildcardExpression,
        Regex = RegexExpression,
        Regexes = RegexExpression,
        RegularExpression = RegexExpression,
        MatchingRegex = RegexExpression
    }

    /// <summary>
    /// Whether a job saver builds a new script (Save, also called Serialize) or parses one
    /// (Deserialize).
    /// </summary>
    public enum SerializeMode
    {
        Serialize = 0,
        Save = Serialize,
        Deserialize = 1
    }
}

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    /// <summary>
    /// Kind of a node in a folder browser.
    /// </summary>
    public enum BrowserNodeType
    {
        SpecialFolder,
        Media,
        Network,
        Folder,
        File
    }
}
