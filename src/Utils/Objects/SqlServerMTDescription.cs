/*
 * Two row types filled from SQL Agent and maintenance-plan tables in msdb, through the queries in
 * their DataReadQuery attributes, with DataField naming the column behind each property.
 * HistoryDescription yields one row per executed job step of each subplan, gathered from both plan
 * catalogs. HistoryDetailDescription yields the logged activities of one plan or subplan within a
 * time window. Callers must fill the {n} placeholders before the text can run.
 */
using System;

using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	// The batch copies plan and subplan ids into one temp table from each plan catalog whose two
	// tables both exist. It then joins job history rows with step_id above 0, which leaves out the
	// job-level outcome rows. {0} follows the plan id column inside a dynamic-SQL string, so it
	// must be a full comparison with any quotes doubled; {1} is appended after the join. A
	// run_date of 0 gives a null start time. Otherwise the date gets dashes after its fourth and
	// sixth digits, and run_time is padded: 93005 becomes 1093005, then 093005, then 09:30:05, and
	// style 120 parses the result.
	[Serializable]
	[DataReadQuery(@"
if object_id('tempdb..[#_83EE3E6346A34165B64FAB9807692FC4]') is not NULL 
  drop table [#_83EE3E6346A34165B64FAB9807692FC4]

create table #_83EE3E6346A34165B64FAB9807692FC4(
  plan_name varchar(1024), 
  plan_id uniqueidentifier,
  subplan_name varchar(1024), 
  subplan_id uniqueidentifier,
  description varchar(1024)
)

if (object_id('msdb.dbo.sysdbmaintplans') is not null) and (object_id('msdb.dbo.sysdbmaintplan_jobs') is not null)
exec(N'
insert into #_83EE3E6346A34165B64FAB9807692FC4
select
  pl.plan_name, 
  pl.plan_id,
  jb.name AS subplan_name, 
  jb.job_id AS subplan_id,
  jb.description
from msdb.dbo.sysdbmaintplans pl 
inner join msdb.dbo.sysdbmaintplan_jobs sp on pl.plan_id = sp.plan_id
inner join msdb.dbo.sysjobs jb on sp.job_id = jb.job_id
where pl.plan_id {0}
')
if (object_id('msdb.dbo.sysmaintplan_plans') is not null) and (object_id('msdb.dbo.sysmaintplan_subplans') is not null)
exec(N'
insert into #_83EE3E6346A34165B64FAB9807692FC4
select
  pl.name, 
  pl.id,
  jb.name AS subplan_name, 
  jb.job_id AS subplan_id,
  jb.description
from msdb.dbo.sysmaintplan_plans pl 
inner join msdb.dbo.sysmaintplan_subplans sp on pl.id = sp.plan_id
inner join msdb.dbo.sysjobs_view jb on sp.job_id = jb.job_id
where pl.id {0}
')
select 
  hd.plan_name, 
  hd.plan_id,
  hd.subplan_name, 
  hd.subplan_id,
  hd.description,
  jh.step_name as name,
  jh.server as [server_name],
  jh.sql_message_id as error_number,
  jh.message as error_message,
  isnull(jh.run_status, -1) as run_status,
  case jh.run_date when 0 then null else
    convert(datetime, 
      stuff(stuff(cast(jh.run_date as nchar(8)), 7, 0, '-'), 5, 0, '-') + N' ' + 
      stuff(stuff(substring(cast(1000000 + jh.run_time as nchar(7)), 2, 6), 5, 0, ':'), 3, 0, ':'), 
      120) END AS start_time,
   jh.run_duration AS duration
from #_83EE3E6346A34165B64FAB9807692FC4 hd 
inner join msdb.dbo.sysjobhistory jh on hd.subplan_id = jh.job_id and jh.step_id > 0
{1}
if object_id('tempdb..[#_83EE3E6346A34165B64FAB9807692FC4]') is not NULL 
  drop table [#_83EE3E6346A34165B64FAB9807692FC4]
")]
	internal class HistoryDescription : IHistoryItem
	{
		[DataField("plan_name")]
		public string PlanName { get; internal set; }
		[DataField("plan_id")]
		public string PlanId { get; internal set; }
		[DataField("subplan_name")]
		public string SubplanName { get; internal set; }
		[DataField("subplan_id")]
		public string SubplanId { get; internal set; }
		// Name is bound to the job description column, not to the step name the query returns as
		// name.
		[DataField("description")]
		public string Name { get; internal set; }
		[DataField("server_name")]
		public string ServerName { get; internal set; }
		[DataField("start_time")]
		public DateTime StartTime { get; internal set; }
		// Computed rather than read: the start time plus Duration.
		public DateTime FinishTime { get { return StartTime + Duration; } }
		[DataField("error_number")]
		public int ErrorNumber { get; internal set; }
		[DataField("error_message")]
		public string ErrorMessage { get; internal set; }
		// run_status is cast to RunResult, and is -1 when the history row has no status.
		[DataField("run_status")]
		public RunResult Result { get; internal set; }
		// Converts between the integer duration column and Duration through DateTimeUtils in both
		// directions.
		[DataField("duration")]
		internal int DurationInt
		{
			get { return DateTimeUtils.TimeSpanToInt(Duration); }
			set { Duration = DateTimeUtils.IntToTimeSpan(value); }
		}
		public TimeSpan Duration { get; private set; }
	}

	// The plan id {0}, job id {2} and window bounds {3} and {4} sit inside single quotes, and {1}
	// follows an N prefix, so each value must be quoted to suit its position. Plans found in the
	// older catalog read sysdbmaintplan_history by name when rows exist under that name, otherwise
	// by id. Other plans read the log details of the subplans run by @job, keeping only lines
	// where line2 or the error message has text. In both branches, rows must lie wholly between
	// @begin and @end. Doubled quotes inside the statement become single quotes once sp_executesql
	// runs it.
	[Serializable]
	[DataReadQuery(@"
execute sp_executesql 
N'if exists(select * from msdb.dbo.sysdbmaintplans where plan_id = @id)
begin
  if exists(select * from msdb.dbo.sysdbmaintplan_history where plan_name = @name)
  begin
    select 
      ''Database: '' + lg.database_name + ''. '' + lg.activity as [activity],
      lg.start_time,
      lg.end_time,
      isnull(lg.error_number, 0) as [error_number],
      isnull(lg.message, '''') as [message],
      lg.succeeded
    from msdb.dbo.sysdbmaintplan_history lg
    where lg.plan_name = @name
      and lg.start_time >= @begin and lg.end_time <= @end
  end else
  begin
    select 
      ''Database: '' + lg.database_name + ''. '' + lg.activity as [activity],
      lg.start_time,
      lg.end_time,
      isnull(lg.error_number, 0) as [error_number],
      isnull(lg.message, '''') as [message],
      lg.succeeded
    from msdb.dbo.sysdbmaintplan_history lg
    where lg.plan_id = @id
      and  lg.start_time >= @begin and lg.end_time <= @end
  end
end else
begin
  select 
    lg.line1 + ''. '' + lg.line3 + ''. '' + lg.line4 as [activity],
    lg.start_time,
    lg.end_time,
    isnull(lg.error_number, 0) as [error_number],
    isnull(lg.error_message, '''') as [message],
    lg.succeeded
  from msdb.dbo.sysmaintplan_logdetail lg
  where lg.task_detail_id in 
  (
    select task_detail_id
    from msdb.dbo.sysmaintplan_subplans ss 
      inner join msdb.dbo.sysmaintplan_log sl 
        on ss.plan_id = sl.plan_id and ss.subplan_id = sl.subplan_id
    where ss.job_id = @job
      and  sl.start_time >= @begin and sl.end_time <= @end
  )
  and (isnull(lg.line2, '''') <> '''' or isnull(lg.error_message, '''') <> '''')
end', 
N'@name nvarchar(1024), @id nvarchar(36), @job nvarchar(36), @begin nvarchar(36), @end nvarchar(36)',
@id = '{0}',
@name = N{1},
@job = '{2}',
@begin = '{3}',
@end = '{4}'
")]
	internal class HistoryDetailDescription : IHistoryDetail
	{
		[DataField("activity")]
		public string Activity { get; internal set; }
		[DataField("start_time")]
		public DateTime StartTime { get; internal set; }
		[DataField("end_time")]
		public DateTime FinishTime { get; internal set; }
		[DataField("error_number")]
		public int Error { get; internal set; }
		[DataField("message")]
		public string Message { get; internal set; }
		[DataField("succeeded")]
		public bool Succeeded { get; internal set; }

		// Trims the activity and message text; the query wraps message in isnull, so it arrives as
		// empty text rather than null.
		public override string ToString()
		{
			string result = Interfaces.Utils.ScriptConsts.Format(@"Activity: ""{0}""; Start: {1}; Finish: {2}; Error = {3}; Message = ""{4}"""
				, Activity.Trim(), StartTime, FinishTime, Error, Message.Trim());
			return result;
		}
	}
}
