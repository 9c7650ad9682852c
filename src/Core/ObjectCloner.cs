/*
 * Deep-copies an object by serializing it into memory with the shared formatter and reading it
 * back; the object must be serializable, and fields marked NonSerialized come back with default
 * values.
 */
using System;
using System.IO;

namespace Quest.MaintenancePlan.PL.Core
{
    public static class ObjectCloner
    {
        public static Object Clone(object obj)
        {

            using (var mStream = new MemoryStream())
            {
                var formatter = SerializationFormatterFactory.GetFormatter();
                formatter.Serialize(mStream, obj);
                mStream.Position = 0;

                var returnObj = formatter.Deserialize(mStream);

                return returnObj;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NotPersistentAttribute : Attribute
    { }
}
