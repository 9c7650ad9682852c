/*
 * Declares an Exception subclass whose only constructor takes a message.
 */
namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	public class MaintenancePlanWarning : System.Exception
	{
		public MaintenancePlanWarning(string message)
			: base(message)
		{
		}
	}
}
