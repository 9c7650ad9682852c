/*
 * Converts between the text stored for a property and the property's typed value, with one setter
 * class per value type. From parses a string and writes the result onto the sender through
 * DynamicInfo.Set, and To turns a value that was read back into a string.
 * ConvertableAttributeSetter is the fallback: it uses Convert.ChangeType and ToString, and each
 * subclass overrides only the direction its type needs. The two static helpers translate backup
 * device types between EnumBackupDeviceType and the numeric LiteSpeedBackupDeviceType codes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils
{
    class ConvertableAttributeSetter : IAttributeSetter
    {
        public virtual void From(object sender, DynamicInfo core, string value)
        {
            // Convert.ChangeType uses the current culture and throws when the text does not fit
            // core.InfoType, for example an empty string for an int property. Nothing is caught
            // here.
            core.Set(sender, Convert.ChangeType(value, core.InfoType));
        }

        public virtual string To(DynamicInfo core, object value)
        {
            // Throws on a null value; XmlPropertySetter.Set checks for null before it calls this.
            return value.ToString();
        }

        public static EnumBackupDeviceType ToEnumBackup(int value)
        {
            EnumBackupDeviceType result;
            // Unknown numbers fall through to File, so an out-of-range code never throws. CDROM,
            // Tape and VDI keep their meaning and every other value becomes File.
            switch ((LiteSpeedBackupDeviceType)value)
            {
                case LiteSpeedBackupDeviceType.CDROM:
                    result = EnumBackupDeviceType.CDROM;
                    break;
                case LiteSpeedBackupDeviceType.Tape:
                    result = EnumBackupDeviceType.Tape;
                    break;
                case LiteSpeedBackupDeviceType.VDI:
                    result = EnumBackupDeviceType.VDI;
                    break;
                default:
                    result = EnumBackupDeviceType.File;
                    break;
            }
            return result;
        }

        public static int FromEnumBackup(EnumBackupDeviceType value)
        {
            // File is the starting value, so File and any enum member without a case below map to
            // File.
            LiteSpeedBackupDeviceType result = LiteSpeedBackupDeviceType.File;
            switch (value)
            {

                case EnumBackupDeviceType.CDROM:
                    result = LiteSpeedBackupDeviceType.CDROM;
                    break;
                case EnumBackupDeviceType.VDI:
                    result = LiteSpeedBackupDeviceType.VDI;
                    break;
                case EnumBackupDeviceType.Tape:
                // SQLServer has no LiteSpeed counterpart and is stored as Tape, so reading it back
                // through ToEnumBackup yields Tape, not SQLServer.
                case EnumBackupDeviceType.SQLServer:
                    result = LiteSpeedBackupDeviceType.Tape;
                    break;
            }
            return (int)result;
        }

    }

    class StringAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            // Properties marked with PasswordPropertyTextAttribute pass through
            // Crypt.DecryptPassword when loaded and through Crypt.EncryptPassword in To. Only for
            // those properties does the stored text differ from the value in memory.
            string newValue = Attribute.GetCustomAttribute(core.Info, typeof(PasswordPropertyTextAttribute)) != null
                                    ? Crypt.DecryptPassword(value)
                                    : value;
            core.Set(sender, newValue);
        }

        public override String To(DynamicInfo core, object value)
        {
            string result = value.ToString();
            return Attribute.GetCustomAttribute(core.Info, typeof(PasswordPropertyTextAttribute)) == null
                    ? result
                    : Crypt.EncryptPassword(result);
        }
    }

    class GuidAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            // The Guid constructor throws FormatException on malformed or empty text.
            core.Set(sender, new Guid(value));
        }
    }

    class EnumAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(core.InfoType);
            // With the default EnumConverter the text goes to Enum.Parse, which takes either a
            // member name or a numeric string such as '2'. A type with its own TypeConverter is
            // parsed by that converter instead.
            object val = converter.GetType() == typeof(EnumConverter)
                                    ? Enum.Parse(core.InfoType, value) 
                                    : converter.ConvertFrom(value);
            core.Set(sender, val);
        }

        public override String To(DynamicInfo core, object value)
        {
            // Writes the numeric value, not the name, so a member whose value is 2 is stored as
            // '2'. The unboxing cast expects an enum whose underlying type is int.
            return base.To(core, (int)value);
        }
    }

    class TimeSpanAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            TimeSpan val;
            // Unparsable text does not throw; the property is set to TimeSpan.MinValue instead.
            if (!TimeSpan.TryParse(value, out val))
                val = TimeSpan.MinValue;
            core.Set(sender, val);
        }
    }

    class VersionAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            // The Version constructor throws on text that is not dotted numbers, such as an empty
            // string.
            Version val = new Version(value);
            core.Set(sender, val);
        }
    }

    class DateTimeAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            DateTime val;
            // Unparsable text becomes DateTime.MinValue instead of throwing, and parsing follows
            // the current culture.
            if (!DateTime.TryParse(value, out val))
                val = DateTime.MinValue;
            core.Set(sender, val);
        }
    }

    class BooleanAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            int result;
            // Numeric text is read as a flag: '0' gives false, while '5' or '-1' give true. Any
            // other text, such as 'True', goes to Convert.ChangeType.
            if (int.TryParse(value, out result))
            {
                bool val = result != 0;
                core.Set(sender, val);
            }
            else
                base.From(sender, core, value);
        }
    }

    class SizeAttributeSetter : PointAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            int width, height;
            // Uses the inherited Math helper to split the text into two integers. When it returns
            // false, the property is left unchanged.
            if (Math(out width, out height, value))
            {
                Size size = new Size(width, height);
                core.Set(sender, size);
            }
        }
    }
}
