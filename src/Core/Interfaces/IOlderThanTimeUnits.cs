using System.Collections;
using Quest.MaintenancePlan.PL.Enumerations;

namespace Quest.MaintenancePlan.PL.Interfaces
{
    /// <summary>
    /// An age limit: whether it applies, how many units and of which kind.
    /// </summary>
    public interface IOlderThanTimeUnits
    {
        bool EnabledOlderThan { get; set; }

        int OlderThanTimeUnits { get; set; }

        TypeTimeUnit OlderThanTimeUnitType { get; set; }

        /// <summary>Units offered for choice (named TypeTimeUnit values).</summary>
        IList ValueTimeUnit { get; }
    }

    /// <summary>
    /// An object that keeps an age limit.
    /// </summary>
    public interface IGetOlderThanTimeUnits
    {
        IOlderThanTimeUnits OlderThanTimeUnit { get; }
    }
}
