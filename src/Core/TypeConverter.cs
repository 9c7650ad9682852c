/*
 * Provides property-grid helpers. CoreEditor shows an ellipsis button and lets an IEditableUI
 * value edit itself. EnumTypeConverter shows enum members by their descriptions and converts
 * between those texts and values through a cached NamedDescription list. PropertySorter lists an
 * object's properties by the Order of DisplayNameResAttribute, then alphabetically.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.Core
{
    public class CoreEditor : UITypeEditor
    {
        /// <summary>
        /// Only when both context and provider are given does it call EditGUI on the value itself;
        /// the base call returns the value unchanged, so edits happen on that same object.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            if ((context != null) && (provider != null))
            {
                var editorService = (value as IEditableUI);
                if (editorService != null)
                    editorService.EditGUI(EditModeUI.AllowEdit);
            }
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Modal gives the grid an ellipsis button; without a context the base style applies.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
                return UITypeEditorEditStyle.Modal;
            return base.GetEditStyle(context);
        }
    }

    public class EnumTypeConverter : EnumConverter
    {
        public EnumTypeConverter(Type type) : base(type)
        {
        }

        /// <summary>
        /// Only string is supported as a target or a source, matching the display-text mapping.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return (destType == typeof(string));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                                         object value, Type destType)
        {
            // A NamedDescription gives its Name; other values are looked up in the standard
            // values, and a value with no entry, such as a hidden member, becomes an empty string.
            if (value is NamedDescription)
                return (value as NamedDescription).Name;
            var list = GetStandardValues(context);
            if ((list != null) && (list.Count > 0))
            {
                if (list[0] is NamedDescription)
                {
                    foreach (NamedDescription catDesc in list)
                    {
                        if (catDesc.Value.Equals(value))
                            return catDesc.Name;
                    }
                    return String.Empty;
                }
            }
            return base.ConvertTo(context, culture, value, destType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return (srcType == typeof(string));
        }

        /// <summary>
        /// Matches the text against each entry's Name exactly and case-sensitively; text with no
        /// entry gives null rather than an exception.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var list = GetStandardValues(context);
            if ((list != null) && (list.Count > 0))
            {
                if (list[0] is NamedDescription)
                {
                    foreach (NamedDescription catDesc in list)
                    {
                        if (catDesc.Name.Equals(value))
                            return catDesc.Value;
                    }
                    return null;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        #region Overridden methods

        // Copied from EnumConverter. Copied to avoid explicit localizations

        #region GetStandardValues implementation
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Built once and cached in Values; later calls return the same collection.
            if (Values == null)
            {
                Type t = TypeDescriptor.GetReflectionType(EnumType);
                if (t == null)
                    t = EnumType;

                FieldInfo[] imap = t.GetFields(BindingFlags.Static | BindingFlags.Public);
                List<NamedDescription> list = null;
                if (imap != null && imap.Length > 0)
                    list = new List<NamedDescription>(imap.Length);
                if (list != null)
                {
                    foreach (object value in Enum.GetValues(EnumType))
                    {
                        var field = EnumType.GetField(Enum.GetName(EnumType, value));
                        var browsable = (BrowsableAttribute)Attribute.GetCustomAttribute(field, typeof(BrowsableAttribute));
                        // Members marked Browsable(false) get no entry, so they neither appear nor
                        // convert.
                        if (browsable != null && !browsable.Browsable)
                            continue;

                        String rtl = null;
                        try
                        {
                            if (field.Name != null)
                            {
                                // The display text comes from DescriptionResAttribute, else
                                // DescriptionAttribute, else the member's own name.
                                DescriptionResAttribute displayAttribute = (DescriptionResAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionResAttribute));
                                if (displayAttribute != null)
                                    rtl = displayAttribute.Description;
                                else
                                {
                                    DescriptionAttribute descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
                                    if (descriptionAttribute != null)
                                        rtl = descriptionAttribute.Description;
                                    else
                                    {
                                        // Use default Enum name
                                        // It's an assumption that we could convert a field name with the Enum.Parse method
                                        rtl = Enum.Parse(EnumType, field.Name).ToString();
                                    }
                                }
                            }
                        }
                        catch (System.ArgumentException)
                        {
                        }

                        // An ArgumentException while reading the text leaves rtl null, so the
                        // member is skipped.
                        if (rtl != null)
                            list.Add(new NamedDescription(rtl, value));
                    }
                }

                // An enum type with no public static fields gets a collection built from null.
                var arr = list != null ? list.ToArray() : null;
                Values = new TypeConverter.StandardValuesCollection(arr);
            }
            return Values;
        }
        #endregion

        #endregion
    }

    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var origColl = TypeDescriptor.GetProperties(value, attributes);
            var list = new System.Collections.ArrayList();
            foreach (PropertyDescriptor prop in origColl)
            {
                var attr = prop.Attributes[typeof(DisplayNameResAttribute)];
                // Properties without DisplayNameResAttribute get Int32.MaxValue and so come last.
                var order = (attr != null) ? ((DisplayNameResAttribute)attr).Order : Int32.MaxValue;
                list.Add(new PropertyOrderPair(prop.Name, order));
            }
            list.Sort();
            var sortedNames = new System.Collections.ArrayList();
            foreach (PropertyOrderPair pop in list)
            {
                sortedNames.Add(pop.Name);
            }
            // Sorting by the ordered names rearranges the original descriptors. For example, Name
            // (Order 1), ID (Order 2) and the unordered Description and Active come out as Name,
            // ID, Active, Description.
            return origColl.Sort((string[])sortedNames.ToArray(typeof(string)));
        }

        private class PropertyOrderPair : IComparable
        {
            private readonly int order = 0;
            private readonly string name = "";

            public PropertyOrderPair(string name, int order)
            {
                this.order = order;
                this.name = name;
            }

            public String Name
            {
                get { return name; }
            }

            // Compare based on the ordering criteria
            public int CompareTo(object obj)
            {
                // Compares by Order first and breaks ties with a culture-sensitive name
                // comparison.
                var result = order.CompareTo(((PropertyOrderPair)obj).order);
                if (result == 0)
                {
                    var value = ((PropertyOrderPair)obj).name;
                    // Default is alphabetical
                    result = String.Compare(name, value);
                }
                return result;
            }
        }
    }
}
