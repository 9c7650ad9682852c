/*
 * Configures a backup task that writes and reads a "-SmartDiff" script: a full-backup period, a
 * changed-data threshold, excluded days, verification, notification, backup set, escalation and
 * retention settings. SetScript fills the properties from a parsed script and GetScript writes
 * them back through SqlBackupBuilder, so the two must stay in step key by key. OnAfterConstruction
 * creates the runFullBackup and daysOfWeekSelector children that several properties delegate to,
 * so those properties need it to have run first. Many getters combine the stored field with server
 * version, license, media or other settings, so a value read back can differ from the one set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using static System.String;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{


    /// <summary>
    /// The Native variant is registered with an empty class name and the LiteSpeed variant with its
    /// own class name; edit controls 0 to 2 supply the editor pages, and "-SmartDiff" is the script
    /// key that SetScript looks for.
    /// </summary>
    [DatabaseMaintenanceClass(SpecificCreate.Native, "")]
    [DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedSmartDiffTask")]
    [ResManager.BitmapRes("smartImg", true)]
    [ResManager.BitmapRes("smartIco", false)]
    [ResManager.ClassDescriptionRes("SmartDiffTaskDesc")]
    [ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.SmartDiffEditUI")]
    [ClassEditControl(0, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.SmartDiffGeneralCtrl")]
    [ClassEditControl(1, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.SmartDiffOptionsCtrl")]
    [ClassEditControl(2, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.SmartDiffLiteSpeedCtrl")]
    [VersionTask("5.1.0.0")]
    [ScriptTask("-SmartDiff")]
    [Serializable]
    public class SmartDiffTask : LiteSpeedBackupTask
    {
        /// <summary>
        /// Default full-backup period in days, applied in OnAfterConstruction; it is also doubled
        /// there to give both retention fields their starting value of 28.
        /// </summary>
        [NotPersistent]
        private const int ForceFullBackupEvery = 14;
        /// <summary>
        /// True selects the page-change measure ("-DataDelta") and false the size-change measure
        /// ("-SizeDelta"); the public getter also requires server major version 9 or above.
        /// </summary>
        private bool isDatabasePagesChanged = true;
        /// <summary>
        /// Default change threshold in percent; the PercentChanged setter keeps it within 1 to 99.
        /// </summary>
        private int percentChanged = 35;
        [NotPersistent]
        private const DaysOfWeek warnDaysOfWeek = DaysOfWeek.Weekdays;
        /// <summary>
        /// Holds FullBackupUnits and FullBackupUnitType; it is null until OnAfterConstruction
        /// creates it.
        /// </summary>
        private Utils.Objects.OlderThanTimeUnit runFullBackup;
        /// <summary>
        /// Holds ExcludeDaysOfWeek; it is null until OnAfterConstruction creates it.
        /// </summary>
        private Utils.DaysOfWeekSelector daysOfWeekSelector;
        private string agentOperator = string.Empty;
        private NotificationOption notification;
        private VerificationOption verification = VerificationOption.DoNotVerify;
        /// <summary>
        /// Built once when the type is first used, so its labels come from the resource strings
        /// available at that moment and are shared by every instance.
        /// </summary>
        private static readonly Utils.Objects.NamedKeyValueList notificationList = new Utils.Objects.NamedKeyValueList
{
    { PL.ResManager.ResMng.GetString("noDoNotUse"), NotificationOption.DoNotUse },
    { PL.ResManager.ResMng.GetString("noNotifyEveryTime"), NotificationOption.NotifyEveryTime },
    { PL.ResManager.ResMng.GetString("noFailureOnly"), NotificationOption.FailureOnly},
};
        private SmartDiffBackupSet backupSet;
        /// <summary>
        /// Static pairing of localized labels with the two backup-set modes, shared by all
        /// instances and exposed through BackupSetList.
        /// </summary>
        private static readonly Utils.Objects.NamedKeyValueList backupSetList = new Utils.Objects.NamedKeyValueList
{
    { PL.ResManager.ResMng.GetString("bsSelfContained"), SmartDiffBackupSet.SelfContained },
    { PL.ResManager.ResMng.GetString("bsSeparateBackup"), SmartDiffBackupSet.SeparateBackup },
};
        /// <summary>
        /// Only honoured for SeparateBackup, because VerifyExistsPriorEnabled and
        /// CheckAlternateFolder both depend on that mode.
        /// </summary>
        private bool verifyExistsPrior = true;
        private string alternateFolder = string.Empty;
        private bool checkAlternateFolder;
        private bool backupEscalation = true;
        private bool useFullDiffBackupRetention;
        private int fullDiffBackupRetention;
        private bool useLogBackupRetention;
        private int logBackupRetention;
        /// <summary>
        /// Master switch for both retention settings; SetScript and OnInitializeComplete derive it
        /// as the OR of the two use flags.
        /// </summary>
        private bool useBackupCleanup;

        public SmartDiffTask() { }

        /// <summary>
        /// Each parent change replaces the manual destination list with a single entry, the string
        /// "1," followed by the default directory, so destinations set before the move are
        /// discarded.
        /// </summary>
        protected override void OnChangeParent(Element owner)
        {
            base.OnChangeParent(owner);
            DestinationManualList = new ArrayList { 1 + "," + GetDefaultDir() };
        }

        /// <summary>
        /// Runs inside BeginInit/EndInit; the destination list is cleared before the base parse so
        /// that only destinations read from this script remain.
        /// </summary>
        internal override void SetScript(string key, Utils.ScriptParser parser)
        {
            BeginInit();
            try
            {
                DestinationManualList = null;
                base.SetScript(key, parser);
                bool currentTask = parser.Contains("-SmartDiff");
                if (currentTask)
                {
                    string[] strings2 = parser.Params("-SmartDiff");
                    if (strings2 != null && strings2.Length > 0)
                    {
                        Enumerations.TypeTimeUnit unitType;
                        int units;
                        // Only the first "-SmartDiff" parameter is used; it supplies both the
                        // time-unit type and the count, and the count passes through the
                        // FullBackupUnits clamp of 2 to 365.
                        Utils.ScriptParser.ReadTypeAndPeriod(strings2[0], out unitType, out units);
                        FullBackupUnits = units;
                        FullBackupUnitType = unitType;
                    }
                }
                IsDatabasePagesChanged = parser.Contains("-DataDelta");
                // The key is chosen from the getter, not from the raw flag: on a server below
                // major version 9 the getter returns false, so the threshold is read from
                // "-SizeDelta" even when "-DataDelta" is present. The value then goes through the
                // 1 to 99 clamp.
                PercentChanged = parser.ReadInteger(IsDatabasePagesChanged ? "-DataDelta" : "-SizeDelta");


                // Each token is trimmed and upper-cased before being matched against the short day
                // names; unknown tokens are skipped, and matching days are ORed into the existing
                // ExcludeDaysOfWeek, which is not cleared first.
                if (parser.Contains("-ExcludeDays"))
                {
                    var daysOfWeekList = new ArrayList(ScriptConsts.ShortWeekDays);
                    foreach (string day in parser.Params("-ExcludeDays"))
                    {
                        string upperDay = day.Trim().ToUpperInvariant();
                        if (daysOfWeekList.Contains(upperDay))
                        {
                            ExcludeDaysOfWeek |= ScriptConsts.HashDaysOfWeek[upperDay];
                        }
                    }
                }


                // Reset first so an absent or unmatched "-VerifyOpt" leaves DoNotVerify; the match
                // against enum names is case-insensitive and parsing then uses the exact enum
                // name.
                this.Verification = VerificationOption.DoNotVerify;
                if (parser.Contains("-VerifyOpt"))
                {
                    string value = parser.ReadString("-VerifyOpt");
                    foreach (string name in Enum.GetNames(typeof(VerificationOption)))
                    {
                        if (String.Compare(value, name, true) == 0)
                        {
                            this.Verification = (VerificationOption)Enum.Parse(typeof(VerificationOption), name);
                            break;
                        }
                    }
                }
                // Same case-insensitive enum-name matching as verification, with DoNotUse kept
                // when the key is absent or its value matches no name.
                this.Notification = NotificationOption.DoNotUse;
                if (parser.Contains("-NotifyOpt"))
                {
                    string value = parser.ReadString("-NotifyOpt");
                    foreach (string name in Enum.GetNames(typeof(NotificationOption)))
                    {
                        if (String.Compare(value, name, true) == 0)
                        {
                            this.Notification = (NotificationOption)Enum.Parse(typeof(NotificationOption), name);
                            break;
                        }
                    }
                }
                // Only the value 1 gives SelfContained; any other value read for "-SingleFile"
                // gives SeparateBackup.
                BackupSet = parser.ReadInteger("-SingleFile") == 1
                    ? SmartDiffBackupSet.SelfContained
                    : SmartDiffBackupSet.SeparateBackup;

                if (parser.Contains("-NotifyAgent"))
                {
                    AgentOperator = parser.ReadString("-NotifyAgent");
                }
                // The alternate folder is read only when "-RequireFull" is present; otherwise
                // AlternateFolder and checkAlternateFolder keep their earlier values.
                VerifyExistsPrior = parser.Contains("-RequireFull");
                if (VerifyExistsPrior)
                {
                    AlternateFolder = parser.ReadString("-AltBkpDir");
                    CheckAlternateFolder = !IsNullOrEmpty(AlternateFolder);
                }

                BackupEscalation = parser.Contains("-BackupEsc");

                // The use flags are assigned to the fields directly, while the counts go through
                // the setters and are clamped to 1 to 365 (a negative count becomes 28 or 7
                // first).
                useFullDiffBackupRetention = parser.Contains("-FullDiffRtn");
                if (useFullDiffBackupRetention)
                {
                    FullDiffBackupRetention = parser.ReadInteger("-FullDiffRtn");
                }

                useLogBackupRetention = parser.Contains("-LogRtn");
                if (useLogBackupRetention)
                {
                    LogBackupRetention = parser.ReadInteger("-LogRtn");
                }

                // Recomputed here because assigning the fields above bypasses the UseBackupCleanup
                // setter.
                useBackupCleanup = useLogBackupRetention || useFullDiffBackupRetention;

                // The consumed keys, together with the plain database and log backup keys, are
                // removed only for a SmartDiff script, so later lookups on the same parser no
                // longer find them.
                if (currentTask)
                {
                    parser.RemoveKey("-SmartDiff");
                    parser.RemoveKey("-BkUpDB");
                    parser.RemoveKey("-BkUpLog");
                }
            }
            finally
            {
                // In a finally block so that initialization is always ended, even when parsing
                // throws.
                EndInit();
            }
        }

        /// <summary>
        /// Appends the base script, then the SmartDiff options. Each value comes from its public
        /// getter, so the effective value is written; for example, UseFullDiffBackupRetention is
        /// written as false whenever cleanup cannot be modified, and SetScript then reads no
        /// "-FullDiffRtn" back.
        /// </summary>
        internal override void GetScript(StringBuilder sb)
        {
            base.GetScript(sb);
            var builder = new SqlBackupBuilder()
                .AppendSmartDiff(FullBackupUnits, FullBackupUnitType.ToString(), IsDatabasePagesChanged, PercentChanged)
                .AppendExcludeDays(ExcludeDaysOfWeek)
                .AppendVerification(Verification)
                .AppendNotification(Notification, AgentOperator)
                .AppendBackupSet(BackupPhisycalDestinationType, BackupSet, VerifyExistsPrior, CheckAlternateFolder, AlternateFolder)
                .AppendBackupEscalation(BackupEscalation)
                .AppendBackupRetention(UseFullDiffBackupRetention, FullDiffBackupRetention)
                .AppendLogBackupRetention(UseLogBackupRetention, LogBackupRetention)
                ;

            sb.Append(builder.ToString());
        }

        /// <summary>
        /// Sets creation-time defaults: manual destinations, overwriting existing backups, a full
        /// backup every 14 days and no excluded days.
        /// </summary>
        protected override void OnAfterConstruction()
        {
            base.OnAfterConstruction();
            DestinationCreationType = DestinationCreationType.Manual;
            ExistingBackupsAction = FileWriteMode.Overwrite;
            runFullBackup = new Utils.Objects.OlderThanTimeUnit
            {
                Parent = this,
                EnabledOlderThan = true,
                OlderThanTimeUnitType = Enumerations.TypeTimeUnit.Day,
                OlderThanTimeUnits = ForceFullBackupEvery,
            };
            daysOfWeekSelector = new Utils.DaysOfWeekSelector
            {
                Parent = this,
                DaysOfWeek = DaysOfWeek.None,
                ShortestDayNames = true,
            };
            // Written to the fields, so no change notification is raised and no clamping applies;
            // 14 * 2 gives 28 for both retention counts.
            fullDiffBackupRetention = runFullBackup.OlderThanTimeUnits*2;
            logBackupRetention = runFullBackup.OlderThanTimeUnits*2;
        }

        /// <summary>
        /// Accepts a DaysOfWeekSelector child by exact type, so derived selector types are not
        /// matched here; any other child is left to the base class.
        /// </summary>
        protected override bool OnAppendChild(Element child)
        {
            return child.GetType() == typeof(Utils.DaysOfWeekSelector) || base.OnAppendChild(child);
        }

        /// <summary>
        /// The task is valid only when the base check passes, the LiteSpeed license is Professional
        /// or Enterprise, and the excluded days are not exactly the weekdays. An enabled
        /// notification also needs an operator, and a checked alternate folder needs a folder; for
        /// example, FailureOnly with an empty AgentOperator fails.
        /// </summary>
        protected override bool GetValidate()
        {
            bool result = base.GetValidate()
                && ValidLicense
                && !CheckWarningDaysOfWeek
                ;
            if (result)
            {
                if (NotificationEnabled)
                {
                    result = !IsNullOrEmpty(AgentOperator);
                }
                if (result && CheckAlternateFolder)
                {
                    result = !IsNullOrEmpty(AlternateFolder);
                }
            }

            return result;
        }

        /// <summary>
        /// Re-derives the cleanup switch from the two retention flags and turns integrity
        /// verification off each time initialization completes.
        /// </summary>
        protected override void OnInitializeComplete()
        {
            base.OnInitializeComplete();
            useBackupCleanup = useLogBackupRetention || useFullDiffBackupRetention;
            VerifyIntegrity = false;
        }

		/// <summary>
		/// Always returns an empty string for this task.
		/// </summary>
		protected internal override string UpdatePhisycalDestination()
		{
			return String.Empty;
		}
		
		[DtsObjectData(2000, nameof(IsDatabasePagesChanged), SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2000)]
        [Bindable(true)]
        public bool IsDatabasePagesChanged
        {
            // A server below major version 9 always reads false here, whatever was stored; the
            // setter compares against the stored field, not against this result.
            get { return (this.TaskConnection.ServerMajorVersion >= 9) && isDatabasePagesChanged; }
            set
            {
                if (isDatabasePagesChanged != value)
                {
                    isDatabasePagesChanged = value;
                    OnPropertyChanged();
                }
            }
        }

        [OrderXmlAttribute(2001)]
        [DtsObjectData(2010, "LiteSpeedPercentChanged", SpecificCreate.LiteSpeed)]
        [Bindable(true)]
        public int PercentChanged
        {
            get { return percentChanged; }
            set
            {
                // The value is clamped before comparison: 0 becomes 1, 150 becomes 99 and 35 stays
                // 35.
                value = Math.Min(Math.Max(1, value), 99);
                if (percentChanged != value)
                {
                    percentChanged = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2020, "LiteSpeedCreateUniqFileName", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2002)]
        [Bindable(true)]
        public SmartDiffBackupSet BackupSet
        {
            get { return backupSet; }
            set
            {
                if (backupSet != value)
                {
                    backupSet = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2030, "LiteSpeedVerifyExistsPrior", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2003)]
        [Browsable(false)]
        [Bindable(true)]
        public bool VerifyExistsPrior
        {
            get { return verifyExistsPrior; }
            set
            {
                if (value != verifyExistsPrior)
                {
                    verifyExistsPrior = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2040, "LiteSpeedAlternateFolder", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2004)]
        [Browsable(true)]
        [Bindable(true)]
        public string AlternateFolder
        {
            get { return alternateFolder; }
            set
            {
                // Null is stored as empty, and the comparison ignores case, so changing only the
                // letter case of the path keeps the old value and raises no notification.
                value = value ?? string.Empty;
                if (String.Compare(value, alternateFolder, true) != 0)
                {
                    alternateFolder = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2050, "LiteSpeedFullBackupUnits", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2005)]
        [Bindable(true)]
        [Browsable(true)]
        public int FullBackupUnits
        {
            get { return runFullBackup.OlderThanTimeUnits; }
            // Clamped to 2 to 365 (1 becomes 2, 500 becomes 365) and stored on runFullBackup; this
            // class raises no change notification here.
            set { runFullBackup.OlderThanTimeUnits = Math.Min(Math.Max(2, value), 365); }
        }

        [DtsObjectData(2060, "LiteSpeedFullBackupUnitType", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2006)]
        [Bindable(true)]
        [Browsable(true)]
        public Enumerations.TypeTimeUnit FullBackupUnitType
        {
            get { return runFullBackup.OlderThanTimeUnitType; }
            // Stored on runFullBackup together with the unit count, with no notification raised by
            // this class.
            set { runFullBackup.OlderThanTimeUnitType = value; }
        }

        [DtsObjectData(2070, "LiteSpeedExcludeDaysOfWeek", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2007)]
        [Bindable(true)]
        [Browsable(false)]
        public DaysOfWeek ExcludeDaysOfWeek
        {
            // Delegates to the days-of-week selector; no property-changed notification is raised
            // by this class when it changes.
            get { return daysOfWeekSelector.DaysOfWeek; }
            set
            {
                if (daysOfWeekSelector.DaysOfWeek != value)
                {
                    daysOfWeekSelector.DaysOfWeek = value;
                }
            }
        }

        [DtsObjectData(2080, "LiteSpeedVerification", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2008)]
        [Browsable(true)]
        [Bindable(true)]
        public VerificationOption Verification
        {
            get { return verification; }
            set
            {
                if (verification != value)
                {
                    verification = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2090, "LiteSpeedNotification", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2009)]
        [Browsable(true)]
        [Bindable(true)]
        public NotificationOption Notification
        {
            get { return notification; }
            set
            {
                if (notification != value)
                {
                    notification = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2100, "LiteSpeedAgentOperator", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2010)]
        [Browsable(true)]
        [Bindable(true)]
        public string AgentOperator
        {
            get { return agentOperator; }
            set
            {
                // Null becomes empty and the comparison ignores case, as in AlternateFolder.
                value = value ?? string.Empty;
                if (String.Compare(value, agentOperator, true) != 0)
                {
                    agentOperator = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2110, "LiteSpeedCheckAlternateFolder", SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2011)]
        [Browsable(true)]
        [Bindable(true)]
        public bool CheckAlternateFolder
        {
            // Reads true only when the backup set is SeparateBackup and the stored flag is set; it
            // does not depend on VerifyExistsPrior itself.
            get { return VerifyExistsPriorEnabled && checkAlternateFolder; }
            set
            {
                if (value != checkAlternateFolder)
                {
                    checkAlternateFolder = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2120, nameof(BackupEscalation), SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2012)]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue(true)]
        public bool BackupEscalation
        {
            // Reported as false on servers that fail the Version520 check, even when the stored
            // flag is true.
            get { return backupEscalation && CanModifyEscalation; }
            set
            {
                if (value != backupEscalation)
                {
                    backupEscalation = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool UseBackupCleanup
        {
            // Turning cleanup on also turns on both retention flags; turning it off leaves them
            // stored, but their getters then report false. Media of type TSM or a failed
            // Version520 check also make this read false.
            get { return useBackupCleanup && CanModifyCleanupOption; }
            set
            {
                if (value != useBackupCleanup)
                {
                    useBackupCleanup = value;
                    if (value)
                    {
                        useFullDiffBackupRetention = true;
                        useLogBackupRetention = true;
                    }
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2130, nameof(UseFullDiffBackupRetention), SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2014)]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue(false)]
        public bool UseFullDiffBackupRetention
        {
            // Effective only while UseBackupCleanup is, so it depends on the stored flag, the
            // version check and the media type.
            get { return useFullDiffBackupRetention && UseBackupCleanup; }
            set
            {
                if (value != useFullDiffBackupRetention)
                {
                    useFullDiffBackupRetention = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2140, nameof(FullDiffBackupRetention), SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2015)]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue(28)]
        public int FullDiffBackupRetention
        {
            get { return fullDiffBackupRetention; }
            set
            {
                // A negative value becomes 28 before clamping to 1 to 365: -5 gives 28, 0 gives 1
                // and 400 gives 365.
                if (value < 0) value = 28;
                value = Math.Min(365, Math.Max(1, value));
                if (value != fullDiffBackupRetention)
                {
                    fullDiffBackupRetention = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2150, nameof(UseLogBackupRetention), SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2019)]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue(false)]
        public bool UseLogBackupRetention
        {
            // Effective only while UseBackupCleanup reads true, as with the full/differential
            // retention flag.
            get { return useLogBackupRetention && UseBackupCleanup; }
            set
            {
                if (value != useLogBackupRetention)
                {
                    useLogBackupRetention = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(2160, nameof(LogBackupRetention), SpecificCreate.LiteSpeed)]
        [OrderXmlAttribute(2020)]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue(7)]
        public int LogBackupRetention
        {
            get { return logBackupRetention; }
            set
            {
                // A negative value becomes 7 before clamping to 1 to 365: -1 gives 7, 0 gives 1
                // and 400 gives 365.
                if (value < 0) value = 7;
                value = Math.Min(365, Math.Max(1, value));
                if (value != logBackupRetention)
                {
                    logBackupRetention = value;
                    OnPropertyChanged();
                }
            }
        }

        [Browsable(false)]
        [Bindable(true)]
        public Interfaces.IOlderThanTimeUnits RunFullBackup
        {
            get { return runFullBackup; }
        }

        [Browsable(false)]
        [Bindable(true)]
        public Utils.DaysOfWeekSelector DaysOfWeekSelector
        {
            get { return daysOfWeekSelector; }
        }

        [Browsable(false)]
        [Bindable(true)]
        public bool NotificationEnabled
        {
            // Any option other than DoNotUse counts as enabled, and GetValidate then requires an
            // operator.
            get { return Notification != NotificationOption.DoNotUse; }
        }

        [Browsable(false)]
        [Bindable(true)]
        public bool CheckWarningDaysOfWeek
        {
            // True only for exactly the weekday set; excluding weekdays plus a weekend day, or
            // fewer days, does not trigger it.
            get { return ExcludeDaysOfWeek == DaysOfWeek.Weekdays; }
        }

        [Browsable(false)]
        [Bindable(true)]
        public bool VerifyExistsPriorEnabled
        {
            // Prior-full verification applies only to the SeparateBackup mode.
            get { return BackupSet == SmartDiffBackupSet.SeparateBackup; }
        }
        [Browsable(false)]
        [Bindable(true)]
        public bool CheckAlternateFolderEnabled
        {
            get { return VerifyExistsPriorEnabled && VerifyExistsPrior; }
        }

        [Browsable(false)]
        [Bindable(true)]
        public IList NotificationList
        {
            get { return notificationList; }
        }

        [Browsable(false)]
        [Bindable(true)]
        public IList VerificationList
        {
            get
            {
                // Rebuilt on every read so it follows the current settings: the full and
                // all-backups choices are offered only when the set is not SeparateBackup, or when
                // VerifyExistsPrior is on.
                var retVal = new Utils.Objects.NamedKeyValueList
{
    { PL.ResManager.ResMng.GetString("voDoNotVerify"), VerificationOption.DoNotVerify },
    { PL.ResManager.ResMng.GetString("voVerifyLastOnly"), VerificationOption.Last },
};
                if (BackupSet != SmartDiffBackupSet.SeparateBackup || VerifyExistsPrior)
                {
                    retVal.Add(PL.ResManager.ResMng.GetString("voVerifyFullLast"), VerificationOption.Full);
                    retVal.Add(PL.ResManager.ResMng.GetString("voVerifyAll"), VerificationOption.All);
                }
                return retVal;
            }
        }

        [Browsable(false)]
        [Bindable(true)]
        public IList OperatorList
        {
            get
            {
                // Queries the connection for operators on every read.
                return new Utils.Objects.NamedKeyValueList((IList)TaskConnection.GetOperators())
                    .ToBindingList();
            }
        }

        [Browsable(false)]
        [Bindable(true)]
        public IList DatabaseChangedList
        {
            get
            {
                var list = new List<Utils.Objects.NamedDescription>();
                // The page-change choice is offered only for major version above 8, the same limit
                // that the IsDatabasePagesChanged getter applies.
                if (TaskConnection.ServerMajorVersion > 8)
                {
                    list.Add(new Utils.Objects.NamedDescription(PL.ResManager.ResMng.GetString("sdPageChanged"), true));
                }
                list.Add(new Utils.Objects.NamedDescription(PL.ResManager.ResMng.GetString("sdSizeChanged"), false));
                return new ReadOnlyCollection<Utils.Objects.NamedDescription>(list);
            }
        }

        [Bindable(true)]
        [Browsable(false)]
        public IList BackupSetList
        {
            get { return backupSetList; }
        }
        [Browsable(false)]
        [Bindable(true)]
        public override Utils.Objects.NamedDescription[] DeviceTypeList
        {
            get
            {
                // Always offers the first base device type, and the third only when the version is
                // greater than Version700.
                var retValue = new List<Utils.Objects.NamedDescription>
    {
        BackupTask.deviceTypeList[0],
    };

                if (GreaterThan(ScriptConsts.Version700))
                {
                    retValue.Add(BackupTask.deviceTypeList[2]);
                }

                return retValue.ToArray();
            }
        }

        [Bindable(true)]
        [Browsable(false)]
        public bool ValidLicense
        {
            get
            {
                bool valid = false; 
                // Only the Professional and Enterprise licenses count as valid; every other
                // license value leaves the result false.
                switch (TaskConnection.ServerInfo.LiteSpeedDescription.License)
                {
                    case Utils.Objects.LiteSpeedLicense.Professional:
                    case Utils.Objects.LiteSpeedLicense.Enterprise:
                        valid = true;
                        break;
                }
                return valid;
            }
        }
        [Browsable(false)]
        [Bindable(true)]
        public bool ShowLicenseMessage
        {
            get { return !ValidLicense; }
        }
        [Browsable(false)]
        [Bindable(true)]
        public bool CanModifyEscalation
        {
            get { return GreaterThanEquals(ScriptConsts.Version520); }
        }

        [Bindable(true)]
        [Browsable(false)]
        public bool CanModifyCleanupOption
        {
            // Requires the Version520 check and media that is not TSM; UseBackupCleanup and both
            // retention use flags depend on it.
            get { return GreaterThanEquals(ScriptConsts.Version520) && !IsMediaTSM(); }
        }

        [Bindable(true)]
        [Browsable(false)]
        public override bool CanChangeOLRSpeed
        {
            // Adds the Version650 requirement to the base condition.
            get { return base.CanChangeOLRSpeed && GreaterThanEquals(ScriptConsts.Version650); }
        }
        
        [Browsable(false)]
        [Bindable(true)]
        public override bool CanEnabledCreateSubFolder
        {
            get { return true; }
        }
        
        [Bindable(true)]
        [Browsable(false)]
        public override bool UseTemplateEnabled
        {
            // Adds the Version700 requirement to the base condition.
            get { return GreaterThanEquals(ScriptConsts.Version700) && base.UseTemplateEnabled; }
        }
    }
}
