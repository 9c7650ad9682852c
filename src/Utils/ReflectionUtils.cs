using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Object creation and reading of class and enum attributes.
    /// </summary>
    public static class ReflectionUtils
    {
        public static T MakeNew<T>()
        {
            return (T)MakeNew(typeof(T));
        }

        /// <summary>
        /// Calls the constructor that fits args, public or not; null args means the parameterless
        /// one.
        /// </summary>
        public static object MakeNew(Type type, params object[] args)
        {
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                            null, args, null);
        }

        /// <summary>
        /// The [DataReadQuery] text with the largest version not above the server version (a query
        /// without a version fits every server); null when none fits.
        /// </summary>
        public static string ReadQuery(Type type, int version)
        {
            DataReadQueryAttribute result = null;
            foreach (DataReadQueryAttribute attribute in type.GetCustomAttributes(typeof(DataReadQueryAttribute), true))
                if (attribute.Order <= version && (result == null || attribute.Order > result.Order))
                    result = attribute;
            return result == null ? null : result.Query;
        }

        /// <summary>
        /// Copies every public readable property of source to the writable public property of the
        /// same name and a compatible type on target.
        /// </summary>
        public static void AssignTo(object source, object target)
        {
            foreach (var from in source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!from.CanRead || from.GetIndexParameters().Length > 0)
                    continue;
                var to = target.GetType().GetProperty(from.Name, BindingFlags.Instance | BindingFlags.Public);
                if (to != null && to.CanWrite && to.GetIndexParameters().Length == 0 &&
                    to.PropertyType.IsAssignableFrom(from.PropertyType))
                    to.SetValue(target, from.GetValue(source, null), null);
            }
        }

        /// <summary>
        /// Text of an enum value: its [DescriptionRes], else its [Description], else its name (or
        /// the number when no member has that value).
        /// </summary>
        public static string EnumDescription(Type enumType, object value)
        {
            var name = Enum.GetName(enumType, value);
            if (name == null)
                return value.ToString();
            var field = enumType.GetField(name);
            var res = (DescriptionResAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionResAttribute));
            if (res != null)
                return res.Description;
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : name;
        }

        /// <summary>
        /// One item per enum member, in declaration order: the text of its attributeType
        /// description (a DescriptionAttribute kind), else its name, with the member as value.
        /// </summary>
        public static NamedDescription[] EnumDescriptionList(Type enumType, Type attributeType)
        {
            return enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field =>
                {
                    var description = Attribute.GetCustomAttribute(field, attributeType) as DescriptionAttribute;
                    return new NamedDescription(description != null ? description.Description : field.Name,
                                                field.GetValue(null));
                })
                .ToArray();
        }

        /// <summary>
        /// Script keys of the class's own [ScriptTask] attributes (not inherited), in order.
        /// </summary>
        public static string[] DefinitionScripts(Type type)
        {
            return Ordered<ScriptTaskAttribute>(type).Select(a => a.Command).ToArray();
        }

        /// <summary>
        /// Class names of the class's own [DatabaseMaintenanceClass] attributes, native first.
        /// </summary>
        public static string[] DefinitionMaintenanceClass(Type type)
        {
            return Ordered<DatabaseMaintenanceClassAttribute>(type).Select(a => a.Field).ToArray();
        }

        /// <summary>
        /// Server versions of [VersionTask]; a class without one fits every version ({-1}).
        /// </summary>
        public static int[] DefinitionVersion(Type type)
        {
            return VersionTask(type).Versions;
        }

        /// <summary>
        /// Required engine version of [VersionTask], as for a class marked [VersionTask()] when it
        /// has none.
        /// </summary>
        public static Version DefinitionEngineVersion(Type type)
        {
            return VersionTask(type).ReqVersion;
        }

        /// <summary>
        /// The class's own [BitmapRes] image of the asked size, or null.
        /// </summary>
        public static Bitmap DefinitionBitmap(Type type, bool large)
        {
            var attribute = ((BitmapResAttribute[])type.GetCustomAttributes(typeof(BitmapResAttribute), false))
                .FirstOrDefault(a => a.Large == large);
            return attribute != null ? attribute.Bitmap : null;
        }

        private static VersionTaskAttribute VersionTask(Type type)
        {
            return (VersionTaskAttribute)Attribute.GetCustomAttribute(type, typeof(VersionTaskAttribute), false)
                   ?? new VersionTaskAttribute();
        }

        private static T[] Ordered<T>(Type type) where T : OrderAttribute
        {
            var result = (T[])type.GetCustomAttributes(typeof(T), false);
            Array.Sort(result);
            return result;
        }
    }
}
