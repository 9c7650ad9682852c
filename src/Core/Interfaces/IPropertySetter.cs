using System.Xml;
using Quest.MaintenancePlan.PL.DynamicCode;

namespace Quest.MaintenancePlan.PL.Interfaces
{
    /// <summary>
    /// Moves a member's value between an object and its stored text.
    /// </summary>
    public interface IPropertySetter
    {
        /// <summary>Reads the node's value into the member; a null node changes nothing.</summary>
        void Get(object sender, DynamicInfo core, XmlNode node);

        /// <summary>Reads a value (taken as its text) into the member.</summary>
        void Get(object sender, DynamicInfo core, object value);

        /// <summary>Writes the member's value into the node.</summary>
        void Set(object sender, DynamicInfo core, XmlNode node);
    }
}
