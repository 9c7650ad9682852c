using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;

namespace Quest.MaintenancePlan.PL.Builder
{
    /// <summary>
    /// Reads a stored plan: Read returns its stored text, ReadSubplanDetail fills one subplan.
    /// </summary>
    internal interface IReader
    {
        string Read(CoreMaintenancePlan maintenancePlan);

        void ReadSubplanDetail(CoreMaintenanceSubplan subplan);
    }
}
