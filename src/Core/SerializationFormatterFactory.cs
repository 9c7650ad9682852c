/*
 * Supplies the formatter that ObjectCloner uses, a new BinaryFormatter on each call.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Quest.MaintenancePlan.PL.Core
{
    public static class SerializationFormatterFactory
    {
        public static IFormatter GetFormatter()
        {
            return new BinaryFormatter();
        }
    }
}
