/*
 * Snapshot of one maintenance plan: its identity, owner, creation and last-run facts, SQL version
 * number and the server it belongs to, plus a live list of subplans. Every constructor path ends
 * in the main constructor, so the field initializers (a fresh Guid, the current time) are always
 * replaced by the passed values. Of the scalar values, only NewPlan and MakeOld can change after
 * construction.
 */
using System;
using System.Collections.Generic;

using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class MaintenanceDescription : CoreNamedDescription, IPlan
	{
		private readonly Guid id = Guid.NewGuid();
		private readonly DateTime createDate = DateTime.Now;
		private readonly string owner;
		private readonly List<ISubplan> subplans = new List<ISubplan>();
		private readonly bool scheduled;
		private readonly DateTime lastRunDate = DateTime.MinValue;
		private readonly RunResult lastRunResult = (RunResult)(-1);
		private readonly int sqlver = -1;

		public MaintenanceDescription(Guid id, string name, string owner, DateTime createDate, int sqlver, bool makeOld, DateTime lastRunDate, RunResult lastRunResult, CoreServer parent)
			: base(name)
		{
			this.id = id;
			this.owner = owner;
			this.createDate = createDate;
			this.sqlver = sqlver;
			this.makeOld = makeOld;
			this.lastRunDate = lastRunDate;
			this.lastRunResult = lastRunResult;

			Parent = parent;

			// Any plan built here counts as scheduled and not new; internal code can set NewPlan
			// later.
			scheduled = true;
			newPlan = false;
		}

		/// <summary>
		/// Copies the scalar values and the parent only; the copy starts with its own empty
		/// Subplans list.
		/// </summary>
		protected MaintenanceDescription(MaintenanceDescription self) : 
			this(self.ID, self.Name, self.Owner, self.createDate, self.sqlver, self.makeOld, self.lastRunDate, self.lastRunResult, self.Parent)
		{
		}

		public CoreServer Parent { get; private set; }

		public Guid ID { get { return id; } }

		public DateTime CreateDate { get { return createDate; } }
		public string Owner { get { return owner; } }
		public List<ISubplan> Subplans { get { return subplans; } }
		public bool Scheduled { get { return scheduled; } }
		public DateTime LastRunDate { get { return lastRunDate; } }
		public RunResult LastRunResult { get { return lastRunResult; } }

		bool newPlan;
		public bool NewPlan { get { return newPlan; } internal set { newPlan = value; } }
		/// <summary>
		/// Legacy and MakeOld read the same flag.
		/// </summary>
		public bool Legacy { get { return makeOld; } }
		public int Sqlver { get { return sqlver; } }

		bool makeOld = false;
		public bool MakeOld { get { return makeOld; } internal set { makeOld = value; } }
	}
}
