/*
 * Wraps a backup device so its name, physical location and type can be edited through properties
 * that raise change notifications, and can create the device on a server. DeviceType maps between
 * the base LiteSpeed type and EnumBackupDeviceType through ConvertableAttributeSetter.
 * CreateBackupDevice needs Connection to be assigned first; it runs the creation query through
 * that connection's QueryHelper.
 */
using System;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    [Serializable]
    public class ReadWriteBackupDevice : BackupDevice, INotifyPropertyChanged
    {
         /// <summary>
         /// Set by the DeviceType setter: true when Archive is assigned, false for any other type.
         /// </summary>
         private bool arhive;
         private CoreConnection connection;

         /// <summary>
         /// Goes through the DeviceType setter, so both the archive flag and base Type are filled
         /// from the given enum value.
         /// </summary>
         public ReadWriteBackupDevice(EnumBackupDeviceType type)
         {
             DeviceType = type;
         }

        public ReadWriteBackupDevice(string compactDevice) : base(compactDevice)
        { }

        public ReadWriteBackupDevice(string name, string physicalLocation, LiteSpeedBackupDeviceType type)
        : base(name, physicalLocation, type)
        { }

        public string ReadWriteName
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                // Raised on every assignment, with no check that the value actually changed.
                OnPropertyChanged();
            }
        }

        public string ReadWritePhysicalLocation
        {
            get { return base.PhysicalLocation; }
            set
            {
                base.PhysicalLocation = value;
                OnPropertyChanged();
            }
        }

        public LiteSpeedBackupDeviceType ReadWriteType
        {
            get { return base.Type; }
            set
            {
                base.Type = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called from a setter with no argument, the compiler passes the property's name, so
        /// the ReadWriteName setter raises "ReadWriteName".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
        public EnumBackupDeviceType DeviceType
        {
            // Read from base.Type on each call, so a change made through ReadWriteType also shows
            // here.
            get { return ConvertableAttributeSetter.ToEnumBackup((int)base.Type); }
            set
            {
                arhive = EnumBackupDeviceType.Archive == value;
                base.Type = (LiteSpeedBackupDeviceType)ConvertableAttributeSetter.FromEnumBackup(value);
            }
        }
        public CoreConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        public bool CreateBackupDevice()
        {
            // Short-circuits: with an empty Name or PhysicalLocation, or no connection, no query
            // runs and false is returned.
            var success = Validate && connection != null;
            if (success)
                success = connection.QueryHelper.CreateBackupDevice(Name, PhysicalLocation, DeviceType);
            return success;
        }
        /// <summary>
        /// Both Name and PhysicalLocation must be non-null and non-empty.
        /// </summary>
        public bool Validate { get { return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(PhysicalLocation); } }
        /// <summary>
        /// At most one of these two flags is true, and neither is when Type is any other value.
        /// </summary>
        public bool TapeDescriptionEnabled { get { return Type == LiteSpeedBackupDeviceType.TAPE; } }
        public bool DiskDescriptionEnabled { get { return Type == LiteSpeedBackupDeviceType.DISK; } }
    }
}
