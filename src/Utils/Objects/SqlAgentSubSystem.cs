/*
 * Row type for the list of SQL Server Agent subsystems that msdb.dbo.sp_enum_sqlagent_subsystems
 * returns: the description column fills Name and the subsystem column fills Subsysem, which both
 * constructors start as empty rather than null.
 */
using System;

using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.Utils.Objects {
	[Serializable]
	[DataReadQuery("exec msdb.dbo.sp_enum_sqlagent_subsystems")]
	public class SqlAgentSubSystem : NamedDescription {
		public SqlAgentSubSystem() {
			this.Subsysem = string.Empty;
		}

		public SqlAgentSubSystem(string name, object value)
			: base(name, value) {
			this.Subsysem = string.Empty;
		}

		[DataField("description")]
		public override string Name {
			get {
				return base.Name;
			}

			set {
				base.Name = value;
			}
		}

		[DataField("subsystem")]
		public string Subsysem {
			get;
			set;
		}
	}
}
