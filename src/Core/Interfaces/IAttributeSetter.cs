using Quest.MaintenancePlan.PL.DynamicCode;

namespace Quest.MaintenancePlan.PL.Interfaces
{
    /// <summary>
    /// Text conversion of one member type.
    /// </summary>
    public interface IAttributeSetter
    {
        /// <summary>Parses value and assigns it to the member of sender.</summary>
        void From(object sender, DynamicInfo core, string value);

        /// <summary>Text to store for a non-null member value.</summary>
        string To(DynamicInfo core, object value);
    }
}
