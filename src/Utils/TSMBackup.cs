using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.TSM;

namespace Quest.MaintenancePlan.PL.Utils
{
	/// <summary>
	/// One backup listed by the storage manager (a row of xp_view_tsmcontents).
	/// </summary>
	public class TSMBackup : ITSMBackup
	{
		public string HighLevel { get; set; }

		public string LowLevel { get; set; }

		public string ManagementClass { get; set; }

		public string PointInTime { get; set; }

		public string Server { get; set; }

		public string Database { get; set; }

		public PlanBackupType BackupType { get; set; }
	}
}
