/*
 * Loads and stores EnumBackupDeviceType properties as numeric LiteSpeed device codes, using the
 * static mapping helpers of ConvertableAttributeSetter in both directions.
 */
using System;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.PL.DynamicCode;

namespace Quest.MaintenancePlan.PL.Utils
{
    class BackupDeviceTypeAttributeSetter : ConvertableAttributeSetter
    {
        public override void From(object sender, DynamicInfo core, String value)
        {
            int param = 0;
            // Accepts a number or a LiteSpeedBackupDeviceType member name. If neither parses, the
            // error is logged and 0 is passed on, and ToEnumBackup maps 0 like any other code.
            if (!int.TryParse(value, out param))
            {
                try
                {
                    param = (int)Enum.Parse(typeof(LiteSpeedBackupDeviceType), value);
                } catch (Exception e)
                {
                    LogManager.Log.Error("BackupDeviceTypeAttributeSetter", e);
                    param = 0;
                }
            }


            core.Set(sender, ToEnumBackup(param));
        }

        public override String To(DynamicInfo core, object value)
        {
            return base.To(core, FromEnumBackup((EnumBackupDeviceType)value));
        }
     }
}
