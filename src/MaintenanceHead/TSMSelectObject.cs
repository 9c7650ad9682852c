/*
 * Lets a user choose TSM backup destinations for a LiteSpeed backup task, holds layout positions
 * grouped by subplan name, and holds a plan's reporting options. TSMSelectObject copies the
 * storage's BackupPath list at construction. It builds candidate paths from FileSpace and
 * Highlevel through CurrentPath, and keeps ObjectPaths consistent when CreateSubFolder flips.
 * SubPlanID and Position are XML-serializable name-keyed items that compare by name, ignoring
 * case. ReportOptions validates the reporting settings and converts them to and from script
 * switches; SetScript reads the same switch names that GetScript writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.TSM;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    #region TSMSelectObject

    /// <summary>
    /// Element that edits the destination path list of one backup task; every path has the form
    /// "filespace\highlevel\" or, in subfolder mode, just "filespace\".
    /// </summary>
    [ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.SelectTSMObjectForm")]
    public class TSMSelectObject : Element
    {
        #region Fields

        /// <summary>
        /// Written into Template in place of the high-level segment whenever CreateSubFolder is on.
        /// </summary>
        private const string database = "%D";
        /// <summary>
        /// Example: FileSpace "FS", Highlevel "HL" and backup file template "T" give "FS\HL\T".
        /// </summary>
        private const string template = "{0}\\{1}\\{2}";

        /// <summary>
        /// Connection, storage and task come from the task passed to the constructor and are
        /// excluded from persistence.
        /// </summary>
        [NonSerialized, NotPersistent]
        private readonly CoreConnection connection;
        [NonSerialized, NotPersistent]
        private readonly TSMCoreClass tsmStorage;
        [NonSerialized, NotPersistent]
        private readonly LiteSpeedBackupTask backupTask;
        /// <summary>
        /// Readonly so that bindings holding this instance keep seeing it; the ObjectPaths setter
        /// replaces its contents instead of the reference.
        /// </summary>
        private readonly ArrayList objectPaths = new ArrayList();
        private string highlevel = string.Empty;
        private string fileSpace = string.Empty;

        #endregion Fields

        #region Costructors & Destructor

        /// <summary>
        /// Assignment order matters: backupTask must be set before tsmStorage is read from it, and
        /// the cast throws if TSMStorage is not a TSMCoreClass. Assigning ObjectPaths copies
        /// BackupPath's items rather than sharing that list.
        /// </summary>
        public TSMSelectObject(LiteSpeedBackupTask backup)
        {
            connection = backup.TaskConnection;
            backupTask = backup;
            tsmStorage = (TSMCoreClass)backupTask.TSMStorage;

            ObjectPaths = tsmStorage.BackupPath;
        }

        #endregion Costructors & Destructor

        #region Properties

        /// <summary>
        /// An exact type test, so a subclass of SmartDiffTask does not count as smart diff.
        /// </summary>
        public bool IsSmartDiff => BackupTask.GetType() == typeof(SmartDiffTask);

        public LiteSpeedBackupTask BackupTask => backupTask;

        public bool CreateSubFolder
        {
            // Reports false for smart diff tasks even when the task flag is set, while the setter
            // compares against the raw task flag.
            get => backupTask.CreateSubFolder && !IsSmartDiff;
            set
            {
                if (backupTask.CreateSubFolder != value)
                {
                    backupTask.CreateSubFolder = value;
                    OnPropertyChanged();

                    // Works on a copy and assigns it back through ObjectPaths, which clears and
                    // refills the shared list and raises a second change notification.
                    var list = new ArrayList(ObjectPaths);
                    // Turning the mode on collapses each path to its file space. Iterating
                    // backwards keeps RemoveAt from shifting entries not yet visited. Example:
                    // ["FS\A\", "FS\B\"] first turns index 1 into "FS\", then removes index 0
                    // because "FS\" already exists at index 1, leaving ["FS\"].
                    if (value)
                        for (var index = list.Count - 1; index >= 0; index--)
                        {
                            var h = list[index].ToString();
                            var s = h.Split('\\')[0] + "\\";
                            // The match must be at a different index, so a path that already
                            // equals its own file space is kept and rewritten unchanged.
                            var i = list.IndexOf(s);
                            if ((i > -1) && (i != index)) list.RemoveAt(index);
                            else list[index] = s;
                        }
                    else
                        for (var index = list.Count - 1; index >= 0; index--)
                        {
                            var h = list[index].ToString();
                            var array = h.Split('\\');
                            // Turning the mode off drops paths with no second segment. Example:
                            // "FS\" splits into ["FS", ""] and is removed, while "FS\HL\" stays.
                            if ((array.Length < 2) || string.IsNullOrEmpty(array[1])) list.RemoveAt(index);
                        }
                    ObjectPaths = list;
                }
            }
        }

        public ArrayList ObjectPaths
        {
            get => objectPaths;
            set
            {
                // Assigning the list's own instance is ignored; otherwise Clear would empty it
                // before AddRange could copy it. Assigning null simply empties the list.
                if (!ReferenceEquals(objectPaths, value))
                {
                    objectPaths.Clear();
                    if (!ReferenceEquals(value, null)) objectPaths.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        public string Highlevel
        {
            get => highlevel;
            set
            {
                value = TSMCoreClass.IsNullOrEmpty(value);
                // Compared with current-culture ignore-case, so a change of letter case alone
                // neither stores the value nor notifies.
                if (string.Compare(highlevel, value, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    highlevel = value;
                    OnPropertyChanged();
                }
            }
        }

        public string FileSpace
        {
            get => fileSpace;
            set
            {
                // Same normalisation and case-insensitive comparison as Highlevel.
                value = TSMCoreClass.IsNullOrEmpty(value);
                if (string.Compare(fileSpace, value, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    fileSpace = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true), Browsable(false)]
        public string CurrentPath
        {
            // Example: FileSpace "FS" and Highlevel "HL" give "FS\HL\". In subfolder mode, or with
            // no high level, the result is "FS\". An empty file space gives "" whatever the high
            // level is.
            get => !string.IsNullOrEmpty(fileSpace) ? fileSpace + "\\" + (string.IsNullOrEmpty(highlevel) || CreateSubFolder ? "" : highlevel + "\\") : string.Empty;
            set
            {
                // Split always returns at least one element, so list[0] is safe. With "FS\HL\" the
                // trailing empty element is ignored, and the high level is cleared in subfolder
                // mode.
                var text = value ?? string.Empty;
                var list = text.Split('\\');
                FileSpace = list[0];
                if (list.Length > 1 && !CreateSubFolder)
                    Highlevel = list[1];
                else
                    Highlevel = string.Empty;
            }
        }

        /// <summary>
        /// Smart diff tasks use only the file space; other tasks use the three-part template.
        /// </summary>
        [Browsable(false), Bindable(true)]
        public string Template => IsSmartDiff ? FileSpace : string.Format(template, FileSpace, CreateSubFolder ? database : Highlevel, backupTask.BackupFileTemplate);

        public IList FileSpaceList
        {
            get
            {
                var bDevices = new NamedKeyValueList();
                // Returns an empty binding list when there is no TSM storage; otherwise the file
                // spaces come from the connection's query helper.
                if (!ReferenceEquals(tsmStorage, null)) bDevices.Assing(connection.QueryHelper.GetTSMFileSpaces(tsmStorage));
                return bDevices.ToBindingList();
            }
        }

        public IList HighlevelList
        {
            get
            {
                var lst = new List<string>();
                // Queried only once a file space is chosen. Leading and trailing backslashes are
                // trimmed before de-duplication, and the de-duplication is case-sensitive.
                if (tsmStorage != null && !string.IsNullOrEmpty(fileSpace))
                    foreach (ITSMBackup backup in connection.QueryHelper.GetTSMContent(tsmStorage, fileSpace))
                    {
                        var high = backup.HighLevel.TrimStart('\\').TrimEnd('\\');
                        if (!lst.Contains(high)) lst.Add(high);
                    }
                return new NamedKeyValueList(lst).ToBindingList();
            }
        }

        [Bindable(true), Browsable(false)]
        public bool CanAppend
        {
            get
            {
                // Needs a non-empty path not already in the list (ArrayList.Contains uses string
                // equality, so case matters). Outside smart diff a high level is also required
                // unless subfolder mode is on.
                var result = !string.IsNullOrEmpty(CurrentPath) && !objectPaths.Contains(CurrentPath);
                if (result && !IsSmartDiff)
                    result = CreateSubFolder || !CreateSubFolder && !string.IsNullOrEmpty(Highlevel);
                return result;
            }
        }

        [Browsable(false), Bindable(true)]
        public bool CanModifyHighLevel => !CreateSubFolder;

        [Bindable(true), Browsable(false)]
        public bool CanModifyTemplate => !IsSmartDiff;

        #endregion Properties

        #region Public

        /// <summary>
        /// Does nothing when CanAppend is false, so callers may call it without checking first.
        /// </summary>
        public void AppendItem()
        {
            if (CanAppend)
            {
                objectPaths.Add(CurrentPath);
                OnPropertyChanged("ObjectPaths");
            }
        }

        /// <summary>
        /// Removes only the first equal entry and raises no notification when nothing matches.
        /// </summary>
        public void RemoveItem(string backupTo)
        {
            if (objectPaths.Contains(backupTo))
            {
                objectPaths.Remove(backupTo);
                OnPropertyChanged("ObjectPaths");
            }
        }

        #endregion Public

        #region Protected

        protected override bool GetValidate()
        {
            // A smart diff task is valid with no paths; any other task needs at least one.
            return base.GetValidate() && (IsSmartDiff || objectPaths.Count > 0);
        }
        #endregion Protected
    }

    #endregion TSMSelectObject

    #region QuestPlanInfoLocation

    /// <summary>
    /// The list is exposed directly and is never replaced, so callers fill it in place.
    /// </summary>
    [Serializable]
    public class QuestPlanInfoLocation
    {
        #region Fields

        private readonly List<SubPlanID> subPlanIDs = new List<SubPlanID>();

        #endregion Fields

        public QuestPlanInfoLocation()
        {
        }

        #region Properties

        public List<SubPlanID> SubPlanIDs => subPlanIDs;

        #endregion Properties
    }

    #endregion QuestPlanInfoLocation

    #region SubPlanID

    /// <summary>
    /// Identified by Name: Equals and CompareTo ignore case under the current culture.
    /// </summary>
    [Serializable]
    public class SubPlanID : IComparable
    {
        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances; it still initialises
        /// TaskPositions.
        /// </summary>
        public SubPlanID()
            : this(string.Empty)
        {
        }

        public SubPlanID(string name)
        {
            TaskPositions = new List<Position>();
            Name = name;
        }

        #region Properties

        [XmlElement("ID")]
        public string Name { get; set; }

        [XmlElement("Positions")]
        public List<Position> TaskPositions { get; set; }

        #endregion Properties

        #region Public overridden

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        #endregion Public overridden

        #region Public

        public int CompareTo(object obj)
        {
            var sp = obj as SubPlanID;
            // A null or non-SubPlanID argument yields -1, so Equals returns false for it.
            return sp != null ? string.Compare(Name, sp.Name, StringComparison.CurrentCultureIgnoreCase) : -1;
        }

        #endregion Public
    }

    #endregion SubPlanID

    #region Position

    /// <summary>
    /// A named rectangle serialized as elements "ID" and "Position"; the constructors default to an
    /// empty name and Rectangle.Empty.
    /// </summary>
    [Serializable]
    public class Position : IComparable
    {
        public Position()
            : this(string.Empty, Rectangle.Empty)
        {
        }

        public Position(string name)
            : this(name, Rectangle.Empty)
        {
        }

        public Position(string name, Rectangle rect)
        {
            Name = name;
            Value = rect;
        }

        #region Properties

        [XmlElement("ID")]
        public string Name { get; set; }

        [XmlElement("Position")]
        public Rectangle Value { get; set; }

        #endregion Properties

        #region Public overridden

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        #endregion Public overridden

        #region Public

        public int CompareTo(object obj)
        {
            var sp = obj as Position;
            // The boolean overload ignores case with current culture, matching SubPlanID's
            // comparison.
            return sp != null ? string.Compare(Name, sp.Name, true) : -1;
        }

        #endregion Public
    }

    #endregion Position

    #region ReportOptions

    /// <summary>
    /// Reporting settings of a maintenance plan. It accepts only ReportingFile children, validates
    /// the combinations the UI allows, and converts to and from script switches.
    /// </summary>
    [Serializable]
    [ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.ReportingFormEditUI")]
    [ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ReportingCtrl")]
    public class ReportOptions : ElementMapping
    {
        #region Fields

        private bool logExtendedInfo;
        private bool logRemote;
        private bool sendEmail;
        private ReportingFile textFile;
        private ReportingFile htmlFile;
        private LoggingType loggingEngine;
        private string agentOperator = string.Empty;
        /// <summary>
        /// Defaults to true; AppendToFile is stored as its inverse rather than separately.
        /// </summary>
        private bool createNewFile = true;
        private string remoteConnectionName = string.Empty;
        private string reportFile = string.Empty;
        private bool liteSpeedEnabled = true;

        #endregion Fields

        public ReportOptions()
        {
        }

        /// <summary>
        /// Writes nothing for a disabled or unnamed file. Otherwise it appends the rpt switch with
        /// the quoted full name built from the folder, report name and extension, then the delete
        /// switch with type and period if deletion is on.
        /// </summary>
        private static void SaveReportScript(string rpt, string delRpt, string repName, ReportingFile rf, System.Text.StringBuilder sb)
        {
            if (rf.Enabled && !string.IsNullOrEmpty(rf.FileName))
            {
                ScriptConsts.AppendFormat01(sb, rpt, ScriptConsts.DoubleQuotedStr(ScriptConsts.MakeFullFileName(rf.FileName, repName, rf.Extension)));
                if (rf.DeleteEnabled)
                    ScriptConsts.AppendFormat01(sb, delRpt, ScriptParser.WriteTypeAndPeriod(rf));
            }
        }

        /// <summary>
        /// The switch value is reduced by FileDirectory before storing. The file is enabled when a
        /// name was read, and the presence of the delete switch also forces it enabled. Only the
        /// first parameter of that switch is read, and only when Params is not null.
        /// </summary>
        private static void LoadReportScript(string rpt, string delRpt, ReportingFile rf, ScriptParser parser)
        {
            rf.FileName = ScriptConsts.FileDirectory(parser.ReadString(rpt));
            rf.Enabled = !string.IsNullOrEmpty(rf.FileName);
            rf.DeleteEnabled = parser.Contains(delRpt);
            if (rf.DeleteEnabled)
            {
                rf.Enabled = true;
                var p = parser.Params(delRpt);
                if (p != null) ScriptParser.ReadTypeAndPeriod(p[0], rf);
            }
        }

        /// <summary>
        /// textFile and htmlFile are null until this runs, and most properties below dereference
        /// them.
        /// </summary>
        protected override void OnAfterConstruction()
        {
            textFile = new ReportingFile(".txt")
            {
                Parent = this,
                DeleteEnabled = false
            };
            htmlFile = new ReportingFile(".html")
            {
                Parent = this,
                DeleteEnabled = false
            };
            base.OnAfterConstruction();
        }

        protected override bool OnAppendChild(Element child)
        {
            // Exact type test: only ReportingFile children, not subclasses, are accepted.
            return child.GetType() == typeof(ReportingFile);
        }

        protected override bool GetValidate()
        {
            // Example: SendEmail with an empty AgentOperator is invalid. In simple mode,
            // generating needs ReportPath and appending needs ReportFile. In advanced mode, each
            // enabled file needs a file name.
            var result = base.GetValidate();

            if (result && SendEmail)
                result = !string.IsNullOrEmpty(AgentOperator);

            if (result)
            {
                if (!AdvancedReporting)
                {
                    if (EnabledGenerateItem)
                        result = !string.IsNullOrEmpty(ReportPath);
                    else if (EnabledAppendItem)
                        result = !string.IsNullOrEmpty(ReportFile);
                }
                else
                {
                    if (result && TextFile.Enabled)
                        result = !string.IsNullOrEmpty(TextFile.FileName);
                    if (result && HtmlFile.Enabled)
                        result = !string.IsNullOrEmpty(HtmlFile.FileName);
                }
            }

            return result;
        }
        #region Properties

        /// <summary>
        /// The cast throws if Parent is another type, and it yields null with no parent; several
        /// properties below dereference Plan without a check.
        /// </summary>
        public CoreMaintenancePlan Plan => (CoreMaintenancePlan)Parent;

        [DisplayNameRes(7, "Agent &operator")]
        [OrderXmlAttribute]
        public string AgentOperator
        {
            get => agentOperator;
            set
            {
                if (string.Compare(agentOperator, value, true) != 0)
                {
                    agentOperator = value;
                    OnPropertyChanged();
                }
            }
        }

        [DisplayNameRes(2, "Create a new &file")]
        [OrderXmlAttribute]
        public bool CreateNewFile
        {
            get => createNewFile;
            set
            {
                if (createNewFile != value)
                {
                    createNewFile = value;
                    OnPropertyChanged();
                }
            }
        }

        [DisplayNameRes(1, "Create a &text file report"), OrderXmlAttribute]
        public bool GenerateTextFileReport
        {
            get => textFile.Enabled;
            set => textFile.Enabled = value;
        }

        [OrderXmlAttribute, DisplayNameRes(8, "Log e&xtended information")]
        public bool LogExtendedInfo
        {
            get => logExtendedInfo;
            set
            {
                if (logExtendedInfo != value)
                {
                    logExtendedInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        [OrderXmlAttribute, DisplayNameRes(9, "Log to &remote server")]
        public bool LogRemote
        {
            get => logRemote;
            set
            {
                if (logRemote != value)
                {
                    logRemote = value;
                    OnPropertyChanged();
                }
            }
        }

        [TypeConverter(typeof(ConnectionTypeConverter))]
        [OrderXmlAttribute, DisplayNameRes(10, "Connection")]
        public string RemoteConnectionName
        {
            get
            {
                var result = remoteConnectionName;
                // An unset value falls back to the plan's local server connection name, so with a
                // plan present the getter does not return an empty stored value.
                if (string.IsNullOrEmpty(result) && Plan != null)
                    result = Plan.LocalServerConnectionName;
                return result;
            }
            set
            {
                if (string.Compare(remoteConnectionName, value, true) != 0)
                {
                    remoteConnectionName = value;
                    OnPropertyChanged();
                }
            }
        }

        [DisplayNameRes(3, "&Folder")]
        public string ReportPath
        {
            // The folder is stored as the text file's FileName, so ReportPath and
            // TextFile.FileName are one value.
            get => textFile.FileName;
            set => textFile.FileName = value;
        }

        [DisplayNameRes(6, "Send report to an &email recipient"), OrderXmlAttribute]
        public bool SendEmail
        {
            get => sendEmail;
            set
            {
                if (sendEmail != value)
                {
                    sendEmail = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true), OrderXmlAttribute, DisplayNameRes(5, "File& name")]
        public string ReportFile
        {
            get => reportFile;
            set
            {
                if (string.Compare(reportFile, value, true) != 0)
                {
                    reportFile = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true), OrderXmlAttribute]
        public LoggingType LoggingEngine
        {
            get => loggingEngine;
            set
            {
                if (loggingEngine != value)
                {
                    loggingEngine = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true), OrderXmlAttribute]
        public bool LiteSpeedEnabled
        {
            // True only if the stored flag is set, the plan extends the engine, and the local
            // engine version is not below Version500.
            get => liteSpeedEnabled &&  ExtendEngine && !(Plan.LocalServerConnection.Engine.CompareTo(ScriptConsts.Version500) < 0);
            set
            {
                if (liteSpeedEnabled != value)
                {
                    liteSpeedEnabled = value;
                    // Enabling LiteSpeed also switches back to creating a new file.
                    if (value) CreateNewFile = true;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true)]
        public bool AdvancedReporting => (LiteSpeedEnabled && Plan.LocalServerConnection.Engine.CompareTo(ScriptConsts.Version600) > 0) ||
                                         Plan.CreateOldStyle;
        [Bindable(true)]
        public bool ExtendEngine => Plan.ExtendEngine;

        [Bindable(true), OrderXmlAttribute]
        public ReportingFile TextFile => textFile;

        [Bindable(true), OrderXmlAttribute]
        public ReportingFile HtmlFile => htmlFile;

        [Bindable(true)]
        public bool WriteHistory
        {
            // Always true; the setter discards assigned values, and GetScript always emits
            // -WriteHistory.
            get => true;
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        [DisplayNameRes(4, "&Append to file"), Bindable(true), Browsable(true)]
        public bool AppendToFile
        {
            get => !CreateNewFile;
            set => CreateNewFile = !value;
        }

        [Bindable(true), Browsable(false)]
        public bool EnabledGenerateItem => CreateNewFile && (textFile.Enabled || htmlFile.Enabled);

        [Bindable(true), Browsable(false)]
        public bool EnabledAppendItem => AppendToFile && GenerateTextFileReport;

        [Bindable(true), Browsable(false)]
        public bool CanEnabledExtendedInfo => !Plan.CreateOldStyle;

        [Bindable(true), Browsable(false)]
        public bool CanGenerateHtmlFile => LiteSpeedEnabled && EnabledGenerateItem;

        [Bindable(true), Browsable(false)]
        public Operator[] OperatorList => Plan.LocalServerConnection.GetOperators().ToArray();

        public virtual bool VisibleLiteSpeed => !Plan.CreateOldStyle && !(Plan.LocalServerConnection.Engine.CompareTo(ScriptConsts.Version600) < 0);

        [Bindable(true), Browsable(false)]
        public bool IsLoggingEngineEnabled => LiteSpeedEnabled && !(Plan.LocalServerConnection.Engine.CompareTo(ScriptConsts.Version610) < 0);

        [Browsable(false)]
        public NamedDescription[] LoggingTypeList => LiteSpeedBackupTask.LoggingTypeEngineList;


        [Bindable(true), Browsable(false)]
        public virtual bool UseTemplateEnabled => LiteSpeedEnabled && !(Plan.LocalServerConnection.Engine.CompareTo(ScriptConsts.Version650) < 0);
        #endregion Properties

        #region Public overridden

        public override string ToString()
        {
            // Joins display names of the active options with ", ", for example the create-new-file
            // or append label, then email and remote logging; returns "" when none apply.
            var str = new System.Text.StringBuilder();
            if (GenerateTextFileReport)
                str.Append(CreateNewFile ? PropertyDisplayName("CreateNewFile") : PropertyDisplayName("AppendToFile"));
            if (SendEmail)
            {
                if (str.Length > 0) str.Append(", ");
                str.Append(PropertyDisplayName("SendEmail"));
            }
            if (LogRemote)
            {
                if (str.Length > 0) str.Append(", ");
                str.Append(PropertyDisplayName("LogRemote"));
            }
            return str.ToString();
        }
        #endregion Public overridden

        #region Internal

        internal void SetScript(string key, ScriptParser parser)
        {
            // BeginInit and EndInit bracket the property assignments, and the finally block
            // ensures EndInit runs even if parsing throws.
            BeginInit();
            try
            {
                LoadReportScript("-Rpt", "-DelTxtRpt", TextFile, parser);
                LoadReportScript("-HtmlRpt", "-DelHtmlRpt", HtmlFile, parser);

                AgentOperator = parser.ReadString("-To");
                // Email sending is not read from the script; it is inferred from a non-empty
                // operator.
                SendEmail = !string.IsNullOrEmpty(AgentOperator);
                LoggingEngine = (LoggingType)parser.ReadInteger("-LogEngine");
            }
            finally
            {
                EndInit();
            }
        }

        internal void GetScript(CoreMaintenanceSubplan sp, System.Text.StringBuilder sb)
        {
            // A null subplan gives "Reporting" as the report name used in the file names.
            var extendName = sp != null ? sp.ExtendName : "Reporting";
            SaveReportScript("-Rpt", "-DelTxtRpt", extendName, textFile, sb);
            SaveReportScript("-HtmlRpt", "-DelHtmlRpt", extendName, htmlFile, sb);
            if (SendEmail && !string.IsNullOrEmpty(AgentOperator))
                ScriptConsts.AppendFormat01(sb, "-To", ScriptConsts.DoubleQuotedStr(ScriptConsts.EscapeString(AgentOperator)));
            sb.AppendFormat("{0} ", "-WriteHistory");

            // -LogEngine is written only when LiteSpeedEnabled holds, which also depends on the
            // plan and engine version.
            if (LiteSpeedEnabled)
            {
                ScriptConsts.AppendFormat01(sb, "-LogEngine", (int) LoggingEngine);                
            }
        }

        #endregion Internal
    }

    #endregion ReportOptions
}
