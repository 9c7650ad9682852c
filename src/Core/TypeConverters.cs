using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Core
{
    /// <summary>
    /// Shows a collection property by the class description of the collection.
    /// </summary>
    public class CollectionTypeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ICollection)
                return Element.ClassDescription(value.GetType());
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Base of the name pickers: the names come from the plan that owns the edited element.
    /// </summary>
    public abstract class PlanNamesConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var element = context != null ? context.Instance as Element : null;
            while (element != null && !(element is CoreMaintenancePlan))
                element = element.Parent;
            var names = new List<string>();
            if (element != null)
                AddNames((CoreMaintenancePlan)element, names);
            return new StandardValuesCollection(names);
        }

        protected abstract void AddNames(CoreMaintenancePlan plan, List<string> names);
    }

    /// <summary>
    /// Names of the plan's connections, the local one first.
    /// </summary>
    public class ConnectionTypeConverter : PlanNamesConverter
    {
        protected override void AddNames(CoreMaintenancePlan plan, List<string> names)
        {
            foreach (var connection in plan.ConnectionList)
                names.Add(connection.Name);
        }
    }

    /// <summary>
    /// Names of the Agent operators on the plan's server.
    /// </summary>
    public class OperatorTypeConverter : PlanNamesConverter
    {
        protected override void AddNames(CoreMaintenancePlan plan, List<string> names)
        {
            foreach (var item in plan.LocalServerConnection.GetOperators())
                names.Add(item.Name);
        }
    }

    /// <summary>
    /// Describes T as the reflection provider does, but names the class by its localized class
    /// description.
    /// </summary>
    public class LocalizedTypeDescriptionProvider<T> : TypeDescriptionProvider
    {
        public LocalizedTypeDescriptionProvider()
            : base(TypeDescriptor.GetProvider(typeof(object)))
        {
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            return new LocalizedTypeDescriptor(base.GetTypeDescriptor(objectType, instance));
        }

        private class LocalizedTypeDescriptor : CustomTypeDescriptor
        {
            public LocalizedTypeDescriptor(ICustomTypeDescriptor parent)
                : base(parent)
            {
            }

            public override string GetClassName()
            {
                return Element.ClassDescription(typeof(T));
            }
        }
    }
}
