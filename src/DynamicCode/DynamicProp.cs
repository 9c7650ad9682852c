namespace Quest.MaintenancePlan.PL.DynamicCode
{
    /// <summary>
    /// A member found by its attribute: the attribute instance (kept and shared by the cache) and
    /// the member's accessors.
    /// </summary>
    public class DynamicProp
    {
        public DynamicProp(System.Attribute attribute, DynamicInfo core)
        {
            Attribute = attribute;
            Core = core;
        }

        public System.Attribute Attribute { get; private set; }

        public DynamicInfo Core { get; private set; }
    }
}
