/*
 * Internal enum of two outcome values, Ignore and Failure.
 */
namespace Quest.MaintenancePlan.PL.Builder
{
    enum BuilderResult
    {
        Ignore,
        Failure
    }
}
