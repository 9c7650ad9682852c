using System;
using System.Collections.Generic;
using System.Linq;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.MaintenanceTask;

namespace Quest.MaintenancePlan.PL.ClientSide
{
    /// <summary>
    /// Reflection over the library's own classes: attributed members, members by name and the
    /// registry of task classes.
    /// </summary>
    public static class ProxyLibrary
    {
        private static class PropertyCache<TAttr> where TAttr : Attribute
        {
            public static readonly Dictionary<Type, IList<DynamicProp>> Items = new Dictionary<Type, IList<DynamicProp>>();
        }

        private static readonly Dictionary<KeyValuePair<Type, string>, DynamicInfo> propInfos =
            new Dictionary<KeyValuePair<Type, string>, DynamicInfo>();

        private static readonly object definedLock = new object();
        private static DefinedUtilizeTask[] definedTasks;

        /// <summary>
        /// Members of the type and its bases that carry an attribute of exactly TAttr (a subclass
        /// does not count), one per name from its most derived declaration, in the attribute's
        /// order; equal orders keep the order found. Built once per type and attribute type, so
        /// the attribute instances are shared.
        /// </summary>
        public static IList<DynamicProp> GetPropertyCache<TAttr>(this Type type) where TAttr : Attribute
        {
            var cache = PropertyCache<TAttr>.Items;
            lock (cache)
            {
                IList<DynamicProp> result;
                if (!cache.TryGetValue(type, out result))
                {
                    var names = new HashSet<string>();
                    var found = new List<DynamicProp>();
                    for (var t = type; t != null; t = t.BaseType)
                    {
                        var members = t.GetProperties(DynamicInfo.DeclaredMembers)
                            .Where(p => p.GetIndexParameters().Length == 0)
                            .Cast<System.Reflection.MemberInfo>()
                            .Concat(t.GetFields(DynamicInfo.DeclaredMembers));
                        foreach (var member in members)
                        {
                            if (!names.Add(member.Name))
                                continue;
                            var attribute = Attribute.GetCustomAttributes(member, true)
                                .FirstOrDefault(a => a.GetType() == typeof(TAttr));
                            if (attribute != null)
                                found.Add(new DynamicProp(attribute, new DynamicInfo(member)));
                        }
                    }
                    result = found.OrderBy(p => p.Attribute is IOrder ? ((IOrder)p.Attribute).Order : int.MaxValue).ToList();
                    cache.Add(type, result);
                }
                return result;
            }
        }

        /// <summary>
        /// The named property or field of the type (most derived declaration), cached.
        /// </summary>
        public static DynamicInfo PropInfo(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            lock (propInfos)
            {
                DynamicInfo result;
                if (!propInfos.TryGetValue(key, out result))
                {
                    result = new DynamicInfo(type, name);
                    propInfos.Add(key, result);
                }
                return result;
            }
        }

        public static object Get(object target, string name)
        {
            return PropInfo(target.GetType(), name).Get(target);
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Get(target, name);
        }

        public static void Set(object target, string name, object value)
        {
            PropInfo(target.GetType(), name).Set(target, value);
        }

        /// <summary>
        /// Every concrete task class of this assembly that names its own maintenance class. A
        /// class comes before the classes it derives from, so that a legacy job step is read by
        /// the most specific task first (SmartDiffTask takes its keys before LiteSpeedBackupTask);
        /// otherwise by name.
        /// </summary>
        public static IEnumerable<DefinedUtilizeTask> DefinedTasks
        {
            get
            {
                lock (definedLock)
                {
                    if (definedTasks == null)
                        definedTasks = typeof(CorePlanTask).Assembly.GetTypes()
                            .Where(t => t.IsSubclassOf(typeof(CorePlanTask)) && !t.IsAbstract &&
                                        Attribute.IsDefined(t, typeof(DatabaseMaintenanceClassAttribute), false))
                            .OrderByDescending(Depth)
                            .ThenBy(t => t.Name, StringComparer.Ordinal)
                            .Select(t => new DefinedUtilizeTask(t))
                            .ToArray();
                    return definedTasks;
                }
            }
        }

        /// <summary>
        /// Task types the backup engine can take over when a plan is converted: the backup tasks
        /// and the file cleanup task.
        /// </summary>
        public static readonly ICollection<Type> EngineTasks =
            new[] { typeof(LiteSpeedBackupTask), typeof(SmartDiffTask), typeof(FileCleanupTask) };

        private static int Depth(Type type)
        {
            var result = 0;
            for (var t = type.BaseType; t != null; t = t.BaseType)
                result++;
            return result;
        }
    }
}
