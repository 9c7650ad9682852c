namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;

    /// <summary>Names the Agent job procedure parameter that a property is written to</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SetFieldAttribute : Attribute
    {
        public SetFieldAttribute(string field)
        {
            Field = field;
        }

        public string Field { get; private set; }
    }
}
