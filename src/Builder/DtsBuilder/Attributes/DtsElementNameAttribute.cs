/*
 * Class-level attributes that name an element and its container, built on the field order
 * attributes. Without an explicit order, the element name attribute uses int.MaxValue, the largest
 * possible order value.
 */
using System;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class DtsElementNameAttribute : FieldOrderAttribute
    {
        #region DtsElementName
        public DtsElementNameAttribute(string field)
            : this(int.MaxValue, field)
        {
        }

        public DtsElementNameAttribute(int order, string field)
            : base(order, field)
        {
        }
        #endregion DtsElementName
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class DtsElementContainerNameAttribute : FieldOrderAttribute
    {
        #region DtsElementContainerName
        /// <summary>
        /// Takes only the field name; ordering is left to the base constructor.
        /// </summary>
        public DtsElementContainerNameAttribute(string field): base(field)
        {
        }
        #endregion DtsElementContainerName
    }
}
