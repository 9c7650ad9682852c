/*
 * Builds a step that starts one SQL Server Agent job through msdb.dbo.sp_start_job. AgentJobId is
 * compared against job names, not job ids. JobList queries the server's jobs on every read and
 * marks the first name match as checked. GenerateStepBatchCommands walks that list and emits a
 * start command for the first checked job only. Validation needs a non-empty AgentJobId, and
 * database and table selection are both disabled.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Text;
	using Quest.MaintenancePlan.Interfaces.Utils;
	using Quest.MaintenancePlan.PL.Attributes;
	using Quest.MaintenancePlan.PL.MaintenanceHead;
	using Quest.MaintenancePlan.PL.Queries;
	using Quest.MaintenancePlan.PL.ResManager;
	using Quest.MaintenancePlan.PL.Utils;
	using Quest.MaintenancePlan.PL.Utils.Objects;
	[Serializable]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ExecuteAgentJobCtrl")]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.JobEditUI")]
	[VersionTask(new[] { 9, 10, 11 })]
	[ClassDescriptionRes("ExecuteAgentJobTaskDesc")]
	[BitmapRes("ExecuteAgentJobTaskImg", true)]
	[BitmapRes("ExecuteAgentJobTaskIco", false)]
	[DatabaseMaintenanceClass(SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceExecuteAgentJobTask")]
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedExecuteAgentJobTask")]
	public class ExecuteAgentJobTask : ExtendedLiteSpeedTask
	{
		private string agentJobId = "";
		protected override bool CanUseExtendSelectedFlags()
		{
			// Allowed only when GreaterThanEquals reports at least ScriptConsts.Version520.
			return GreaterThanEquals(ScriptConsts.Version520);
		}
		protected override bool GetValidate()
		{
			// A null or empty AgentJobId fails validation whatever the base returns.
			return base.GetValidate() && !String.IsNullOrEmpty(AgentJobId);
		}
		protected override void OnAfterConstruction()
		{
			TaskAllowesDatbaseSelection = false;
			TaskAllowesTableSelection = false;
			base.OnAfterConstruction();
		}
		protected override void GenerateStepBatchCommands(StringBuilder sql, int step,
			DatabaseDescription database, TableViewProperty table)
		{
			base.GenerateStepBatchCommands(sql, step, database, table);
			
			// Every read of JobList runs a query. With no connection or no matching name, only the
			// base text is emitted.
			foreach (JobDescription job in JobList)
				if (job.Checked)
				{
					// The job id's string form is upper-cased and passed as a Unicode literal; the
					// break keeps it to a single start call.
					sql.AppendFormat("exec msdb.dbo.sp_start_job @job_id=N{0}\n", ScriptConsts.SingleQuotedStr(job.Id.ToString().ToUpper()));
					break;
				}
		}
		#region Public Properties

		[DefaultValue("")]
		[DescriptionTask("JobnameDesc")]
		[DtsObjectData(500, "AgentJobID")]
		[OrderXmlAttribute(100)]
		[Bindable(true)]
		public string AgentJobId
		{
			get
			{
				return agentJobId;
			}
			set
			{
				// The comparison ignores case, so changing "Job1" to "JOB1" keeps the old value
				// and raises no notification.
				if (String.Compare(agentJobId, value, true) != 0)
				{
					agentJobId = value;
					OnPropertyChanged();
				}
			}
		}
		[Bindable(true)]
		[Browsable(false)]
		public IList JobList
		{
			get
			{
				// A new list is built on every read. Without a connection it comes back empty,
				// never null.
				List<JobDescription> jobs = new List<JobDescription>();
				CoreConnection conn = TaskConnection;
				if (conn != null)
				{
					
					conn.QueryHelper.ExecuteList<JobDescription>(jobs, Queries.SelectJobDescription);
					foreach (JobDescription job in jobs)
					{
						// Only the first case-insensitive name match is checked, so later jobs
						// with the same name stay unchecked.
						if (String.Compare(job.Name, AgentJobId, true) == 0)
						{
							job.Checked = true;
							break;
						}
					}
				}
				return jobs;
			}
		}

		#endregion
	}
}
