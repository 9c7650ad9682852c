namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	/// <summary>
	/// Stands for System.DateTimeOffset in Utils' type table on a runtime that lacks it.
	/// </summary>
	internal sealed class SafeDateTimeOffset
	{
	}
}
