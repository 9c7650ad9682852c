/*
 * A plain List of BaseJobSaverItem entries that adds no members.
 */
using System.Collections.Generic;

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
	#region BaseJobSaverItemCollection

	public class BaseJobSaverItemCollection : List<BaseJobSaverItem>
	{
	}
	#endregion
}
