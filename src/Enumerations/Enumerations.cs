using System;
using Quest.MaintenancePlan.PL.ResManager;

namespace Quest.MaintenancePlan.PL.Enumerations
{
    /// <summary>
    /// SQL Server major version; code casts version numbers to it. AllVersion matches every
    /// version.
    /// </summary>
    public enum SQLVersion
    {
        AllVersion = -1,
        SQLServer7 = 7,
        SQLServer2000 = 8,
        SQLServer2005 = 9,
        SQLServer2008 = 10,
        SQLServer2012 = 11
    }

    /// <summary>
    /// SQL Agent job step subsystems; the names are the subsystem names the server uses.
    /// </summary>
    public enum SubSystemType
    {
        [DescriptionRes("TransactSQL")] TSQL,
        [DescriptionRes("ActiveScripting")] ActiveScripting,
        [DescriptionRes("CommandLine")] CmdExec,
        [DescriptionRes("ReplicationSnapshot")] Snapshot,
        [DescriptionRes("ReplicationTransactionLogReader")] LogReader,
        [DescriptionRes("ReplicationDistribution")] Distribution,
        [DescriptionRes("ReplicationMerge")] Merge,
        [DescriptionRes("ReplicationQueueReader")] QueueReader,
        [DescriptionRes("AnalysisQuery")] ANALYSISQUERY,
        [DescriptionRes("AnalysisCommand")] ANALYSISCOMMAND,
        [DescriptionRes("SSISpackageExecution")] SSIS,
        PowerShell
    }

    /// <summary>
    /// Script language of an ActiveScripting job step; the names are the language names.
    /// </summary>
    public enum ActiveScriptingType
    {
        VBScript,
        JScript,
        Other
    }

    /// <summary>
    /// sp_add_jobstep @flags bits for a step's output.
    /// </summary>
    [Flags]
    public enum SubSystemOutputFlag
    {
        AppendToOutput = 2,
        WriteJobStepOutput = 4,
        OverwriteExistingHistory = 8,
        AppendToExistingHistory = 16
    }

    /// <summary>
    /// When SQL Agent notifies or acts on job completion (sp_add_job notify_level / delete_level).
    /// </summary>
    public enum CompletionAction
    {
        [DescriptionRes("CompletionActionNever")] Never = 0,
        [DescriptionRes("CompletionActionOnSuccess")] OnSuccess = 1,
        [DescriptionRes("CompletionActionOnFailure")] OnFailure = 2,
        [DescriptionRes("CompletionActionAlways")] Always = 3
    }

    /// <summary>
    /// Native backup compression (numbered as SMO's BackupCompressionOptions).
    /// </summary>
    public enum CompressionOptions
    {
        [DescriptionRes("coUseDefault")] Default = 0,
        [DescriptionRes("coCompressBackup")] On = 1,
        [DescriptionRes("coDoNotCompress")] Off = 2
    }

    /// <summary>
    /// Unit of an age limit (numbered as the SSIS maintenance tasks' TimeUnitsType).
    /// </summary>
    public enum TypeTimeUnit
    {
        [DescriptionRes("Days")] Day = 0,
        [DescriptionRes("Weeks")] Week = 1,
        [DescriptionRes("Months")] Month = 2,
        [DescriptionRes("Years")] Year = 3,
        [DescriptionRes("Minute")] Minute = 4,
        [DescriptionRes("Hours")] Hour = 5
    }

    /// <summary>
    /// Kind of objects a task works on in a single database; Table and View are also the [type]
    /// codes the table and view queries return.
    /// </summary>
    public enum ObjectSelectionType
    {
        [DescriptionRes("Table")] Table = 0,
        [DescriptionRes("View")] View = 1,
        [DescriptionRes("TablesAndViews")] TableView = 2,
        Invalid = 3
    }

    /// <summary>
    /// Whether a task works on all or on chosen tables/views.
    /// </summary>
    public enum TableSelectionType
    {
        [DescriptionRes("SelectOneOrMore")] None = 0,
        [DescriptionRes("AllObjects")] All = 1,
        [DescriptionRes("SpecificObjects")] Specific = 2
    }

    /// <summary>
    /// Statistics updated; All is a new task's value (0). The upper-cased names are script
    /// keywords.
    /// </summary>
    public enum StatisticsTargetType
    {
        [DescriptionRes("AllExistingStatistics")] All = 0,
        [DescriptionRes("ColumnStaticticsOnly")] Column = 1,
        [DescriptionRes("IndexStatisticsOnly")] Index = 2
    }

    /// <summary>
    /// Statistics scan (numbered as SMO's StatisticsScanType); the upper-cased names are script
    /// keywords.
    /// </summary>
    public enum TypeStatisticsScan
    {
        [DescriptionRes("Percent")] Percent = 1,
        [DescriptionRes("Rows")] Rows = 2,
        [DescriptionRes("updateStatFullScan")] FullScan = 3,
        Resample = 4,
        Default = 5
    }

    /// <summary>
    /// Source of an Execute SQL task's statement (SSIS numbering).
    /// </summary>
    public enum SqlStatementSourceType
    {
        DirectInput = 1
    }
}

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
    /// <summary>
    /// Result rows an Execute SQL task expects (SSIS numbering).
    /// </summary>
    public enum ResultSetType
    {
        ResultSetType_None = 1,
        ResultSetType_SingleRow = 2
    }
}
