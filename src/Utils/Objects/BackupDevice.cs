using System;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	/// <summary>
	/// A backup destination: a named (logical) backup device, or a file or tape given by its
	/// path. Its compact location "type,location" (e.g. "1,C:\Backup") is the form plans store.
	/// </summary>
	[Serializable]
	public class BackupDevice : IBackupMedia
	{
		public BackupDevice()
		{
		}

		/// <summary>
		/// Splits at the first comma: the type code, then the location (name and path alike).
		/// </summary>
		public BackupDevice(string compactDevice)
		{
			int comma = compactDevice.IndexOf(',');
			Type = (LiteSpeedBackupDeviceType)int.Parse(compactDevice.Substring(0, comma));
			Name = PhysicalLocation = compactDevice.Substring(comma + 1);
		}

		public BackupDevice(string name, string physicalLocation, LiteSpeedBackupDeviceType type)
		{
			Name = name;
			PhysicalLocation = physicalLocation;
			Type = type;
		}

		public string Name { get; protected set; }

		public string PhysicalLocation { get; protected set; }

		public LiteSpeedBackupDeviceType Type { get; protected set; }

		/// <summary>
		/// A named device is kept by its name, anything else by its path.
		/// </summary>
		public string CompactLocation
		{
			get { return string.Format("{0},{1}", (int)Type, Type == LiteSpeedBackupDeviceType.BackupDevice ? Name : PhysicalLocation); }
		}
	}
}
