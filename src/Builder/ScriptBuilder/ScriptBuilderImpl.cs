using System.Text;
using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder.ScriptBuilder
{
	/// <summary>
	/// Functional ScriptBuilder. Builds the script of a maintenance plan and reads it back
	/// </summary>
	internal class ScriptBuilderImpl : IBuilder
	{
		#region Building script

		/// <summary>
		/// MarkOld runs only after Write returns, so a failed write leaves the plan marked as
		/// changed.
		/// </summary>
		public void BuildTo(CoreMaintenancePlan maintenancePlan, IWriter writer)
		{
			var builder = new StringBuilder();
			maintenancePlan.GenerateScript(builder);
			writer.Write(maintenancePlan, builder.ToString());
			maintenancePlan.MarkOld();
		}

		public void BuildFrom(CoreMaintenancePlan maintenancePlan, IReader reader)
		{
			// The string returned by the reader is ignored.
			reader.Read(maintenancePlan);
		}

		#endregion

	}
}
