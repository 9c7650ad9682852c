/*
 * Declares an Exception subclass whose only constructor takes a message.
 */
namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	public class MaintenancePlanException : System.Exception
	{
		public MaintenancePlanException(string message)
			: base(message)
		{
		}
	}
}
