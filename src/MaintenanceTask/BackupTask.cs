/*
 * Models a database backup step of a maintenance plan: its settings live in private fields behind
 * properties that raise OnPropertyChanged, and a script is read into them by SetScript and written
 * back out by GetScript through SqlBackupBuilder. SetScript does its parsing between BeginInit and
 * EndInit. The age-based cleanup settings live in a child OlderThanTimeUnit created in
 * OnAfterConstruction, and several properties forward to it, so it must exist before they are
 * used. Default folder and device details come from the task connection and are reloaded when the
 * connection or parent changes, when initialization completes and on the first GUI edit of a new
 * task. Read-only lists and flags feed the editor's data binding, and the CheckDatabase methods
 * test selected databases against recovery model and replica role.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	#region BackupTask

	[Serializable]
	[VersionTask]
	[BitmapRes("BackupTaskImg", true)]
	[BitmapRes("BackupTaskIco", false)]
	public class BackupTask : CorePlanTask, IGetOlderThanTimeUnits
	{
		#region constants

		[NotPersistent]
		protected const string csExtBAK = "bak";
		[NotPersistent]
		protected const string csExtLOG = "trn";
		[NonSerialized]
		protected const string csExtEXE = "exe";

		#endregion

		#region Fields

		/// <summary>
		/// The backup kind (database, file group or log); together with backupIsIncremental it
		/// decides what PlanBackupType reports.
		/// </summary>
		private ActionTypeBackup backupAction;
		private EnumBackupDeviceType backupDeviceType;
		private bool backupIsIncremental;
		/// <summary>
		/// The media the backup goes to; decides which lists, flags and script options apply (disk,
		/// tape or one of the TSM kinds).
		/// </summary>
		private EnumBackupDeviceType backupPhisycalDestinationType;
		private bool createSubFolder;
		private DestinationCreationType destinationCreationType;
		private bool inDays;
		private bool useExpiration;
		private bool verifyIntegrity;
		private OlderThanTimeUnit olderThanTimeUnit;
		private CompressionOptions backupCompressionOption;
		private bool backupTailLog;
		private bool backupCopyOnly;
		/// <summary>
		/// Set after a script load or a GUI edit that returned true; once set, EditGUI no longer
		/// loads defaults for a new task.
		/// </summary>
		protected bool useGUIEdited;
		/// <summary>
		/// Starts as "bak"; the PlanBackupType setter swaps it between defaults but keeps any
		/// custom extension for full and differential backups.
		/// </summary>
		private string backupFileExtension = csExtBAK;
		private string destinationAutoFolderPath = String.Empty;
		/// <summary>
		/// Holds ReadWriteBackupDevice objects, not strings; DestinationManualList converts to and
		/// from strings, while DestinationBackupList exposes this list itself.
		/// </summary>
		private ArrayList destinationManualList = new ArrayList();
		private FileWriteMode existingBackupsAction = FileWriteMode.Overwrite;
		/// <summary>
		/// Computed once per instance at construction, so a new task expires 14 days after it was
		/// created unless changed.
		/// </summary>
		private DateTime expireDate = DateTime.Now.AddDays(14);
		private string fileGroupsFiles = String.Empty;
		private int retainDays = 14;

		#endregion

		#region Methods

		/// <summary>
		/// Get default backup directory
		/// </summary>
		/// <returns></returns>
		protected internal string GetDefaultDir()
		{
			// Stays empty when the task has no connection, so callers get an empty path rather
			// than null in that case.
			string dir = string.Empty;
			CoreConnection connection = TaskConnection;
			if (connection != null)
			{
				dir = connection.ServerInfo.DefaultBackupPath;
			}
			return dir;
		}

		/// <summary>
		/// Is Media TSM or Archive
		/// </summary>
		/// <returns></returns>
		protected internal bool IsMediaTSM()
		{
			// TSM and TSMArchive are the only kinds counted here; Disk, SmartDisk and Tape return
			// false.
			return this.BackupPhisycalDestinationType == EnumBackupDeviceType.TSM ||
				this.BackupPhisycalDestinationType == EnumBackupDeviceType.TSMArchive;
		}

		/// <summary>
		/// Update Phisycal Destination properties
		/// </summary>
		/// <returns></returns>
		protected internal virtual string UpdatePhisycalDestination()
		{
			// Only returns the default extension for the current action ("trn" for log backups,
			// "bak" otherwise); no field is changed.
			return this.BackupAction == ActionTypeBackup.LogBackup ?
				csExtLOG :
				csExtBAK;
		}

		#endregion

		#region

		internal override void SetScript(string key, ScriptParser parser)
		{
			// BeginInit is paired with EndInit in the finally block, so it runs even when parsing
			// throws, for example on a non-numeric expiration value.
			this.BeginInit();
			try
			{
				// The base class reads its own shared options first; only the backup-specific
				// switches follow.
				base.SetScript(key, parser);

				string sDir = String.Empty;
				// -BkUpDB is tested before -BkUpLog, so a script with both is treated as a
				// database or file group backup.
				if (parser.Contains("-BkUpDB"))
				{
					if (parser.Contains("-FileGroups"))
					{
						this.BackupAction = ActionTypeBackup.FileGroupBackup;
						this.FileGroupsFiles = parser.ReadFileGroups("-FileGroups");
					}
					else
					{
						this.BackupAction = ActionTypeBackup.DatabaseBackup;
					}
					// -Differential only sets the incremental flag; a file group backup can also
					// become differential.
					if (parser.Contains("-Differential"))
						this.BackupIsIncremental = true;
					sDir = parser.ReadString("-BkUpDB");
				}
				else if (parser.Contains("-BkUpLog"))
				{
					this.BackupAction = ActionTypeBackup.LogBackup;
					sDir = parser.ReadString("-BkUpLog");
				}

				// -UseDefDir replaces any folder given after -BkUpDB or -BkUpLog with the
				// connection's default path, or with an empty string when there is no connection.
				if (parser.Contains("-UseDefDir"))
				{
					sDir = GetDefaultDir();
				}

				this.BackupPhisycalDestinationType = parser.ReadDeviceType("-BkUpMedia");
				// Auto destination needs both a Disk medium and no explicit file name; any other
				// medium, or -BkFileName, switches to a manual list of devices.
				if (this.BackupPhisycalDestinationType == EnumBackupDeviceType.Disk &&
					!parser.Contains("-BkFileName")
				)
				{
					this.DestinationCreationType = DestinationCreationType.Auto;
				}
				else
				{
					this.DestinationCreationType = DestinationCreationType.Manual;
				}

				if (this.DestinationCreationType == DestinationCreationType.Auto)
				{
					this.DestinationAutoFolderPath = sDir;
				}
				else if (this.BackupPhisycalDestinationType != EnumBackupDeviceType.Disk ||
					this.ExtendEngine
				)
				{
					string[] names = (this.BackupAction == ActionTypeBackup.LogBackup) ?
						parser.Params("-BkUpLog") : parser.Params("-BkUpDB");

					foreach (string name in names)
					{
						// Each name from the backup switch becomes a device built from the string
						// "1," followed by that name, the same string form DestinationManualList
						// accepts.
						this.destinationManualList.Add(new ReadWriteBackupDevice(String.Format("1,{0}", name)));
					}
				}

				this.BackupFileExtension = parser.ReadString("-BkExt");
				// -NOINIT selects append mode; without it existing backup sets are overwritten.
				this.ExistingBackupsAction = parser.Contains("-NOINIT") ?
					FileWriteMode.Append : FileWriteMode.Overwrite;
				string time;
				// -Retaindays wins over -Expiration when both appear; both turn expiration on, and
				// InDays records which of the two was used.
				if (parser.Contains("-Retaindays"))
				{
					this.UseExpiration = true;
					this.InDays = true;
					this.RetainDays = parser.ReadInteger("-Retaindays");
				}
				else if (parser.Contains("-Expiration"))
				{
					this.UseExpiration = true;
					this.InDays = false;
					// Used unchanged when the -Expiration value is empty or has no space, or when
					// its first space is the first character.
					DateTime date = DateTime.Now.AddDays(14);
					time = parser.ReadString("-Expiration");
					if (!String.IsNullOrEmpty(time))
					{
						// The part before the first space is parsed as an integer date; the rest
						// loses colons and dots, so "10:30:00" becomes 103000 before being passed
						// to IntToTime.
						int firstSpace = time.IndexOf(' ');
						if (firstSpace > 0)
						{
							date = DateTimeUtils.IntToDate(date, Int32.Parse(time.Substring(0, firstSpace)));
							time = time.Substring(firstSpace + 1).Replace(":", "").Replace(".", "");
							date = DateTimeUtils.IntToTime(date, Int32.Parse(time));
						}
					}
					this.ExpireDate = date;
				}

				this.CreateSubFolder = parser.Contains("-CrBkSubDir");
				this.VerifyIntegrity = parser.Contains("-VrfyBackup");
				// -DelBkUps only enables age-based removal; its first parameter, if any, is split
				// into a period and a unit by ReadTypeAndPeriod.
				this.RemoveOlderThan = parser.Contains("-DelBkUps");
				if (this.RemoveOlderThan)
				{
					string[] param = parser.Params("-DelBkUps");
					if (param.Length > 0)
					{
						TypeTimeUnit tunit;
						int value;
						ScriptParser.ReadTypeAndPeriod(param[0], out tunit, out value);
						// Written straight to the child object, so the forwarding properties
						// OlderThanTimeUnits and OlderThanTimeUnitType report the parsed values.
						this.olderThanTimeUnit.OlderThanTimeUnits = value;
						this.olderThanTimeUnit.OlderThanTimeUnitType = tunit;
					}
				}

				if (parser.Contains("-NativeBkUp"))
				{
					this.LiteSpeedEnabled = false;
				}
				// An auto destination keeps no manual devices, so entries added before this call
				// are dropped as well.
				if (this.DestinationCreationType == DestinationCreationType.Auto)
				{
					this.destinationManualList.Clear();
				}

				if (parser.Contains("-With"))
				{
					// -With takes a list of words; NORECOVERY sets the tail-log flag and COPY_ONLY
					// the copy-only flag, and any other word is ignored.
					ArrayList options = ArrayList.Adapter(parser.Params("-With"));
					this.BackupTailLog = options.Contains("NORECOVERY");
					this.BackupCopyOnly = options.Contains("COPY_ONLY");
				}

			}
			finally
			{
				// Marking the task as edited stops EditGUI from overwriting the loaded values with
				// defaults later.
				this.useGUIEdited = true;
				this.EndInit();
			}
		}

		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);

			bool isAutoDestination = this.DestinationCreationType == DestinationCreationType.Auto;
			// When the folder equals the connection's default path (exact, case-sensitive match),
			// an empty string is written instead of the path.
			string autofolderPath = this.DestinationAutoFolderPath.Equals(GetDefaultDir()) ? String.Empty : this.DestinationAutoFolderPath;

			SqlBackupBuilder builder = new SqlBackupBuilder();

			// Options are appended in this order; retention cleanup is only passed as enabled for
			// auto destinations, and the subfolder flag needs an auto destination or TSM media.
			builder.AppendVerifyIntegrity(this.VerifyIntegrity)
				.AppendBackupMedia(isAutoDestination, this.BackupPhisycalDestinationType)
				.AppendDeleteBackups(isAutoDestination && this.EnabledOlderThan, this.OlderThanTimeUnits, this.OlderThanTimeUnitType.ToString())
				.AppendBackupAction(
					this.BackupAction == ActionTypeBackup.LogBackup,
					isAutoDestination,
					autofolderPath,
					this.DestinationManualList)
				.AppendCreateSubFolder(this.CreateSubFolder && (this.CanEnabledCreateSubFolder || this.IsMediaTSM()))
				.AppendFileExtension(isAutoDestination, this.BackupFileExtension);
			// Differential, file group, append and expiration options are only written with
			// ExtendEngine; copy-only is written in either case.
			if (this.ExtendEngine)
			{
				builder.AppendNativeBackup(this.LiteSpeedEnabled)
					.AppendDifferentialBackup(this.BackupIsIncremental)										
					.AppendFileGroups(this.BackupAction == ActionTypeBackup.FileGroupBackup, this.FileGroupsFiles)
					.AppendNoInit(this.ExistingBackupsAction == FileWriteMode.Append && !this.AutoCreationType && !this.IsMediaTSM())
					.AppendExpiration(this.UseExpiration, this.InDays, this.RetainDays, this.ExpireDate);
			}
			builder.AppendBackupCopyOnly(this.BackupCopyOnly);

			sb.Append(builder.ToString());
		}

		/// <summary>
		/// Can CanUse Extend Selected Flags
		/// </summary>
		/// <returns></returns>
		protected override bool CanUseExtendSelectedFlags()
		{
			return true;
		}

		protected override void ChengedConnection()
		{
			base.ChengedConnection();
			// The default folder depends on the connection, so it is filled in again whenever the
			// connection changes.
			LoadDefaultValues();
		}

		protected virtual void LoadDefaultValues()
		{
			// Only an empty folder is replaced, so a folder the user or a script has chosen
			// survives connection and parent changes.
			if (String.IsNullOrEmpty(destinationAutoFolderPath))
			{
				destinationAutoFolderPath = GetDefaultDir();
			}
		}

		protected override void OnChangeParent(Element owner)
		{
			base.OnChangeParent(owner);
			LoadDefaultValues();
		}

		protected override bool OnAppendChild(Element child)
		{
			// The retention child is accepted here directly, without going through the base class.
			if (child.GetType() == typeof(OlderThanTimeUnit))
			{
				return true;
			}
			return base.OnAppendChild(child);
		}

		/// <summary>
		/// On After Construction Handler 
		/// </summary>
		protected override void OnAfterConstruction()
		{
			base.OnAfterConstruction ();

			this.TaskAllowesTableSelection = false;

			// Created disabled and parented to this task; RemoveOlderThan, EnabledOlderThan and
			// the time-unit properties all read and write this object.
			this.olderThanTimeUnit = new OlderThanTimeUnit { Parent = this, EnabledOlderThan = false };
		}

		protected override void OnInitializeComplete()
		{
			base.OnInitializeComplete();

			CoreConnection con = TaskConnection;
			// Without a connection the manual devices keep their stored location and device type.
			if (con != null)
			{
				foreach (ReadWriteBackupDevice backup in destinationManualList)
				{
					// Only named backup devices need their physical location looked up on the
					// server; every device, of any kind, then gets the task's media type.
					if (backup.Type == LiteSpeedBackupDeviceType.BackupDevice)
					{
						backup.ReadWritePhysicalLocation = con.QueryHelper.GetBackupDevicePhysicalLocation(backup.Name);
					}
					backup.DeviceType = this.BackupPhisycalDestinationType;
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Database Backup Type
		/// </summary>
		[Bindable(true)]
		public PlanBackupType PlanBackupType
		{
			get
			{
				// An incremental flag is reported as IncrementalBackup even when the action is
				// LogBackup; a file group backup without the flag reports FullBackup.
				PlanBackupType type = PlanBackupType.FullBackup;
				if (this.BackupIsIncremental)
				{
					type = PlanBackupType.IncrementalBackup;
				}
				else if (this.BackupAction == ActionTypeBackup.LogBackup)
				{
					type = PlanBackupType.TransactionLogBackup;
				}
				return type;
			}
			set
			{
				// True when the extension is empty or "trn" in any case; a custom extension such
				// as "dat" gives false.
				bool isDefaultExtension = String.IsNullOrEmpty(this.backupFileExtension) ||
					String.Compare(this.backupFileExtension, csExtLOG, true) == 0;

				switch (value)
				{
					case PlanBackupType.FullBackup:
						// A full or differential backup replaces an empty or "trn" extension with
						// "bak" and keeps any other extension.
						if (isDefaultExtension)
						{
							this.backupFileExtension = BackupTask.csExtBAK;
						}
						this.BackupIsIncremental = false;
						this.BackupAction = ActionTypeBackup.DatabaseBackup;
						break;
					case PlanBackupType.IncrementalBackup:
						if (isDefaultExtension)
						{
							this.backupFileExtension = BackupTask.csExtBAK;
						}
						this.BackupIsIncremental = true;
						this.BackupAction = ActionTypeBackup.DatabaseBackup;
						break;
					case PlanBackupType.TransactionLogBackup:
						if (!isDefaultExtension)
						{
							this.backupFileExtension = BackupTask.csExtLOG;
						}
						this.backupIsIncremental = false;
						this.BackupAction = ActionTypeBackup.LogBackup;
						break;
				}
			}
		}

		/// <summary>
		/// Backup Action Type
		/// </summary>
		[Bindable(true)]
		[DtsObjectData(500, "BackupAction")]
		[OrderXmlAttribute(1000, "BackupAction")]
		public ActionTypeBackup BackupAction
		{
			get
			{
				return this.backupAction;
			}
			set
			{
				if (this.backupAction != value)
				{
					this.backupAction = value;
					OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[DtsObjectData(530, "BackupDeviceType")]
		[OrderXmlAttribute(1001, "BackupDeviceType")]
		public EnumBackupDeviceType BackupDeviceType
		{
			get
			{
				return this.backupDeviceType;
			}
			set
			{
				if (this.backupDeviceType != value)
				{
					this.backupDeviceType = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// BAK or TRN file extension
		/// </summary>
		[DtsObjectData(590, "BackupFileExtension")]
		[OrderXmlAttribute(1002, "BackupFileExtension")]
		[Bindable(true)]
		public string BackupFileExtension
		{
			get
			{
				return this.backupFileExtension;
			}
			set
			{
				// Compared without regard to case, so changing "BAK" to "bak" neither stores the
				// new text nor raises a change.
				if (String.Compare(this.backupFileExtension, value, true) != 0)
				{
					this.backupFileExtension = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Is Incremental Backup
		/// </summary>
		[OrderXmlAttribute(1003, "BackupIsIncremental")]
		[DtsObjectData(510, "BackupIsIncremental")]
		[Bindable(true)]
		public bool BackupIsIncremental
		{
			get
			{
				return this.backupIsIncremental;
			}
			set
			{
				if (this.backupIsIncremental != value)
				{
					this.backupIsIncremental = value;
					OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[DtsObjectData(540, "BackupPhisycalDestinationType")]
		[OrderXmlAttribute(1004, "BackupPhisycalDestinationType")]
		public virtual EnumBackupDeviceType BackupPhisycalDestinationType
		{
			get
			{
				return this.backupPhisycalDestinationType;
			}
			set
			{
				if (this.backupPhisycalDestinationType != value)
				{
					this.backupPhisycalDestinationType = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Create Subdirectory by Database Name
		/// </summary>
		[OrderXmlAttribute(1005, "BackupCreateSubFolder")]
		[Bindable(true)]
		[DtsObjectData(580, "BackupCreateSubFolder")]
		public bool CreateSubFolder
		{
			get
			{
				return this.createSubFolder;
			}
			set
			{
				if (this.createSubFolder != value)
				{
					this.createSubFolder = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Destination folder for backup file
		/// </summary>
		[Bindable(true)]
		[OrderXmlAttribute(1006, "BackupDestinationAutoFolderPath")]
		[DtsObjectData(560, "BackupDestinationAutoFolderPath")]
		public string DestinationAutoFolderPath
		{
			get
			{
				return this.destinationAutoFolderPath;
			}
			set
			{
				// Compared without regard to case, so a path that differs only in letter case is
				// not stored.
				if (String.Compare(this.destinationAutoFolderPath, value, true) != 0)
				{
					this.destinationAutoFolderPath = value;
					OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[OrderXmlAttribute(1007, "BackupDestinationType")]
		[DtsObjectData(550, "BackupDestinationType")]
		public DestinationCreationType DestinationCreationType
		{
			get
			{
				return this.destinationCreationType;
			}
			set
			{
				if (this.destinationCreationType != value)
				{
					this.destinationCreationType = value;
					// While IsInitialize is set only the field changes; otherwise the change is
					// announced and the media type is adjusted to fit.
					if (!this.IsInitialize)
					{
						OnPropertyChanged();
						if (this.destinationCreationType == DestinationCreationType.Auto)
						{
							// An auto destination always uses Disk.
							this.BackupPhisycalDestinationType = EnumBackupDeviceType.Disk;
						}
						else
						{
							// A manual destination takes the first entry of DeviceTypeList; with
							// an empty or null list the media type is left unchanged.
							NamedDescription[] list = this.DeviceTypeList;
							if (list != null && list.Length > 0)
							this.BackupPhisycalDestinationType = (EnumBackupDeviceType)list[0].Value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Manual path creation list
		/// </summary>
		[Bindable(true)]
		[OrderXmlAttribute(1008)]
		[DtsObjectArray(100, "BackupDestinationLocation", "BackupDestinationList")]
		public ArrayList DestinationManualList
		{
			get
			{
				// A new list of compact location strings is built on each read, so changing the
				// returned list does not change the task.
				ArrayList list = new ArrayList();
				foreach (ReadWriteBackupDevice item in this.destinationManualList)
				{
					list.Add(item.CompactLocation);
				}
				return list;
			}
			set
			{
				// Assigning null clears every device; each string is turned into a new
				// ReadWriteBackupDevice, and a change is raised even when the list is unchanged.
				this.destinationManualList.Clear();
				if (value != null)
				{
					foreach (string item in value)
					{
						this.destinationManualList.Add(new ReadWriteBackupDevice(item));
					}
				}
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Backup Action For Existing Backups Action
		/// </summary>
		[Bindable(true)]
		[DtsObjectData(570, "BackupActionForExistingBackups")]
		[OrderXmlAttribute(1009, "BackupActionForExistingBackups")]
		public FileWriteMode ExistingBackupsAction
		{
			get
			{
				return this.existingBackupsAction;
			}
			set
			{
				if (this.existingBackupsAction != value)
				{
					this.existingBackupsAction = value;
					OnPropertyChanged();
				}
			}
		}

		[DtsObjectData(610, "ExpireDate")]
		[Bindable(true)]
		[OrderXmlAttribute(1010, "ExpireDate")]
		public DateTime ExpireDate
		{
			get
			{
				return this.expireDate;
			}
			set
			{
				// Only the date part of the value is kept; hour and minute come from the current
				// clock and seconds are zero, so a value set at 09:41 stores 09:41:00 on the given
				// day.
				value = new DateTime(value.Year, value.Month, value.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
				if (DateTime.Compare(this.expireDate, value) != 0)
				{
					this.expireDate = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXmlAttribute(1011, "BackupFileGroupsFiles")]
		[Bindable(true)]
		[DtsObjectData(520, "BackupFileGroupsFiles")]
		public string FileGroupsFiles
		{
			get
			{
				return this.fileGroupsFiles;
			}
			set
			{
				if (String.Compare(this.fileGroupsFiles, value, true) != 0)
				{
					this.fileGroupsFiles = value;
					OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[OrderXmlAttribute(1012, "InDays")]
		[DtsObjectData(630, "InDays")]
		public bool InDays
		{
			get
			{
				return this.inDays;
			}
			set
			{
				if (this.inDays != value)
				{
					this.inDays = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXmlAttribute(1013, "RetainDays")]
		[DtsObjectData(620, "RetainDays")]
		[Bindable(true)]
		public int RetainDays
		{
			get
			{
				return this.retainDays;
			}
			set
			{
				// Values below one are raised to one, so 0 or -5 are stored as 1.
				if (value < 1)
				{
					value = 1;
				}
				if (this.retainDays != value)
				{
					this.retainDays = value;
					OnPropertyChanged();
				}
			}
		}

		[DtsObjectData(640, "UseExpiration")]
		[Bindable(true)]
		[OrderXmlAttribute(1014, "UseExpiration")]
		public bool UseExpiration
		{
			get
			{
				// The stored flag is kept but reads as false while CanChangeExpiration is false,
				// for example on TSM media.
				return this.useExpiration && this.CanChangeExpiration;
			}
			set
			{
				if (this.useExpiration != value)
				{
					this.useExpiration = value;
					OnPropertyChanged();
				}
			}
		}

		[DtsObjectData(600, "BackupVerifyIntegrity")]
		[OrderXmlAttribute(1015, "BackupVerifyIntegrity")]
		[Bindable(true)]
		public bool VerifyIntegrity
		{
			get
			{
				return this.verifyIntegrity;
			}
			set
			{
				if (this.verifyIntegrity != value)
				{
					this.verifyIntegrity = value;
					OnPropertyChanged();
				}
			}
		}

		[DtsObjectData(650, "BackupCompressionAction")]
		[OrderXmlAttribute(1016, "BackupCompressionAction")]
		[Bindable(true)]
		public CompressionOptions BackupCompressionOption
		{
			get
			{
				return backupCompressionOption;
			}
			set
			{
				if (this.backupCompressionOption != value)
				{
					this.backupCompressionOption = value;
					OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[DtsObjectData(660, "BackupTailLog")]
		[OrderXmlAttribute(1017, "BackupTailLog")]
		public bool BackupTailLog
		{
			get
			{
				return backupTailLog;
			}
			set
			{
				if (backupTailLog != value)
				{
					backupTailLog = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXmlAttribute(1018, "BackupCopyOnly")]
		[DtsObjectData(670, "BackupCopyOnly", SpecificCreate.LiteSpeed)]
		[Bindable(true)]
		public bool BackupCopyOnly
		{
			get
			{
				// Like UseExpiration, the stored flag is kept and reads as false while
				// BackupCopyOnlyEnabled is false.
				return this.backupCopyOnly && this.BackupCopyOnlyEnabled;
			}
			set
			{
				if (this.backupCopyOnly != value)
				{
					this.backupCopyOnly = value;
					OnPropertyChanged();
				}
			}
		}

		[DtsObjectData(680, "IgnoreReplicaType", SQLVersion.SQLServer2012)]
		[Bindable(true)]
		[OrderXmlAttribute(1019, "IgnoreReplicaType")]
		public bool IgnoreReplicaType
		{
			get
			{
				// Stored as one bit of Exclude; the setter changes only that bit and leaves the
				// other exclusion flags alone.
				return ((int)Exclude & (int)ExcludeMode.IgnoreReplicaType) != 0;
			}
			set
			{
				ExcludeMode mode = Exclude;
				if (value)
				{
					mode |= ExcludeMode.IgnoreReplicaType;
				}
				else
				{
					mode &= ~ExcludeMode.IgnoreReplicaType;
				}
				Exclude = mode;
			}
		}

		/// <summary>
		/// Tell if remove backup at older than days
		/// </summary>
		[Bindable(true)]
		public bool RemoveOlderThan
		{
			get
			{
				// Forwards to the child object, so it reads the same value as EnabledOlderThan.
				return this.olderThanTimeUnit.EnabledOlderThan;
			}
			set
			{
				this.olderThanTimeUnit.EnabledOlderThan = value;
			}
		}

		/// <summary>
		/// Removing Files Older Than
		/// </summary>
		[Bindable(true)]
		public IOlderThanTimeUnits OlderThanTimeUnit
		{
			get
			{
				return this.olderThanTimeUnit;
			}
		}

		#region Older Than TimeUnit Properties

		/// <summary>
		/// Removing Files Older Than
		/// </summary>
		[OrderXmlAttribute(1016)]
		[DtsObjectData(680, "AgeBased", SpecificCreate.LiteSpeed)]
		public bool EnabledOlderThan
		{
			get
			{
				return this.olderThanTimeUnit.EnabledOlderThan;
			}
			set
			{
				this.olderThanTimeUnit.EnabledOlderThan = value;
			}
		}

		/// <summary>
		/// Removing Files Older Than
		/// </summary>
		[OrderXmlAttribute(1017)]
		[DtsObjectData(690, "RemoveOlderThan", SpecificCreate.LiteSpeed)]
		public int OlderThanTimeUnits
		{
			get
			{
				return this.olderThanTimeUnit.OlderThanTimeUnits;
			}
			set
			{
				this.olderThanTimeUnit.OlderThanTimeUnits = value;
			}
		}

		/// <summary>
		/// Removing Files Older Than Type
		/// </summary>
		[OrderXmlAttribute(1018)]
		[DtsObjectData(700, "TimeUnitsType", SpecificCreate.LiteSpeed)]
		public TypeTimeUnit OlderThanTimeUnitType
		{
			get
			{
				return this.olderThanTimeUnit.OlderThanTimeUnitType;
			}
			set
			{
				this.olderThanTimeUnit.OlderThanTimeUnitType = value;
			}
		}

		#endregion		

		[Bindable(true)]
		[Browsable(false)]
		public ArrayList DestinationBackupList
		{
			// Unlike DestinationManualList, this returns the internal list itself, so callers see
			// and change the stored devices.
			get
			{
				return destinationManualList;
			}
			set
			{
				destinationManualList = value;
				this.UpdatePhisycalDestination();
				OnPropertyChanged();
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool CanChangeExpiration
		{
			get
			{
				// Expiration can be set only for Disk or Tape media, and only when the task is not
				// old style or uses ExtendEngine.
				return (!CreateOldStyle || ExtendEngine) &&
					(BackupPhisycalDestinationType == EnumBackupDeviceType.Disk || BackupPhisycalDestinationType == EnumBackupDeviceType.Tape);
			}
		}
		
		[Browsable(false)]
		[Bindable(true)]
		public bool OnUseExpirationDate
		{
			get
			{
				return !this.InDays;
			}
			set
			{
				this.InDays = !value;
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool AboveSQL2000
		{
			get
			{
				// Compares the enum values as integers, so it relies on the SQLVersion values
				// rising with the server version.
				return ((int)ServerVersion > (int)SQLVersion.SQLServer2000);
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public NamedDescription[] PlanBackupTypeList
		{
			get
			{
				List<NamedDescription> list;
				// Full backup is always offered first and log backup last; differential is added
				// only for ExtendEngine or tasks that are not old style.
				list = new List<NamedDescription>(
					new NamedDescription[]{
						new NamedDescription(ResMng.GetString("BackupTypeFullDesc"), PlanBackupType.FullBackup)
					});
				if (ExtendEngine || !CreateOldStyle)
				{
					list.Add(new NamedDescription(ResMng.GetString("BackupTypeDifferentialDesc"), PlanBackupType.IncrementalBackup));
				}

				list.Add(new NamedDescription(ResMng.GetString("BackupTypeTransactionLogDesc"), PlanBackupType.TransactionLogBackup));

				return list.ToArray();
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public NamedDescription[] BackupActionList
		{
			get
			{
				return BackupTask.backupActionList;
			}
		}

		[NotPersistent]
		private static readonly NamedDescription[] backupActionList = new NamedDescription[]
					{
						new NamedDescription(ResMng.GetString("DatabaseDesc"), ActionTypeBackup.DatabaseBackup),
						new NamedDescription(ResMng.GetString("FileAndFileGroupDesc"), ActionTypeBackup.FileGroupBackup),
						new NamedDescription(ResMng.GetString("LogDesc"), ActionTypeBackup.LogBackup)
					};

		[Bindable(true)]
		[Browsable(false)]
		public virtual NamedDescription[] DeviceTypeList
		{
			get
			{
				// Removal is by position, so it depends on the order of deviceTypeList: Disk,
				// SmartDisk, TSM, TSMArchive, Tape.
				List<NamedDescription> descList = new List<NamedDescription>(BackupTask.deviceTypeList);

				bool mt500 = GreaterThanEquals(ScriptConsts.Version500);
				// SmartDisk is always removed, leaving Disk, TSM, TSMArchive, Tape.
				descList.RemoveAt(1);
				if (!mt500 || !LiteSpeedEnabled)
				{
					// Removing the second-to-last entry twice drops TSMArchive and then TSM,
					// leaving Disk and Tape.
					descList.RemoveAt(descList.Count - 2);
					descList.RemoveAt(descList.Count - 2);
				}
				// This only runs when the earlier branch already did, so the result is Tape alone;
				// from Version500 on, an old-style task keeps Disk.
				if (!mt500 && CreateOldStyle)
				{
					descList.RemoveAt(0);
				}

				return descList.ToArray();
			}
		}
		[NotPersistent]
		protected static readonly NamedDescription[] deviceTypeList = new NamedDescription[]
					{
						new NamedDescription(ResMng.GetString("DiskDesc"), EnumBackupDeviceType.Disk),
						new NamedDescription(ResMng.GetString("SmartDiskDesc"), EnumBackupDeviceType.SmartDisk),
						new NamedDescription(ResMng.GetString("TSMDesc"), EnumBackupDeviceType.TSM),
						new NamedDescription(ResMng.GetString("TSMArchiveDesc"), EnumBackupDeviceType.TSMArchive),
						new NamedDescription(ResMng.GetString("TapeDesc"), EnumBackupDeviceType.Tape)
					};

		[Browsable(false)]
		[Bindable(true)]
		public NamedDescription[] FileWriteModeList
		{
			get
			{
				return BackupTask.fileWriteModeList;
			}
		}

		[NotPersistent]
		private static readonly NamedDescription[] fileWriteModeList = new NamedDescription[]
					{
						new NamedDescription(ResMng.GetString("AppendDesc"), FileWriteMode.Append),
						new NamedDescription(ResMng.GetString("OverwriteDesc"), FileWriteMode.Overwrite)
					};

		[Bindable(true)]
		[Browsable(false)]
		[DescriptionTask(61, "DestinationDiskDesc")]
		public bool AutoCreationType
		{
			get
			{
				return this.DestinationCreationType == DestinationCreationType.Auto;
			}
			set
			{
				this.DestinationCreationType = value ? DestinationCreationType.Auto : DestinationCreationType.Manual;
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		[DescriptionTask(60, "DestinationDiviceDesc")]
		public bool ManualCreationType
		{
			get
			{
				return !this.AutoCreationType;
			}
			set
			{
				this.AutoCreationType = !value;
			}
		}
		
		[Browsable(false)]
		[Bindable(true)]
		public bool AutoCreationTypeEnabled
		{
			get
			{
				return (this.DestinationCreationType == DestinationCreationType.Auto);
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public virtual bool CanEnabledCreateSubFolder
		{
			get
			{
				return (this.DestinationCreationType == DestinationCreationType.Auto);
			}
		}
		
		[Browsable(false)]
		[Bindable(true)]
		public bool ManualCreationTypeEnabled
		{
			get
			{
				return (this.DestinationCreationType == DestinationCreationType.Manual);
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool IsLogBackupAction
		{
			get
			{
				return BackupAction == ActionTypeBackup.LogBackup;
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public bool IsDatabaseBackupAction
		{
			get
			{
				return BackupAction == ActionTypeBackup.DatabaseBackup;
			}
			set
			{
				// Setting false chooses a file group backup, never a log backup.
				this.BackupAction = (value) ?
					ActionTypeBackup.DatabaseBackup :
					ActionTypeBackup.FileGroupBackup;
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool IsFileGroupBackupAction
		{
			get
			{
				return BackupAction == ActionTypeBackup.FileGroupBackup;
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public bool DiskPhisycalDestination
		{
			get
			{
				// Tape counts as a disk-style destination here; TSMPhisycalDestination is simply
				// the opposite, so SmartDisk also counts as TSM.
				return (this.BackupPhisycalDestinationType == EnumBackupDeviceType.Disk ||
					this.BackupPhisycalDestinationType == EnumBackupDeviceType.Tape);
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool TSMPhisycalDestination
		{
			get
			{
				return !this.DiskPhisycalDestination;
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool CanPhisycalDestinationOp
		{
			get
			{
				return (this.destinationManualList != null && this.destinationManualList.Count > 0);
			}
		}

		/// <summary>
		/// Filtered Backup Tape Device list
		/// </summary>
		[Bindable(true)]
		[Browsable(false)]
		public BackupDevice[] BackupTapeList
		{
			get
			{
				CoreConnection con = TaskConnection;
				if (con != null)
				{
					// Queried from the server on each read; without a connection an empty array is
					// returned.
					return con.QueryHelper.GetBackupTapes().ToArray();
				}
				return new BackupDevice[] { };
			}
		}

		/// <summary>
		/// Filtered Backup Disk Device list
		/// </summary>
		[Bindable(true)]
		[Browsable(false)]
		public BackupDevice[] BackupDeviceList
		{
			get
			{
				// Disk maps to disk devices and Tape to named backup devices; any other media
				// gives an empty array without querying the server.
				MapDeviceType type = MapDeviceType.Undefine;
				switch (this.backupPhisycalDestinationType)
				{
					case EnumBackupDeviceType.Disk:
					case EnumBackupDeviceType.Tape:
						type = (this.backupPhisycalDestinationType == EnumBackupDeviceType.Disk) ?
							MapDeviceType.Disk : MapDeviceType.BackupDevice;
						break;
				}
				CoreConnection con = TaskConnection;
				if (con != null && type != MapDeviceType.Undefine)
				{
					return con.QueryHelper.GetBackupDeviceList(type).ToArray();
				}
				return new BackupDevice[] { };
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool DiskControlVisible
		{
			get
			{
				return (this.backupPhisycalDestinationType == EnumBackupDeviceType.Disk);
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool TapeControlVisible
		{
			get
			{
				return (this.backupPhisycalDestinationType == EnumBackupDeviceType.Tape);
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public bool CompressionOptionEnabled
		{
			get
			{
				// Compression is offered only for a native 2005-or-later option, for selected
				// rather than all databases, and for tasks that are not old style.
				return (NativeOptionAbove2005 && DatabaseSelectionType != DatabaseSelectionType.AllDatabases && !this.CreateOldStyle);
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool BackupTailLogEnabled
		{
			get
			{
				// Log backups only; since && binds tighter than ||, the middle case needs both an
				// old-style task and ExtendEngine.
				return (IsLogBackupAction &&
					(NativeOptionAbove2005 ||
					this.CreateOldStyle && this.ExtendEngine ||
					this.LiteSpeedEnabled));
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool BackupCopyOnlyEnabled
		{
			get
			{
				// Never for differential backups; without LiteSpeed the server must be 2012 or
				// later, with it 2005 or later plus GreaterThanEquals(ScriptConsts.Version520).
				return !this.BackupIsIncremental &&
					((!LiteSpeedEnabled && (int)ServerVersion >= (int)SQLVersion.SQLServer2012) ||
					(LiteSpeedEnabled &&
					(int)ServerVersion >= (int)SQLVersion.SQLServer2005 &&
					GreaterThanEquals(ScriptConsts.Version520)));
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public NamedDescription[] CompressionOptionList
		{
			get
			{
				return ReflectionUtils.EnumDescriptionList(
					typeof(CompressionOptions), typeof(DescriptionResAttribute)
				);
			}
		}

		#endregion

		#region checking database
		public bool CheckDatabaseValidForBackup()
		{
			// Applies only to log backups of an explicit, non-empty selection; every other case
			// returns true without contacting the server.
			if (this.DatabaseSelectionType == DatabaseSelectionType.Selected &&
				this.PlanBackupType == PlanBackupType.TransactionLogBackup &&
				SelectedDatabases.Count > 0
			)
			{
				List<string> dbList = new List<string>((string[])SelectedDatabases.ToArray(typeof(string)));
				dbList.Sort();
				foreach (DatabaseDescription db in this.TaskConnection.GetDatabases(false))
				{
					// Any selected database in the simple recovery model fails the check, since it
					// cannot take a log backup.
					if (dbList.Contains(db.Name) && db.RecoveryModel == RecoveryModel.Simple)
					{
						return false;
					}
				}
			}
			return true;
		}
		public bool RemoveNotValidDatabaseForBackup()
		{
			if (this.DatabaseSelectionType == DatabaseSelectionType.Selected &&
				this.PlanBackupType == PlanBackupType.TransactionLogBackup &&
				SelectedDatabases.Count > 0
			)
			{
				ArrayList sourceList = SelectedDatabases;
				// Walking from the end means RemoveAt(i) shifts only entries already checked; the
				// server's database list is fetched again for each selected name.
				for (int i = sourceList.Count - 1; i > -1; i--)
				{
					object dbName = this.SelectedDatabases[i];
					foreach (DatabaseDescription db in this.TaskConnection.GetDatabases(false))
					{
						if (dbName.Equals(db.Name) && db.RecoveryModel == RecoveryModel.Simple)
						{
							sourceList.RemoveAt(i);
							break;
						}
					}
				}
				// When no database is left, the selection falls back to all databases and false
				// tells the caller the list was emptied.
				if (sourceList.Count == 0)
				{
					DatabaseSelectionType = DatabaseSelectionType.AllDatabases;
					return false;
				}
			}
			return true;
		}

		public bool CheckDatabaseValidForAgBackup()
		{
			// Runs for a non-copy-only full backup on a server whose major version is at least the
			// SQLServer2012 value, unless DatabaseExistsOnSecondaryReplica is excluded.
			if (this.TaskConnection.ServerMajorVersion >= (int)SQLVersion.SQLServer2012 &&
				!this.BackupCopyOnly &&
				this.PlanBackupType == PlanBackupType.FullBackup &&
                (Exclude & ExcludeMode.DatabaseExistsOnSecondaryReplica) == 0
			)
			{
				List<string> dbList = new List<string>((string[]) SelectedDatabases.ToArray(typeof(string)));
				dbList.Sort();
				foreach (DatabaseDescription db in this.TaskConnection.GetDatabases(false))
				{
					// A selected database that is a secondary replica fails the check; the
					// selection type is not consulted here.
					if (dbList.Contains(db.Name) && db.ReplicaRole == ReplicaRole.Secondary)
					{
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region IPersistent Overrides

		public override bool EditGUI(EditModeUI editMode)
		{
			// Defaults are loaded only for a new task that has not yet been filled from a script
			// or a successful edit.
			if (this.IsNew && !this.useGUIEdited)
			{
				CoreConnection connection = TaskConnection;
				if (connection != null)
				{
					// The connection is reset before the default folder and server version are
					// read from it.
					connection.ResetConnection();

					try
					{
						this.LoadDefaultValues();
						if (this.GreaterThanEquals(ScriptConsts.Version700))
						{
							// From Version700 on, a new task includes system databases.
							this.Exclude &= ~ExcludeMode.SystemDatabases;
						}
						if (GetType() == typeof(SmartDiffTask) && (int)ServerVersion >= 11)
						{
							this.Exclude |= ExcludeMode.DatabaseExistsOnSecondaryReplica | ExcludeMode.IgnoreReplicaType;
						}
					}
					catch (Exception ex)
					{
						// Errors while loading defaults are logged and swallowed, so the editor
						// still opens.
						LogManager.Log.Error("EditGUI", ex);
					}
				}
			}
			bool result = base.EditGUI(editMode);
			// Combined with OR, so one successful edit keeps the task marked as edited even if a
			// later edit returns false.
			this.useGUIEdited |= result;
			return result;
		}
		#endregion
	}
	#endregion
}
