using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder
{
    /// <summary>
    /// Turns a maintenance plan into its stored form through a writer, and back through a reader.
    /// </summary>
    internal interface IBuilder
    {
        void BuildTo(CoreMaintenancePlan maintenancePlan, IWriter writer);

        void BuildFrom(CoreMaintenancePlan maintenancePlan, IReader reader);
    }
}
