using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Quest.MaintenancePlan.PL.DynamicCode
{
    /// <summary>
    /// An instance property or field of a type with compiled accessors. Non-public accessors are
    /// used as well; Get or Set is null when the member has no getter or no setter.
    /// </summary>
    public class DynamicInfo
    {
        internal const BindingFlags DeclaredMembers =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Takes the most derived declaration of the named property or field.
        /// </summary>
        public DynamicInfo(Type type, string name)
            : this(Find(type, name))
        {
        }

        public DynamicInfo(MemberInfo info)
        {
            Info = info;
            var target = Expression.Parameter(typeof(object), "target");
            var value = Expression.Parameter(typeof(object), "value");
            var instance = Expression.Convert(target, info.DeclaringType);
            MemberExpression member;
            bool canRead, canWrite;
            var property = info as PropertyInfo;
            if (property != null)
            {
                InfoType = property.PropertyType;
                member = Expression.Property(instance, property);
                canRead = property.GetGetMethod(true) != null;
                canWrite = property.GetSetMethod(true) != null;
            }
            else
            {
                var field = (FieldInfo)info;
                InfoType = field.FieldType;
                member = Expression.Field(instance, field);
                canRead = true;
                canWrite = !field.IsInitOnly && !field.IsLiteral;
            }
            if (canRead)
                Get = Expression.Lambda<Func<object, object>>(
                    Expression.Convert(member, typeof(object)), target).Compile();
            if (canWrite)
                Set = Expression.Lambda<Action<object, object>>(
                    Expression.Assign(member, Expression.Convert(value, InfoType)), target, value).Compile();
        }

        public MemberInfo Info { get; private set; }

        /// <summary>Declared type of the property or field.</summary>
        public Type InfoType { get; private set; }

        public Func<object, object> Get { get; private set; }

        public Action<object, object> Set { get; private set; }

        /// <summary>
        /// Looks from the type up through its bases; an indexer never matches.
        /// </summary>
        internal static MemberInfo Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var property in t.GetProperties(DeclaredMembers))
                    if (property.Name == name && property.GetIndexParameters().Length == 0)
                        return property;
                var field = t.GetField(name, DeclaredMembers);
                if (field != null)
                    return field;
            }
            throw new MissingMemberException(type.FullName, name);
        }
    }
}
