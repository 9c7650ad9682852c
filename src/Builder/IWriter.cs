using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder
{
    /// <summary>
    /// Stores the text a builder made from a plan.
    /// </summary>
    internal interface IWriter
    {
        void Write(CoreMaintenancePlan maintenancePlan, string data);
    }
}
