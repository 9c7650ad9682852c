/*
 * Reads the SQL Agent jobs tied to one maintenance plan, using separate queries for SQL Server
 * 2000 and 2005 with the plan id placed where {0} appears. A job is returned when a step command
 * contains -PLANID or @PLAN_ID = followed by that id, or when msdb.dbo.sysdbmaintplan_jobs lists
 * it for the plan. The distinct keyword collapses the one-row-per-step output of the step join.
 */
using System;

using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.Utils.Objects {
	[Serializable]
	[DataReadQuery(SQLVersion.SQLServer2000,
@"
select distinct 
  j.job_id,
  j.name,
  j.description,
  j.originating_server,
  cast((case when mp_j.plan_id is null then 0 else 1 end) as bit) AS PartOfPlan
from msdb.dbo.sysjobs as j
  LEFT OUTER JOIN msdb.dbo.sysjobsteps as js on js.job_id = j.job_id
  LEFT OUTER JOIN msdb.dbo.sysdbmaintplan_jobs as mp_j on mp_j.plan_id = '{0}' and mp_j.job_id = j.job_id
where upper(js.command) LIKE '%-PLANID {0}%'
		OR upper(js.command) LIKE '%@PLAN_ID = {0}%'
		OR mp_j.plan_id IS NOT NULL
		order by j.name
")]
	[DataReadQuery(SQLVersion.SQLServer2005,
@"
select distinct 
  j.job_id,
	j.name,
	j.description,
	j.originating_server,
	cast((case when mp_j.plan_id is null then 0 else 1 end) as bit) AS PartOfPlan
from msdb.dbo.sysjobs_view AS j
	LEFT OUTER JOIN msdb.dbo.sysjobsteps as js on js.job_id = j.job_id
	LEFT OUTER JOIN msdb.dbo.sysdbmaintplan_jobs as mp_j on mp_j.plan_id = '{0}' and mp_j.job_id = j.job_id
where upper(js.command) LIKE '%-PLANID {0}%'
  OR upper(js.command) LIKE '%@PLAN_ID = {0}%'
	OR mp_j.plan_id IS NOT NULL
order by j.name
")]
	internal class SubplanInfo : CoreNamedReadDescription {
		[DataField(20, "job_id")]
		public string ID {
			get;
			private set;
		}

		[DataField(30, "originating_server")]
		public string Server {
			get;
			private set;
		}

		/// <summary>
		/// True only for jobs the plan-jobs table links to the plan; jobs found through step text
		/// alone read false.
		/// </summary>
		[DataField(40, "PartOfPlan")]
		public bool PartOfPlan {
			get;
			private set;
		}
	}
}
