/*
 * Provides the property setter used for DTS object data. It does the same conversions as
 * XmlPropertySetter, with two differences: password-marked strings go through Crypt's key
 * functions instead of the password ones, and backup device types are stored as LiteSpeed numeric
 * codes.
 */
using System;
using System.ComponentModel;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils
{
    class DtsStringAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            string newValue = Attribute.GetCustomAttribute(core.Info, typeof(PasswordPropertyTextAttribute)) != null
                                  ? Crypt.DecryptKey(value)
                                  : value;
            core.Set(sender, newValue);
        }

        public override String To(DynamicInfo core, object value)
        {
            string result = value.ToString();
            return Attribute.GetCustomAttribute(core.Info, typeof(PasswordPropertyTextAttribute)) == null
                    ? result
                    : Crypt.EncryptKey(result);
        }
    }

    class DtsObjectDataPropertySetter : XmlPropertySetter
    {
        /// <summary>
        /// Created on the first read of Instance and kept afterwards; it is a separate object from
        /// XmlPropertySetter's own instance.
        /// </summary>
        static DtsObjectDataPropertySetter Handle;

        DtsObjectDataPropertySetter() : base() {
            // The indexer replaces the existing string entry, where Add would throw on the
            // duplicate key. The backup device type has no entry in the base map, so Add is used
            // for it.
            Dictionary[typeof(string)] = new DtsStringAttributeSetter();
            Dictionary.Add(typeof(EnumBackupDeviceType), new BackupDeviceTypeAttributeSetter());
        }

        /// <summary>
        /// Hides the base Instance, so callers get this setter only when they name this class.
        /// </summary>
        new public static IPropertySetter Instance
        {
            get { return Handle ?? (Handle = new DtsObjectDataPropertySetter()); }
        }
    }
}
