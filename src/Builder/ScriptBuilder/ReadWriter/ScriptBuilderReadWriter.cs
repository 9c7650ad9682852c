/*
 * Loads a maintenance plan and its subplans from the local server and writes a generated script
 * back to it. Read fills the plan and its database selection, then creates one subplan per
 * SubplanInfo row and calls ReadSubplanDetail for each. ReadSubplanDetail rebuilds tasks from job
 * steps, links them, and splits extra job schedules into cloned subplans. Write runs the script,
 * then re-reads every subplan.
 */
using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using ScriptConsts = Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts;

namespace Quest.MaintenancePlan.PL.Builder.ScriptBuilder.ReadWriter
{
	#region ScriptBuilderReadWriter class

	internal class ScriptBuilderReadWriter : IReadWriter
	{
		#region Sheduler description

		/// <summary>
		/// Two schedule queries are defined, one per server version; {0} takes the job id. On the
		/// 2005 form, the schedule name comes from joining sysjobschedules to sysschedules.
		/// </summary>
		[DataReadQuery(SQLVersion.SQLServer2000, @"
select schedule_id as [id], name as [name]
from msdb.dbo.sysjobschedules
where job_id = '{0}'
")]
		[DataReadQuery(SQLVersion.SQLServer2005, @"
select s.schedule_id as [id], s.name as [name]
from msdb.dbo.sysjobschedules as js 
	join msdb.dbo.sysschedules as s on js.schedule_id = s.schedule_id
    where job_id = '{0}'
")]
		private class SheduleDesc : CoreNamedReadDescription
		{
			#region Properties

			/// <summary>
			/// Kept as a string because it is assigned straight to a subplan schedule's ID.
			/// </summary>
			[DataField(10, "id")]
			public string ID { get; set; }
			#endregion
		}

		#endregion

		#region Load From Description

		/// <summary>
		/// Creates one task of the given type in the subplan and fills it from the step description
		/// and the parsed script under the given key. ID is set to the task name because
		/// InitConstraint looks tasks up by ID. IsChanged is cleared last, after the setters above,
		/// so a freshly loaded task does not start out changed.
		/// </summary>
		private static void InitTaskProperty(CoreMaintenanceSubplan subplan, Type type, string key, ScriptParser parser,
		                                     TaskDetailDescription desc, bool native, ref int index)
		{
			var task = (CorePlanTask)subplan.MakeNew(type);
			task.LiteSpeedEnabled = parser.Extended;
			task.FromDescription(desc);
			task.SetScript(key, parser);
			task.IsNew = native;
			if (!subplan.SubplanAllowesSteps)
			{
				task.TaskName = subplan.GetUniqName(task);
			}
			task.ID = task.Name;
			index++;
            task.IsChanged = false;
		}

		/// <summary>
		/// Turns on-fail and on-success step numbers into links between tasks that already exist. A
		/// step number of 0, or one with no matching task, adds no link. For example, OnFailStepID
		/// 3 and OnSuccessStepID 2 add a Failure link to task "3" and a Success link to task "2".
		/// Duplicate task IDs make Dictionary.Add throw.
		/// </summary>
		private static void InitConstraint(ElementCollection subplan, IEnumerable<TaskDetailDescription> list)
		{
			var dict = new Dictionary<string, CorePlanTask>();
			foreach (CorePlanTask item in subplan.AllowedItems)
			{
				dict.Add(item.ID, item);
			}
			foreach (TaskDetailDescription info in list)
			{
				string id = info.StepID;
				if(!dict.ContainsKey(id))
					continue;
				CorePlanTask task = dict[id];
				// EndInit sits in finally so every BeginInit is closed even if link creation
				// throws.
				task.BeginInit();
				try
				{
					id = info.OnFailStepID.ToString();
					if (info.OnFailStepID != 0 && dict.ContainsKey(id))
					{
						CorePlanTask target = dict[id];
						var link = (CorePlanLink)task.MakeNew();
						link.ToTask = target;
						link.Value = CompletionType.Failue;
						link.EvalOp = LinkConstraintType.Equals;
					}
					id = info.OnSuccessStepID.ToString();
					if (info.OnSuccessStepID != 0 && dict.ContainsKey(id))
					{
						CorePlanTask target = dict[id];
						var link = (CorePlanLink)task.MakeNew();
						link.ToTask = target;
						link.Value = CompletionType.Success;
						link.EvalOp = LinkConstraintType.Equals;
					}
				}
				finally
				{
					task.EndInit();
				}
			}
		}

		/// <summary>
		/// Does nothing for a null or empty list.
		/// </summary>
		private static void LoadTaskFromDescrition(CoreMaintenanceSubplan subplan, ICollection<TaskDetailDescription> list)
		{
			if (list != null && list.Count > 0)
			{
				DefinedUtilizeTask[] udsc = ((CoreMaintenancePlan)subplan.Parent).UtilizeTasks;
				var parser = new ScriptParser();
				int index = list.Count + 1;
				bool mpEnabled = false;
				var plan = subplan.Parent as CoreMaintenancePlan;
				foreach (TaskDetailDescription desc in list)
				{
					bool native = false;
					parser.Script = desc.Command.Trim();
					// T-SQL commands always become TSQLExecuteTask, with an empty key and marked
					// new.
					if (parser.IsTSQL)
					{
						InitTaskProperty(subplan, typeof(TSQLExecuteTask), "", parser, desc, true, ref index);
					}
					else
					{
						foreach (DefinedUtilizeTask dsc in udsc)
						{
							Type type = dsc.CoreClass;
							if (type != null)
							{
								string[] arr = dsc.Scripts;
								if (arr != null)
								{
									foreach (string key in arr)
									{
										// Only the inner key loop is left after a match, so later
										// utilize-task entries are still tested. The first task
										// made from a command gets IsNew false; any further match
										// on the same command is marked new.
										if (parser.Contains(key))
										{
											InitTaskProperty(subplan, type, key, parser, desc, native, ref index);
											native = true;
											break;
										}
									}
								}
							}
						}
						// Report options are read from the first non-T-SQL command only, once per
						// call.
						if (!mpEnabled && plan != null)
						{
							plan.ReportOptions.SetScript(string.Empty, parser);
							mpEnabled = true;
						}
					}
				}
				// Links are added only after every step has a task, since a step may point to a
				// later step.
				InitConstraint(subplan, list);
			}
		}
		#endregion

		#region IReadWriter Members

		/// <summary>
		/// Returns without reading when the subplan has no parent plan. The first schedule is read
		/// into the subplan itself. Each later schedule name goes into RemoveSchedule, and the
		/// schedule is read into a clone with blank IDs, named "Name-[schedule]", with its tasks
		/// marked new. For example, schedules A, B and C leave A on the subplan, create "Sub-[B]"
		/// and "Sub-[C]", and mark the subplan changed.
		/// </summary>
		public virtual void ReadSubplanDetail(CoreMaintenanceSubplan subplan)
		{
			var maintenancePlan = (CoreMaintenancePlan)subplan.Parent;
			if (maintenancePlan == null)
				return;
			CoreConnection connection = maintenancePlan.LocalServerConnection;
			connection.Connect();
			try
			{
				subplan.Clear();
				subplan.Read(connection);
				subplan.ID = subplan.JobID;
				LoadTaskFromDescrition(subplan, CoreNamedDescription.List<TaskDetailDescription>(connection, subplan.JobID));
				// Starts as the subplan itself, so the first schedule is read into the original.
				CoreMaintenanceSubplan cloned = subplan;
				subplan.RemoveSchedule = new List<string>();
				var list = CoreNamedDescription.List<SheduleDesc>(connection, subplan.JobID);
				bool hasShedule = false;
				foreach (SheduleDesc desc in list)
				{
					if (hasShedule)
					{
						string remove = desc.Name;
						subplan.RemoveSchedule.Add(remove);
						cloned = (CoreMaintenanceSubplan)((ICloneable)subplan).Clone();
						cloned.ID = string.Empty;
						cloned.JobID = string.Empty;
						cloned.Name = ScriptConsts.Format("{0}-[{1}]", subplan.Name, remove);
						cloned.Parent = maintenancePlan;
						cloned.Schedule.Parent = cloned;
						foreach (CorePlanTask task in cloned.AllowedItems)
						{
							task.Parent = cloned;
							task.IsNew = true;
						}
					}
					cloned.Schedule.ID = desc.ID;
					cloned.Schedule.Read(connection);
					cloned.IsNew = hasShedule;
					// A schedule also counts as new when the job returned no schedule ID.
					cloned.Schedule.IsNew = hasShedule || string.IsNullOrEmpty(cloned.Schedule.ID);
					hasShedule = true;
				}
				subplan.IsChanged = subplan.RemoveSchedule.Count > 0;
			}
			finally
			{
				connection.Disconnect();
			}
		}

		/// <summary>
		/// The database selection is chosen by priority: "All Databases", then all system
		/// databases, then all user databases, then an explicit list. For example, ["All User
		/// Databases", "master"] gives AllUserDatabases and leaves SelectedDatabases empty. An
		/// empty list gives Custom.
		/// </summary>
		public string Read(CoreMaintenancePlan maintenancePlan)
		{
			CoreConnection connection = maintenancePlan.LocalServerConnection;
			connection.Connect();
			try
			{
				maintenancePlan.Clear();
				maintenancePlan.Read(connection);
				List<string> dbases = connection.QueryHelper.GetMPDatabases(maintenancePlan.ID);
				maintenancePlan.SelectedDatabases.Clear();
				DatabaseSelectionType type = DatabaseSelectionType.Custom;
				if (dbases.Contains("All Databases"))
					type = DatabaseSelectionType.AllDatabases;
				else if (dbases.Contains("All System Databases"))
					type = DatabaseSelectionType.AllSystemDatabases;
				else if (dbases.Contains("All User Databases"))
					type = DatabaseSelectionType.AllUserDatabases;
				else if (dbases.Count > 0)
				{
					type = DatabaseSelectionType.Selected;
					foreach(string nm in dbases)
						maintenancePlan.SelectedDatabases.Add(nm);
				}
				maintenancePlan.DatabaseSelectionType = type;
				IList<SubplanInfo> list = CoreNamedDescription.List<SubplanInfo>(connection, maintenancePlan.ID);
				if (list.Count > 0)
				{
					foreach (SubplanInfo info in list)
					{
						var subplan = (CoreMaintenanceSubplan)maintenancePlan.MakeNew();
						subplan.JobID = info.ID;
						ReadSubplanDetail(subplan);
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			// The plan is marked changed if any subplan is new, changed or deleted, and the loop
			// stops at the first one. With no subplans, IsChanged is not assigned here.
			foreach (CoreMaintenanceSubplan subplan in maintenancePlan.AllowedItems)
			{
				maintenancePlan.IsChanged = subplan.IsNew || subplan.IsChanged || subplan.IsDeleted;
				if (maintenancePlan.IsChanged)
					break;
			}
			return string.Empty;
		}

		/// <summary>
		/// Runs the whole script as one non-query. New elements then take their name as ID, and
		/// every subplan is re-read.
		/// </summary>
		public void Write(CoreMaintenancePlan maintenancePlan, string data)
		{
			CoreConnection connection = maintenancePlan.LocalServerConnection;
			connection.Connect();
			try
			{
				connection.ExecuteNonQuery(data);
				IList<Element> subplans = maintenancePlan.AllowedItems;
				// Every item must be an ElementNamed, or the cast throws.
				foreach (ElementNamed el in subplans)
				{
					if (el.IsNew)
					{
						el.ID = el.Name;
					}
				}
				// Saved before the re-reads and restored after them, so the value held before the
				// re-reads is the one kept.
				string tmp = maintenancePlan.DisignerInfo;
				foreach (CoreMaintenanceSubplan subplan in subplans)
				{
					subplan.BeginInit();
					var lst = subplan.RemoveSchedule;
					// Cleared before the re-read, which assigns a fresh list.
					if (!ReferenceEquals(lst, null))
					{
						lst.Clear();
						subplan.RemoveSchedule = null;
					}
					try
					{
						ReadSubplanDetail(subplan);
					}
					finally
					{
						subplan.EndInit();
					}
				}
				maintenancePlan.DisignerInfo = tmp;
			}
			finally
			{
				connection.Disconnect();
			}
		}
		#endregion
	}

	#endregion
}
