/*
 * Describes one step of a SQL Server Agent job as returned by msdb's sp_help_jobstep, with {0} in
 * the read query taking the job id. Each DataField attribute pairs a property with a result column
 * name and a numeric position, and the properties simply store the values from that row.
 */
using System;

using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
  [Serializable]
  [DataReadQuery( @"exec msdb..sp_help_jobstep @job_id = '{0}'" )]
  public class TaskDetailDescription : CoreNamedDescription
  {
    [DataField( 10, "step_id" )]
    public string StepID { get; set; }

    /// <summary>
    /// Declared with new, and the value is stored in the base Name, so the step_name column shows
    /// up wherever Name is read.
    /// </summary>
    [DataField( 20, "step_name" )]
    public new string StepName { get { return Name; } set { Name = value; } }

    [DataField( 30, "subsystem" )]
    public string Subsystem { get; set; }

    [DataField( 40, "command" )]
    public string Command { get; set; }

    [DataField( 50, "flags" )]
    public int Flags { get; set; }

    [DataField( 60, "cmdexec_success_code" )]
    public int CmdexecSuccessCode { get; set; }

    [DataField( 70, "on_success_action" )]
    public string OnSuccessAction { get; set; }

    [DataField( 80, "on_success_step_id" )]
    public int OnSuccessStepID { get; set; }

    [DataField( 100, "on_fail_action" )]
    public string OnFailAction { get; set; }

    [DataField( 110, "on_fail_step_id" )]
    public int OnFailStepID { get; set; }

    [DataField( 120, "server" )]
    public string Server { get; set; }

    [DataField( 130, "database_name" )]
    public string DatabaseName { get; set; }

    [DataField( 140, "database_user_name" )]
    public string DatabaseUserName { get; set; }

    [DataField( 150, "retry_attempts" )]
    public int RetryAttempts { get; set; }

    [DataField( 160, "retry_interval" )]
    public int RetryInterval { get; set; }

    [DataField( 170, "os_run_priority" )]
    public int OsRunPriority { get; set; }

    [DataField( 180, "output_file_name" )]
    public string OutputFileName { get; set; }

    [DataField( 190, "last_run_outcome" )]
    public int LastRunOutcome { get; set; }

    [DataField( 200, "last_run_duration" )]
    public int LastRunDuration { get; set; }

    [DataField( 210, "last_run_retries" )]
    public int LastRunRetries { get; set; }

    /// <summary>
    /// The last run's date and time are kept as the raw integers the procedure returns, not
    /// converted to DateTime.
    /// </summary>
    [DataField( 220, "last_run_date" )]
    public int LastRunDate { get; set; }

    [DataField( 230, "last_run_time" )]
    public int LastRunTime { get; set; }
  }
}
