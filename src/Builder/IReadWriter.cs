/*
 * One object that both reads and writes a plan's stored form.
 */
namespace Quest.MaintenancePlan.PL.Builder
{
    internal interface IReadWriter : IReader, IWriter
    {
    }
}
