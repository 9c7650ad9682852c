using System;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    /// <summary>
    /// A backup device whose name, location and type setters notify bound views. Creation on the
    /// server goes through Connection.
    /// </summary>
    [Serializable]
    public class ReadWriteBackupDevice : BackupDevice, INotifyPropertyChanged
    {
         private bool arhive;
         private CoreConnection connection;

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
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Name = value;
                OnPropertyChanged();
            }
        }

        public string ReadWritePhysicalLocation
        {
            get { return base.PhysicalLocation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.PhysicalLocation = value;
                OnPropertyChanged();
            }
        }

        public LiteSpeedBackupDeviceType ReadWriteType
        {
            get { return base.Type; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Type = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Frame 1 must be the calling property setter, named "set_X". Substring(4) drops "set_",
        /// so "set_ReadWriteName" raises "ReadWriteName". NoInlining keeps this method as its own
        /// frame. Calling it from anything but a setter raises a wrong name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged()
        {
            var methodName = new StackTrace().GetFrame(1).GetMethod().Name.Substring(4);
            OnPropertyChanged(new PropertyChangedEventArgs(methodName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
        public EnumBackupDeviceType DeviceType
        {
            // Read back from base.Type through the converter, so it follows the last type set
            // through any of the type properties.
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
            // Returns false without contacting the server when the name or location is null or
            // empty, or when no connection is set.
            var success = Validate && connection != null;
            if (success)
                success = connection.QueryHelper.CreateBackupDevice(Name, PhysicalLocation, DeviceType);
            return success;
        }
        public bool Validate { get { return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(PhysicalLocation); } }
        public bool TapeDescriptionEnabled { get { return Type == LiteSpeedBackupDeviceType.TAPE; } }
        public bool DiskDescriptionEnabled { get { return Type == LiteSpeedBackupDeviceType.DISK; } }
    }
}
