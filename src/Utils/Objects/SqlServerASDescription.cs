/*
 * Collects facts about one connected server and owns the engine description and the
 * engine-defaults query builder, both released in Free. The constructor fills the string
 * properties with empty text (service pack level "n/a") and sets Version to -1 until internal code
 * loads real values.
 */
using System;

using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class ConnectionServerInfo : Disposable
	{
		public ConnectionServerInfo()
		{
			liteSpeedDescription = new LiteSpeedDescription();

			Version = -1;
			Platform = string.Empty;
			DefaultBackupPath = string.Empty;
			LoginName = string.Empty;
			Instance = string.Empty;
			ServerName = string.Empty;
			ProductVersion = string.Empty;
			ServicePackLevel = "n/a";
		}

		/// <summary>
		/// Disposes and clears both owned objects. After this, the LiteSpeedDefaults getter must
		/// not be read, because it dereferences the now-null description.
		/// </summary>
		protected override void Free()
		{
			base.Free();
			if (!object.ReferenceEquals(liteSpeedDescription, null))
			{
				liteSpeedDescription.Dispose();
				liteSpeedDescription = null;
			}
			if (!object.ReferenceEquals(liteSpeedDefaults, null))
			{
				liteSpeedDefaults.Dispose();
				liteSpeedDefaults = null;
			}
		}

		private LiteSpeedDefaults liteSpeedDefaults;
		private LiteSpeedDescription liteSpeedDescription;

		public LiteSpeedDescription LiteSpeedDescription { get { return liteSpeedDescription; } }

		public LiteSpeedDefaults LiteSpeedDefaults
		{
			// Chosen on first read and cached. An engine version below ScriptConsts.Version700
			// gets the registry variant; any other version gets the configuration-section variant.
			// A later change to EngineVersion does not replace an object already built.
			get
			{
				if (object.ReferenceEquals(liteSpeedDefaults, null))
				{
					if (this.LiteSpeedDescription.EngineVersion.CompareTo(Interfaces.Utils.ScriptConsts.Version700) < 0)
					{
						liteSpeedDefaults = new LiteSpeedDefaultsForRegValue();
					}
					else
					{
						liteSpeedDefaults = new LiteSpeedDefaultsForIniValue();
					}
				}
				return liteSpeedDefaults;
			}
		}

		[DataField(10, "Version")]
		public int Version { get; internal set; }
		[DataField(20, "ProductVersion")]
		public string ProductVersion { get; internal set; }
		[DataField(30, "SP")]
		public string ServicePackLevel { get; internal set; }
		[DataField(40, "ServerName")]
		public string ServerName { get; internal set; }
		[DataField(50, "Instance")]
		public string Instance { get; internal set; }
		[DataField(60, "LoginName")]
		public string LoginName { get; internal set; }
		[DataField(70, "DefaultBackupPath")]
		public string DefaultBackupPath { get; internal set; }
		[DataField(80, "ProcessorCount")]
		public int ProcessorCount { get; internal set; }
		[DataField(90, "SissInstalled")]
		public bool SissInstalled { get; internal set; }
		[DataField(100, "Platform")]
		public string Platform { get; internal set; }
		[DataField(110, "CS")]
		public bool CaseSensitive { get; internal set; }

		public bool IsAccessible { get; internal set; }
		public string ExceptionMsg { get; internal set; }
	}

	/// <summary>
	/// Pairs a name with a FileType fixed at construction.
	/// </summary>
	public class FileSystem : CoreNamedDescription
	{
		public FileSystem(string name, FileType fileType) : base(name)
		{
			FileType = fileType;
		}

		public FileType FileType { get; private set; }
	}
}
