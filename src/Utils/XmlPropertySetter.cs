/*
 * Moves property values between objects and XML node text. The setter is chosen by the exact type
 * in core.InfoType: registered types get their own converter, other enums share the enum setter,
 * and everything else falls back to Convert.ChangeType. The Get overloads parse text into the
 * property on sender, while Set writes the property's current value into the node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils
{
    class XmlPropertySetter: IPropertySetter
    {
        /// <summary>
        /// Both static setters hold no state and are shared by every XmlPropertySetter and its
        /// subclasses.
        /// </summary>
        static readonly ConvertableAttributeSetter shared = new ConvertableAttributeSetter();
        static readonly EnumAttributeSetter enumAttributeSetter = new EnumAttributeSetter();
        /// <summary>
        /// Subclasses adjust this map in their constructors through Dictionary.
        /// </summary>
        readonly Dictionary<Type, IAttributeSetter> setDictionary;

        protected XmlPropertySetter()
        {
            setDictionary = new Dictionary<Type, IAttributeSetter>
                              {
                                  { typeof(String), new StringAttributeSetter() },
                                  { typeof(TimeSpan), new TimeSpanAttributeSetter() },
                                  { typeof(DateTime), new DateTimeAttributeSetter() },
                                  { typeof(Version), new VersionAttributeSetter() },
                                  { typeof(Point), new PointAttributeSetter() },
                                  { typeof(Size), new SizeAttributeSetter() },
                                  { typeof(Boolean), new BooleanAttributeSetter() },
                                  { typeof(Guid), new GuidAttributeSetter() },
                                  { typeof(Object), shared }
                              };
        }

        protected Dictionary<Type, IAttributeSetter> Dictionary
        {
            get { return setDictionary; }
        }

        static XmlPropertySetter Handle;

        public static IPropertySetter Instance {
            get { return Handle ?? (Handle = new XmlPropertySetter()); }
        }

        IAttributeSetter GetSetter(Type type)
        {
            IAttributeSetter result;
            // Lookup is by exact type, so a type that is not registered, such as a nullable one,
            // falls back to the enum setter or the default setter.
            if (!setDictionary.TryGetValue(type, out result))
                result = type.IsEnum ? enumAttributeSetter : shared;
            return result;
        }

        void Get(object sender, DynamicInfo core, string value)
        {
            GetSetter(core.InfoType).From(sender, core, value);
        }

        public void Get(object sender, DynamicInfo core, object value)
        {
            // Null is passed on as an empty string, and the result depends on the setter. For
            // example, TimeSpan and DateTime become MinValue, and strings become empty.
            string sValue = value == null ? String.Empty : value.ToString();
            Get(sender, core, sValue);
        }

        public void Get(object sender, DynamicInfo core, XmlNode node)
        {
            // A missing node leaves the property unchanged.
            if (node != null)
                Get(sender, core, node.Value);
        }

        public void Set(object sender, DynamicInfo core, XmlNode node)
        {
            if (node != null)
            {
                object value = core.Get(sender);
                // A null property value is written as an empty string, so null and empty read back
                // the same way.
                node.Value = value == null ? String.Empty : GetSetter(core.InfoType).To(core, value);
            }
        }
    }
}
