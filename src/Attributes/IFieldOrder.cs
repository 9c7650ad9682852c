/*
 * Comparable contracts exposing an integer Order; IFieldOrder also carries a Field string.
 */
using System;
namespace Quest.MaintenancePlan.PL.Attributes
{
    public interface IOrder : IComparable
    {
        int Order { get; }
    }

    public interface IFieldOrder : IOrder, IComparable
    {
        string Field { get; }
    }
}
