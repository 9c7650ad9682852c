using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
	/// <summary>
	/// Runs the Agent job of one subplan of a plan; the dialog picks the job from Jobs. In the
	/// foreground Execute waits for the job and throws its failure; in the background it returns
	/// at once and reports through WorkComplete.
	/// </summary>
	[ClassDescriptionRes("ExecutingSubplanDesc")]
	[ClassWokerGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.ExecuteSubplanForm")]
	public class ExecuteSubplan : Element, INotifyWorker
	{
		public event NotifyWorkCompleteHandler WorkComplete;

		public MaintenanceDescription PlanDescription { get; set; }

		public bool ExecuteInBackground { get; set; }

		/// <summary>
		/// The job of the chosen subplan.
		/// </summary>
		public JobDescription Job { get; set; }

		/// <summary>
		/// The jobs of the plan's subplans.
		/// </summary>
		public IList<JobDescription> Jobs
		{
			get
			{
				return Connection.QueryHelper.ExecuteList<JobDescription>(
					string.Format(Queries.Queries.GetExecuteSuplanList, PlanDescription.ID));
			}
		}

		/// <summary>
		/// ExecutingSubplanDesc with {0} the plan's name.
		/// </summary>
		public string Caption
		{
			get { return string.Format(ClassDescription(), PlanDescription.Name); }
		}

		private CoreConnection Connection
		{
			get { return ((CoreServer)Parent).LocalServerConnection; }
		}

		public void Execute()
		{
			if (!ExecuteInBackground)
			{
				Connection.QueryHelper.Execute(Job);
				return;
			}

			AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
			ThreadPool.QueueUserWorkItem(delegate
				{
					NotifyWorkCompleteArgs args;
					try
					{
						Connection.QueryHelper.Execute(Job);
						args = new NotifyWorkCompleteArgs(Caption, WorkCompleteResult.Success, ResMng.GetString("SubplanRunSuccess"), null);
					}
					catch (Exception e)
					{
						args = new NotifyWorkCompleteArgs(Caption, WorkCompleteResult.Failure, ResMng.GetString("SubplanRunFaiure"), e);
					}
					operation.PostOperationCompleted(delegate
						{
							var handler = WorkComplete;
							if (handler != null)
								handler(this, args);
						}, null);
				});
		}
	}
}
