using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.Interfaces.Loggining;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	/// <summary>
	/// The File Cleanup Task puts a delete file command in the file management task script to delete backup files or maintenance plan reports.
	/// </summary>
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedFileCleanUpTask")]
	[ScriptTask(@"-MAINTDEL")]
	[ClassDescriptionRes("FileCleanupTaskDesc")]
	[BitmapRes("FileCleanupTaskImg", true)]
	[BitmapRes("FileCleanupTaskIco", false)]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.MaintenanceCleanupEditUI")]
	[DatabaseMaintenanceClass(SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceFileCleanupTask")]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.FileCleanupCtrl")]
	[VersionTask(new int[] { 9, 10, 11 }, "5.1.0.0")]
	[Serializable]
	public class FileCleanupTask : ExtendedLiteSpeedTask, IOlderThanTimeUnits
	{
		internal const string oldMaintenanceClass = "Quest.SqlServer.MaintenancePlanTasks.DbMaintenanceLiteSpeedFileCleanUpTask";
		string fileExtension = "";
		string filePath = "";
		string folderPath = "";
		static readonly Dictionary<string, DynamicInfo> propCache60 = new Dictionary<string, DynamicInfo>
		{
			{"OlderThanTimeUnits", ProxyLibrary.PropInfo(typeof(FileCleanupTask), "OlderThanTimeUnits")},
			{"OlderThanTimeUnitType", ProxyLibrary.PropInfo(typeof(FileCleanupTask), "OlderThanTimeUnitType")},
		};
		///  <summary>
		///  Инициализирует новый экземпляр класса <see cref="FileCleanupTask"/>.
		///  </summary>
		public FileCleanupTask()
		{
		}

		#region CreationMaintenanceClass
		public override string CreationMaintenanceClass()
		{
			Version serverVersion = Plan.LocalServerConnection.Engine;
			// With the add-on tool enabled on engines older than 5.0, the older task class name is
			// used together with an assembly suffix built from that engine's major, minor and
			// build numbers.
			if (LiteSpeedEnabled && serverVersion.CompareTo(ScriptConsts.Version500) < 0)
			{
				return oldMaintenanceClass + ScriptConsts.Format(oldAssemblyCreateClass, serverVersion.Major, serverVersion.Minor, serverVersion.Build);
			}
			return base.CreationMaintenanceClass();
		}
		#endregion

		#region load & save

		protected override void OnLoadFromDtsXML(XmlElement element)
		{
			base.OnLoadFromDtsXML(element);
			if (LiteSpeedEnabled)
			{
				IPropertySetter Instance = DtsObjectDataPropertySetter.Instance;
				//Properties saved in the old format are read through DtsObjectDataOldFormatAttribute,
				//which holds the XML attribute name only.
				IList<DynamicProp> props = ProxyLibrary.GetPropertyCache<DtsObjectDataOldFormatAttribute>(this.GetType());
				foreach (DynamicProp d in props)
				{
					DtsObjectDataOldFormatAttribute attrOld = d.Attribute as DtsObjectDataOldFormatAttribute;
					if (d.Core.Set != null && attrOld != null)
					{
						// Old-format properties live in the cleanup task namespace, keyed by the
						// attribute name carried on DtsObjectDataOldFormatAttribute.
						XmlNode node = element.Attributes.GetNamedItem(attrOld.AttributeName, "www.microsoft.com/sqlserver/dts/tasks/cleanuptask");
						Instance.Get(this, d.Core, node);
					}
				}
				// Files written before version 6.1 stored the age settings under the sqltask
				// namespace rather than the cleanup task namespace, so they are read again from
				// there; a failure is logged and loading goes on with the remaining properties.
				if (ScriptConsts.Version610.CompareTo(this.ReadVersion) > 0)
				{
					foreach (KeyValuePair<string, DynamicInfo> kvp in propCache60)
					{
						XmlNode node = element.Attributes.GetNamedItem(kvp.Key, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
						try
						{
							Instance.Get(this, kvp.Value, node);
						}
						catch (Exception e)
						{
							LogManager.Log.Error("OnLoadFromDtsXML version 5.0.x-6.0.x", e);
						}
					}
				}
			}
		}
		protected override void OnSaveToDtsXML(XmlDocument doc)
		{
			base.OnSaveToDtsXML(doc);
			if (LiteSpeedEnabled)
			{
				XmlElement root = doc.DocumentElement;
				// Before version 5.0 every old-format property is written as a prefixed attribute
				// on the root element; enums are stored as their integer value so older readers
				// can parse them.
				if (this.LessThan(ScriptConsts.Version500))
				{
					// With no document element there is nowhere to attach the attributes, so
					// nothing is written.
					if (root == null) return;
					IList<DynamicProp> props = ProxyLibrary.GetPropertyCache<DtsObjectDataOldFormatAttribute>(this.GetType());
					foreach (DynamicProp d in props)
					{
						DtsObjectDataOldFormatAttribute attrOld = d.Attribute as DtsObjectDataOldFormatAttribute;
						if (d.Core.Get != null && attrOld != null)
						{
							object val = d.Core.Get(this);
							if (val != null)
							{
								if (val.GetType().IsEnum)
									val = (int)val;
								XmlAttribute attr = doc.CreateAttribute("SQLTask", attrOld.AttributeName, "www.microsoft.com/sqlserver/dts/tasks/cleanuptask");
								attr.Value = val.ToString();
								root.Attributes.Append(attr);
							}
						}
					}
				}
				else if(this.LessThan(ScriptConsts.Version650))
				{
					IPropertySetter Instance = DtsObjectDataPropertySetter.Instance;
					foreach (KeyValuePair<string, DynamicInfo> kvp in propCache60)
					{
						try
						{
							SetXmlAttribute(Instance, root, kvp.Key, kvp.Value);
						}
						catch (Exception e)
						{
							LogManager.Log.Error("OnSaveToDtsXML version 5.0.x-6.0.x", e);
						}
					}
				}
			}
		}
		#endregion

		#region Validate, Parser
		protected override bool GetValidate()
		{
			bool b = base.GetValidate();
			if (b)
				switch (BackupPhisycalDestinationType)
				{
					case EnumBackupDeviceType.DISK:
						// On disk, a specific file needs a path; folder mode needs a folder plus
						// either an extension or the AnyFile type, which matches files of every
						// extension.
						b = DeleteSpecificFile ? (!string.IsNullOrEmpty(FilePath)) :
								((!string.IsNullOrEmpty(FolderPath)) && (!string.IsNullOrEmpty(FileExtension) || FileTypeSelected == FileBackupType.AnyFile));
						break;
					case EnumBackupDeviceType.NETWORK:
					case EnumBackupDeviceType.SECURED_FTP:
						// Network and secured FTP destinations are not checked further here.
						b = true;
						break;
					case EnumBackupDeviceType.SMARTDISK:
						b = smartDisk.Validate;
						break;
				}
			return b;
		}
		internal override void SetScript(string key, ScriptParser parser)
		{
			// BeginInit keeps FileTypeSelected from overwriting the parsed extension; EndInit runs
			// in finally so a parse failure cannot leave the task stuck initializing.
			BeginInit();
			try
			{
				base.SetScript(key, parser);
				FileTypeSelected = parser.ReadFileBackupType();

				DeleteSpecificFile = parser.Contains("-DELFILE");

				// Only one mode's fields are read; the other mode's fields keep their current
				// values.
				if (DeleteSpecificFile)
				{
					FilePath = parser.ReadString("-DELFILEPATH");
				}
				else
				{
					CleanSubFolders = parser.Contains("-DELSUBFOLDERS");
					DeleteEmptyFolder = parser.Contains("-DelEmptyFolder");
					FolderPath = parser.ReadString("-DELFOLDER");
					FileExtension = parser.ReadString("-DELEXTENSION");
				}

				AgeBased = parser.Contains("-DELUSEAGE");
				if (AgeBased)
				{
					// Each age option is read only when present, so a missing unit or type keeps
					// the current value.
					if(parser.Contains("-DELUNITTYPE"))
						OlderThanTimeUnitType = parser.ReadTimeUnitType("-DELUNITTYPE");
					if (parser.Contains("-DELUNIT"))
						OlderThanTimeUnits = parser.ReadInteger("-DELUNIT");
				}

				// Scripts without a device type fall back to disk. The backing field is set
				// directly, so no change notification is raised here.
				if (parser.Contains("-DelDeviceType"))
					backupPhisycalDestinationType = parser.ReadDeviceType("-DelDeviceType");
				else
					backupPhisycalDestinationType = EnumBackupDeviceType.DISK;
				smartDisk.Host = parser.ReadString("-SDHost");
				smartDisk.Port = parser.ReadInteger("-SDPort");
				smartDisk.Username = parser.ReadString("-SDUser");
				// The password is stored in the script in encrypted form and decrypted on read.
				smartDisk.Password = Crypt.DecryptKey(parser.ReadString("-SDPwd"));
			}
			finally
			{
				EndInit();
			}
		}
		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			// SmartDisk connection data is emitted only when the destination is SmartDisk.
			bool isSmartDisk = backupPhisycalDestinationType == EnumBackupDeviceType.SMARTDISK;
			SqlBackupBuilder builder = new SqlBackupBuilder()
				.AppendFileCleanup(BackupPhisycalDestinationType, FileTypeSelected)
				.AppendAgeBasedCleanup(AgeBased, OlderThanTimeUnitType.ToString(), OlderThanTimeUnits)
				.AppendFileCleanupData(DeleteSpecificFile, FilePath, CleanSubFolders, DeleteEmptyFolder, FolderPath, FileExtension)
				.AppendSmartDisk(isSmartDisk, SmartDiskHost, SmartDiskPort, SmartDiskUsername, SmartDiskPassword);
			sb.Append(builder);
		}

		#endregion

		#region virtual
		protected override bool OnAppendChild(Element child)
		{
			Type tp = child.GetType();
			// Age settings are held in an OlderThanTimeUnit child element, which this task accepts
			// alongside the children the base class allows.
			return tp == typeof(OlderThanTimeUnit) ? true : base.OnAppendChild(child);
		}
		#endregion

		#region IOlderThanTimeUnits

		bool IOlderThanTimeUnits.EnabledOlderThan
		{
			get { return AgeBased; }
			set { AgeBased = value; }
		}


		OlderThanTimeUnit olderThanTimeUnit;

		/// <summary>
		/// Возвращает или задает значение, указывающее, следует ли удалить старые файлы резервных копий журнала в соответствии со временной уставкой. 
		/// Устанавливается как <see cref="Quest.MaintenancePlan.PL.Interfaces.IOlderThanTimeUnits.EnabledOlderThan"/>
		/// </summary>
		/// <value>
		/// 	<c>true</c> если для задачи обслуживания явно определен возраст удаляемых файлов; в противном случае <c>false</c>.
		/// </value>
		[DtsObjectData(550, "AgeBased")]
		[DtsObjectDataOldFormat(550, "AgeBased", SpecificCreate.LiteSpeed)]
		[DefaultValue(false), OrderXmlAttribute]
		[Bindable(true), DescriptionTask("")]
		public bool AgeBased
		{
			// The age flag is held in the OlderThanTimeUnit child, which is created in
			// OnAfterConstruction; reading it earlier would hit a null reference.
			get { return olderThanTimeUnit.EnabledOlderThan; }
			set
			{
				if (olderThanTimeUnit.EnabledOlderThan != value)
				{
					olderThanTimeUnit.EnabledOlderThan = value;
					OnPropertyChanged();
				}
			}
		}

		[NotPersistent]
		bool cleanSubFolders = false;
		/// <summary>
		/// Возвращает или задает значение, указывающее, удалять ли файлы также в подкаталогах
		/// </summary>
		/// <value>
		/// 	<c>true</c> если задача обслуживания удаляет файлы и в подкаталогах; в противном случае <c>false</c>.
		/// </value>
		[DtsObjectData(530, "CleanSubFolders")]
		[DtsObjectDataOldFormat(530, "CleanSubFolders", SpecificCreate.LiteSpeed)]
		[DefaultValue(false), OrderXmlAttribute]
		[Bindable(true)]
		public bool CleanSubFolders
		{
			get { return cleanSubFolders; }
			set
			{
				if (cleanSubFolders != value)
				{
					cleanSubFolders = value;
					OnPropertyChanged();
				}
			}
		}

		bool deleteSpecificFile = false;
		/// <summary>
		/// Возвращает или задает значение, указывающее, удалить ли определенный файл вместо файлов с указанным расширением
		/// </summary>
		/// <value>
		/// 	<c>true</c> если будет удален определенный файл
		/// </value>
		[DtsObjectData(560, "DeleteSpecificFile")]
		[DtsObjectDataOldFormat(560, "DeleteSpecificFile", SpecificCreate.LiteSpeed)]
		[DefaultValue(false), OrderXmlAttribute]
		[Bindable(true)]
		public bool DeleteSpecificFile
		{
			get { return deleteSpecificFile; }
			set
			{
				if (deleteSpecificFile != value)
				{
					deleteSpecificFile = value;
					OnPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Gets or sets value indicating the file extention of backup or maintenance plan report to delete
		/// </summary>
		/// <value>
		/// The file extention
		/// </value>
		[DtsObjectData(540, "FileExtension")]
		[DtsObjectDataOldFormat(540, "FileExtension", SpecificCreate.LiteSpeed)]
		[DefaultValue(""), OrderXmlAttribute]
		[Bindable(true)]
		public string FileExtension
		{
			get	{ return fileExtension; }
			set
			{
				// The comparison ignores case, so changing only the case of the extension raises
				// no change notification and keeps the old casing.
				if (String.Compare(fileExtension, value, true) != 0)
				{
					fileExtension = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает путь к удаляемому файлу
		/// </summary>
		/// <value>
		/// 	Путь к файлу.
		/// </value>
		[DtsObjectData(510, "FilePath")]
		[DtsObjectDataOldFormat(510, "FilePath", SpecificCreate.LiteSpeed)]
		[DefaultValue(""), OrderXmlAttribute]
		[Bindable(true)]
		public string FilePath
		{
			get { return filePath; }
			set
			{
				// Case-insensitive comparison: a value that differs only in case is not stored and
				// raises no change notification.
				if (String.Compare(filePath, value, true) != 0)
				{
					filePath = value;
					OnPropertyChanged();
				}
			}
		}


		FileBackupType fileTypeSelected = FileBackupType.BackupFile;
		/// <summary>
		/// Возвращает или задает тип файла
		/// </summary>
		/// <value>Тип файла.</value>
		[DtsObjectData(500, "FileTypeSelected")]
		[DtsObjectDataOldFormat(500, "FileTypeSelected", SpecificCreate.LiteSpeed)]
		[DefaultValue(FileBackupType.BackupFile), OrderXmlAttribute]
		[Bindable(true)]
		public FileBackupType FileTypeSelected
		{
			get { return fileTypeSelected; }
			set
			{
				if (fileTypeSelected != value)
				{
					fileTypeSelected = value;
					// While the task is initializing (loading or parsing a script), the stored
					// extension is kept as read; only a user change of type resets it to the
					// default extension for that type.
					if (!IsInitialize)
						switch (fileTypeSelected)
						{
							case FileBackupType.BackupFile:
								fileExtension = "BAK"; break;
							case FileBackupType.ReportFile:
								fileExtension = "TXT"; break;
							case FileBackupType.AnyFile:
								fileExtension = ""; break;
						}
					OnPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Возвращает или задает значение, определяющее путь к директории, содержащей удаляемый файл
		/// </summary>
		/// <value>The folder path.</value>
		[DtsObjectData(520, "FolderPath")]
		[DtsObjectDataOldFormat(520, "FolderPath", SpecificCreate.LiteSpeed)]
		[DefaultValue(""), OrderXmlAttribute]
		[Bindable(true)]
		public string FolderPath
		{
			get { return folderPath; }
			set
			{
				// Case-insensitive comparison: a value that differs only in case is not stored and
				// raises no change notification.
				if (String.Compare(folderPath, value, true) != 0)
				{
					folderPath = value;
					OnPropertyChanged();
				}
			}
		}

		bool deleteEmptyFolder = false;
		/// <summary>
		/// Возвращает или задает значение, указывающее, удаляет ли задача обслуживания пустые подкаталоги после удаления файлов.
		/// </summary>
		/// <value>
		///     <c>true</c> если задача обслуживания должна удалять пустые подкаталоги; в противном случае <c>false</c>.
		/// </value>
		[DtsObjectData(590, "LiteSpeedDeleteEmptySubFolder", SpecificCreate.LiteSpeed)]
		[DefaultValue(false), OrderXmlAttribute]
		[Bindable(true)]
		public bool DeleteEmptyFolder
		{
			get { return deleteEmptyFolder; }
			set
			{
				if (deleteEmptyFolder != value)
				{
					deleteEmptyFolder = value;
					OnPropertyChanged();
				}
			}
		}

		#region Remote

		EnumBackupDeviceType backupPhisycalDestinationType;
		/// <summary>
		/// Gets or sets the type of the backup phisycal destination.
		/// </summary>
		/// <value>The type of the backup phisycal destination.</value>
		public EnumBackupDeviceType BackupPhisycalDestinationType
		{
			get { return backupPhisycalDestinationType; }
			set
			{
				if (backupPhisycalDestinationType != value)
				{
					backupPhisycalDestinationType = value;
					OnPropertyChanged();
				}
			}
		}

		SmartDisk smartDisk;

		/// <summary>
		/// Gets or sets the SmartDisk host.
		/// </summary>
		/// <value>The host.</value>
		[DtsObjectData(1580, "SmartDiskHost", SpecificCreate.LiteSpeed)]
		public string SmartDiskHost
		{
			get { return smartDisk.Host; }
			set { smartDisk.Host = value; }
		}

		/// <summary>
		/// Gets or sets the SmartDisk port.
		/// </summary>
		/// <value>The port.</value>
		[DtsObjectData(1585, "SmartDiskPort", SpecificCreate.LiteSpeed)]
		public int SmartDiskPort
		{
			get { return smartDisk.Port; }
			set { smartDisk.Port = value; }
		}

		/// <summary>
		/// Gets or sets the SmartDisk username.
		/// </summary>
		/// <value>The username.</value>
		[DtsObjectData(1590, "SmartDiskUsername", SpecificCreate.LiteSpeed)]
		public string SmartDiskUsername
		{
			get { return smartDisk.Username; }
			set { smartDisk.Username = value; }
		}

		/// <summary>
		/// Gets or sets the SmartDisk password.
		/// </summary>
		/// <value>The password.</value>
		[DtsObjectData(1595, "SmartDiskPassword", SpecificCreate.LiteSpeed)]
		[PasswordPropertyText(true)]
		public string SmartDiskPassword
		{
			get { return smartDisk.Password; }
			set { smartDisk.Password = value; }
		}

		#endregion

		#region IOlderThanTimeUnits

		/// <summary>
		/// This member implements <see cref="Quest.MaintenancePlan.PL.Interfaces.IOlderThanTimeUnits.OlderThanTimeUnits"/>
		/// </summary>
		[DtsObjectData(570, "RemoveOlderThan")]
		[DtsObjectDataOldFormat(570, "OlderThanTimeUnits", SpecificCreate.LiteSpeed)]
		[DefaultValue(1), OrderXmlAttribute]
		[Bindable(true)]
		public int OlderThanTimeUnits
		{
			get { return olderThanTimeUnit.OlderThanTimeUnits; }
			set
			{
				if (olderThanTimeUnit.OlderThanTimeUnits != value)
				{
					olderThanTimeUnit.OlderThanTimeUnits = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// This member implements <see cref="Quest.MaintenancePlan.PL.Interfaces.IOlderThanTimeUnits.OlderThanTimeUnitType"/>
		/// </summary>
		[DtsObjectDataOldFormat(580, "OlderThanTimeUnitType", SpecificCreate.LiteSpeed)]
		[DtsObjectData(580, "TimeUnitsType")]
		[DefaultValue(TypeTimeUnit.Day), OrderXmlAttribute]
		[Bindable(true)]
		[DescriptionTask("Age: Older than {0}", true)]
		public TypeTimeUnit OlderThanTimeUnitType
		{
			get { return olderThanTimeUnit.OlderThanTimeUnitType; }
			set
			{
				if (olderThanTimeUnit.OlderThanTimeUnitType != value)
				{
					olderThanTimeUnit.OlderThanTimeUnitType = value;
					OnPropertyChanged();
				}
			}
		}
		IList IOlderThanTimeUnits.ValueTimeUnit
		{
			get { return olderThanTimeUnit.ValueTimeUnit; }
		}
		#endregion
		#endregion

		#region Binding helpers

		/// <summary>
		/// Gets or sets a value indicating whether files are deleted by folder and extension.
		/// </summary>
		[XmlIgnore]
		[Bindable(true)]
		[Browsable(false)]
		public bool DeleteFileBasedOnExtention
		{
			get { return !DeleteSpecificFile; }
			set { DeleteSpecificFile = !value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether backup files are deleted.
		/// </summary>
		[Browsable(false)]
		[Bindable(true)]
		[XmlIgnore]
		public bool IsDeleteBackupFiles
		{
			get { return fileTypeSelected == FileBackupType.BackupFile; }
			// Clearing this selects report files, so setting it to false also leaves the AnyFile
			// type.
			set { FileTypeSelected = value ? FileBackupType.BackupFile : FileBackupType.ReportFile; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether report files are deleted.
		/// </summary>
		[Bindable(true)]
		[Browsable(false)]
		[XmlIgnore]
		public bool IsDeleteReportFiles
		{
			// Also true when AnyFile is selected, since it is simply the negation of the backup
			// check.
			get { return !IsDeleteBackupFiles; }
			set { IsDeleteBackupFiles = !value; }
		}

		/// <summary>
		/// Gets a value indicating whether the delete empty folder option can be changed.
		/// </summary>
		[Browsable(false)]
		[Bindable(true)]
		public bool CanModifyDeleteEmptyFolder
		{
			// Removing empty folders only makes sense with the add-on tool, in folder mode, with
			// subfolders included.
			get { return LiteSpeedEnabled && DeleteFileBasedOnExtention && CleanSubFolders; }
		}

		/// <summary>
		/// Gets the list of file types available for cleanup.
		/// </summary>
		[Browsable(false)]
		[Bindable(true)]
		[XmlIgnore]
		public IList FileBackupTypeList
		{
			get
			{
				NamedKeyValueList list = new NamedKeyValueList();
				list.Add(new NamedDescription(ResMng.GetString("csCleanBackupFiles"), FileBackupType.BackupFile));
				list.Add(new NamedDescription(ResMng.GetString("csCleanReportsFiles"), FileBackupType.ReportFile));
				// The any-file type is offered only when the add-on tool is enabled, since the
				// native delete call has no such option.
				if (LiteSpeedEnabled)
					list.Add(new NamedDescription(ResMng.GetString("csCleanAnyFiles"), FileBackupType.AnyFile));
				return list.ToBindingList();
			}
		}

		#endregion

		protected override void OnAfterConstruction()
		{
			TaskAllowesDatbaseSelection = false;
			TaskAllowesTableSelection = false;
			// The child objects are created before the base call so anything base construction
			// triggers can already reach them. Age filtering starts off.
			olderThanTimeUnit = new OlderThanTimeUnit() { Parent = this, EnabledOlderThan = false };
			smartDisk = new SmartDisk() { Parent = this };
			base.OnAfterConstruction();
		}

		protected override void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
		{
			if (!LiteSpeedEnabled)
			{
				base.GenerateStepBatchCommands(sql, step, database, table);
				// xp_delete_file takes 0 for backup files and 1 for report files, so ReportFile
				// and AnyFile both go out as 1 on the native path.
				sql.AppendFormat("exec master.dbo.xp_delete_file {0}", (FileTypeSelected == FileBackupType.BackupFile) ? 0 : 1);

				if (DeleteSpecificFile)
				{
					sql.AppendFormat(", N{0}, N''", ScriptConsts.SingleQuotedStr(FilePath));
				}
				else
				{
					sql.AppendFormat(", N{0}, N{1}", ScriptConsts.SingleQuotedStr(FolderPath), ScriptConsts.SingleQuotedStr(FileExtension));
				}
				// Subfolder cleanup only applies to folder-and-extension mode; a specific file
				// path never gets the subfolder flag, whatever CleanSubFolders holds.
				bool cleanSubFld = !DeleteSpecificFile && CleanSubFolders;
				if (AgeBased || cleanSubFld)
				{
					// The date argument is written whenever subfolders are cleaned, even without
					// age filtering, because the subfolder flag that follows is positional and
					// needs the date slot filled; with AgeBased off the unit count passed is 0.
					sql.AppendFormat(", '{0}'", CorePlanTask.OlderDateString(DateTime.Now, olderThanTimeUnit.OlderThanTimeUnitType, AgeBased ? olderThanTimeUnit.OlderThanTimeUnits : 0));
				}
				if (cleanSubFld)
				{
					sql.AppendFormat(", 1");
				}

				sql.AppendFormat("\nGO\n");
			}
			else
			{
				StringBuilder parameters = new StringBuilder();
				GetScript(parameters);
				// With the add-on tool, the whole parameter script from GetScript is passed as one
				// quoted Unicode string to the extended procedure.
				sql.Append(ScriptConsts.Format("execute master.dbo.{0} N{1}", "xp_slssqlmaint", ScriptConsts.SingleQuotedStr(parameters.ToString())));
			}
		}
		protected override bool CanUseExtendSelectedFlags()
		{
			// Extended selection flags are allowed only for tasks created at version 4.8 or later.
			return new Version(CreateVersion).CompareTo(ScriptConsts.Version480) >= 0;
		}
	}
}
