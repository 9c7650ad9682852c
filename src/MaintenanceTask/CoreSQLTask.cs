/*
 * Holds a SQL task's settings and writes them to and reads them from a DTS "SQLTask" XML document.
 * Properties marked with DtsObjectData or DtsObjectArray are found by reflection and mapped to
 * attributes or list elements in the SQLTask namespace. The task finds its plan through
 * Parent.Parent and finds its connection by name through that plan. It also builds the
 * assembly-qualified class name used to create the task, choosing the LiteSpeed or native class.
 * SQLTaskAbstract keeps its connection in its own property instead of looking it up, and starts
 * with LiteSpeed off.
 */
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.MaintenancePlan;

using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Utils;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
    [Serializable]
    public class CoreSQLTask : ElementCollection
    {
        /// <summary>
        /// Cache from SpecificCreate (Native, LiteSpeed) to the class name in the type's
        /// DatabaseMaintenanceClass attributes, filled once by GetTypeList.
        /// </summary>
        private Dictionary<SpecificCreate, string> listClass;
        /// <summary>
        /// An empty value means "use the plan's local server connection"; the TaskConnectionName
        /// setter stores an empty string when given that connection's name.
        /// </summary>
        private string taskConnectionName;

        protected string MsSqlTaskAssembly {
            get {
                string result = "9.0.242.0";
                var connection = TaskConnection;
                if (!ReferenceEquals(connection, null) && connection.ServerMajorVersion > 9) {
                    var ver = new Version(TaskConnection.ServerVersion);
                    result = new Version(ver.Major, 0, 0, 0).ToString();
                }
                return result;
            }
        }

        private bool extendedLogging = true;
        private bool liteSpeedEnabled = true;

        /// <summary>
        /// The empty connection name makes the task use the plan's local server connection; the
        /// statement defaults to an empty direct-input text with no result set.
        /// </summary>
        public CoreSQLTask(Type childType) : base(childType)
        {
            taskConnectionName = "";
                BypassPrepare = true;
            SqlStatementSourceType = SqlStatementSourceType.DirectInput;
            SqlStatementSource = "";
            ResultSetType = ResultSetType.ResultSetType_None;
        }

        /// <summary>
        /// Hook run by the TaskConnectionName setter when the name really changes while
        /// IsInitialize is false; it does nothing here.
        /// </summary>
        protected virtual void ChengedConnection()
        {            
        }


        /// <summary>
        /// EndInit runs even if loading throws, but IsNew and IsChanged are cleared only when
        /// loading succeeds.
        /// </summary>
        public void LoadFromDtsXML(XmlElement element)
        {
            BeginInit();
            try {
                OnLoadFromDtsXML(element);
            }
            finally {
                EndInit();
            }
            IsNew = false;
            IsChanged = false;
        }

        /// <summary>
        /// Сохраняем данные в описание задачи
        /// </summary>
        /// <param name="doc"></param>
        public void SaveToDtsXML(XmlDocument doc)
        {
            BeginInit();
            try {
                OnSaveToDtsXML(doc);
            }
            finally {
                EndInit();
            }

            IsNew = false;
			IsChanged = false;
        }

        /// <summary>
        /// Clears the list, then adds the value of attribute nodeItem from each SQLTask:nodeList
        /// child element; elements without it are skipped, and a null list is left untouched.
        /// </summary>
        private static void LoadList(IList list, XmlNode element, string nodeList, string nodeItem, XmlNamespaceManager manager)
        {
            if (list != null)
            {
                list.Clear();
                // The "SQLTask" prefix must already be registered in manager; OnLoadFromDtsXML
                // registers it before calling this.
                XmlNodeList nodes = element.SelectNodes("SQLTask:" + nodeList, manager);
                if (nodes != null)
                    foreach (XmlElement node in nodes)
                    {
                        XmlNode n = node.Attributes.GetNamedItem(nodeItem, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                        if (n != null)
                            list.Add(n.Value);
                    }
            }
        }

        /// <summary>
        /// Appends one element per item under the document root, each with a single attribute set
        /// from the item's ToString(); nothing is written when the document has no root.
        /// </summary>
        private static void SaveList(IList list, XmlDocument doc, string nodeList, string nodeItem)
        {
            XmlElement root = doc.DocumentElement;
            if (root != null)
            {
                foreach (object s in list)
                {
                    XmlElement element = doc.CreateElement("SQLTask", nodeList, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                    root.AppendChild(element);
                    XmlAttribute attribute = doc.CreateAttribute("SQLTask", nodeItem, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                    attribute.Value = s.ToString();
                    element.Attributes.Append(attribute);
                }
            }
        }

        /// <summary>
        /// Reads in three passes: the connection ID translated to a name, then the scalar
        /// attributes, then the ArrayList properties; a null element loads nothing.
        /// </summary>
        protected virtual void OnLoadFromDtsXML(XmlElement element)
        {
            if (element == null)
                return;
            // The Connection attribute holds a connection ID, not a name; it is matched against
            // the plan's ConnectionList, and an unknown ID leaves TaskConnectionName as it was.
            XmlNode connection = element.Attributes.GetNamedItem("Connection", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
            if (connection != null)
            {
                CoreMaintenancePlan maintenancePlan = Plan;
                string connectionId = connection.Value;
                foreach (CoreConnection core in maintenancePlan.ConnectionList)
                    if (core.ID.Equals(connectionId))
                    {
                        TaskConnectionName = core.Name;
                        break;
                    }
            }
            Type typeClass = GetType();
            // Each settable DtsObjectData property gets its attribute node, which is null when the
            // attribute is absent; the node is handed to the property setter as it is.
            foreach (DynamicProp prop in typeClass.GetPropertyCache<DtsObjectDataAttribute>())
            {
                var attr = prop.Attribute as DtsObjectDataAttribute;
                if (prop.Core.Set != null && attr != null)
                {
                    XmlNode node = element.Attributes.GetNamedItem(attr.AttributeName, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                    DtsObjectDataPropertySetter.Instance.Get(this, prop.Core, node);
                }
            }
            var manager = new XmlNamespaceManager(element.OwnerDocument.NameTable);
            manager.AddNamespace("SQLTask", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
            // Only ArrayList-typed properties are loaded, and each one is replaced with a new
            // list.
            foreach (DynamicProp prop in typeClass.GetPropertyCache<DtsObjectArrayAttribute>())
            {
                var attr = prop.Attribute as DtsObjectArrayAttribute;
                if (prop.Core.Set != null && attr != null && prop.Core.InfoType == typeof (ArrayList))
                {
                    var list = new ArrayList(); 
                    LoadList(list, element, attr.AttributeList, attr.AttributeName, manager);
                    prop.Core.Set(this, list);
                }
            }
        }

        /// <summary>
        /// Creates the namespaced attribute, lets the setter fill its value from the property in
        /// core, and then attaches it to node.
        /// </summary>
        internal void SetXmlAttribute(IPropertySetter setter, XmlNode node, string key, DynamicInfo core)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute("SQLTask", key, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
            setter.Set(this, core, attribute);
            node.Attributes.Append(attribute);
        }

        /// <summary>
        /// Creates a SqlTaskData root if the document is empty, then writes the connection ID
        /// (empty when no connection resolves), the scalar attributes and the list elements.
        /// </summary>
        protected virtual void OnSaveToDtsXML(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                root = doc.CreateElement("SQLTask", "SqlTaskData", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                doc.AppendChild(root);
            }

            CoreConnection connection = TaskConnection;
            XmlAttribute connectionIdAttribute = doc.CreateAttribute("SQLTask", "Connection", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
            connectionIdAttribute.Value = connection != null ? connection.ID : "";
            root.Attributes.Append(connectionIdAttribute);

            // Read once for both loops; when it is false, properties marked
            // SpecificCreate.LiteSpeed are left out.
            bool liteSpeedEnabled = LiteSpeedEnabled;

            IPropertySetter setter = DtsObjectDataPropertySetter.Instance;
            foreach (DynamicProp prop in GetType().GetPropertyCache<DtsObjectDataAttribute>())
            {
                var attr = prop.Attribute as DtsObjectDataAttribute;
                if (prop.Core.Get != null && attr != null)
                {
                    if (!liteSpeedEnabled && (attr.Specific == SpecificCreate.LiteSpeed))
                        continue;
                    // A property is written when it is marked AllVersion or when its Version is
                    // not above ServerVersion, the connection's major version cast to SQLVersion.
                    if ((attr.Version == SQLVersion.AllVersion) || (attr.Version <= ServerVersion))
                        SetXmlAttribute(setter, root, attr.AttributeName, prop.Core);
                }
            }
            foreach (DynamicProp prop in GetType().GetPropertyCache<DtsObjectArrayAttribute>())
            {
                var attr = prop.Attribute as DtsObjectArrayAttribute;
                if (prop.Core.Get != null && attr != null && prop.Core.InfoType == typeof (ArrayList))
                {
                    if (!liteSpeedEnabled && (attr.Specific == SpecificCreate.LiteSpeed))
                        continue;
                    if ((attr.Version == SQLVersion.AllVersion) || (attr.Version <= ServerVersion))
                    {
                        // A null list value writes no elements.
                        var value = prop.Core.Get(this);
                        if (value != null)
                            SaveList((IList)value, doc, attr.AttributeList, attr.AttributeName);
                    }
                }
            }

        }

        /// <summary>
        /// Double-checked lazy init under a lock on this instance. A plain BackupTask, which carries
        /// no DatabaseMaintenanceClass attribute, takes those of LiteSpeedBackupTask.
        /// </summary>
        protected Dictionary<SpecificCreate, string> GetTypeList()
        {
            // Checked again inside the lock so that only one caller builds the dictionary.
            if (ReferenceEquals(listClass, null))
            {
                lock (this)
                {
                    if (ReferenceEquals(listClass, null))
                    {
                        listClass = new Dictionary<SpecificCreate, string>(2);
                        var attributes = (DatabaseMaintenanceClassAttribute[]) Attribute.GetCustomAttributes(GetType(), typeof (DatabaseMaintenanceClassAttribute), false);
                        if (attributes.Length == 0 && this is BackupTask)
                            attributes = (DatabaseMaintenanceClassAttribute[]) Attribute.GetCustomAttributes(typeof (LiteSpeedBackupTask), typeof (DatabaseMaintenanceClassAttribute), false);
                        // With two attributes, the first one is Native when its Order is 0;
                        // otherwise the second one is Native and the first is LiteSpeed.
                        if (attributes.Length > 1)
                        {
                            bool differentOrder = attributes[0].Order == 0;
                            listClass[SpecificCreate.Native] = differentOrder ? attributes[0].Field : attributes[1].Field;
                            listClass[SpecificCreate.LiteSpeed] = differentOrder ? attributes[1].Field : attributes[0].Field;
                        }
                        else
                        {
                            // With a single attribute, both keys give the same class, so the
                            // LiteSpeed flag changes only the assembly part of
                            // CreationMaintenanceClass.
                            listClass[SpecificCreate.Native] = attributes[0].Field;
                            listClass[SpecificCreate.LiteSpeed] = attributes[0].Field;
                        }

                    }
                }
            }
            return listClass;
        }

        /// <summary>
        /// Сравнивает версию 
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private int CompareEngineVersion(Version version)
        {
            CoreConnection connection = TaskConnection;
            return ReferenceEquals(connection, null) ? -1 : connection.Engine.CompareTo(version);
        }

        public bool LessThan(Version version)
        {
            return CompareEngineVersion(version) < 0;
        }

        public bool LessThanEquals(Version version)
        {
            return CompareEngineVersion(version) <= 0;
        }

        public bool GreaterThan(Version version)
        {
            return CompareEngineVersion(version) > 0;
        }

        public bool GreaterThanEquals(Version version)
        {
            return CompareEngineVersion(version) >= 0;
        }
        /// <summary>
        /// Включить ли LiteSpeed в обоснанное
        /// </summary>
        public virtual bool LiteSpeedEnabled
        {
            get { return liteSpeedEnabled; }
            set
            {
                // OnPropertyChanged is raised only when the value actually changes.
                if (liteSpeedEnabled != value)
                {
                    liteSpeedEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Picks the class for the current LiteSpeed flag and appends an assembly part: the Quest
        /// format with the local server version for LiteSpeed, or the Microsoft format with
        /// MsSqlTaskAssembly for native.
        /// </summary>
        public virtual string CreationMaintenanceClass()
        {
            const string FormatClass = ", Quest.MaintenancePlan.Tasks.{0}, Version=5.1.0.{0}, Culture=neutral, PublicKeyToken=c862883b2ae69822";
            const string FormatClassMsSql = ", Microsoft.SqlServer.MaintenancePlanTasks, Version={0}, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

            var lists = GetTypeList();
            bool liteSpeedEnabled = LiteSpeedEnabled;
            // Without a Parent, the version comes from TaskConnection; otherwise it comes from the
            // plan's local server connection.
            var sqlVersion = (Parent == null) ? TaskConnection.LocalServerVersion : ((CoreMaintenancePlan) Parent.Parent).LocalServerConnection.LocalServerVersion;
            string taskClass = liteSpeedEnabled ? lists[SpecificCreate.LiteSpeed] : lists[SpecificCreate.Native];
            if (liteSpeedEnabled)
                return taskClass + String.Format(FormatClass, (int) sqlVersion);
            return taskClass + String.Format(FormatClassMsSql, MsSqlTaskAssembly);
        }

        /// <summary>
        /// Имя соединения которое используется 
        /// </summary>
        [Bindable(true)]
        [OrderXmlAttribute(11)]
        public string TaskConnectionName
        {
            // An empty stored name falls back to the plan's LocalServerConnectionName; without a
            // plan the empty name is returned.
            get
            {
                string result = taskConnectionName;
                if (string.IsNullOrEmpty(result))
                {
                    CoreMaintenancePlan maintenancePlan = Plan;
                    if (maintenancePlan != null)
                        result = maintenancePlan.LocalServerConnectionName;
                }
                return result;
            }
            set
            {
                // Nothing happens without a plan. A null value becomes empty, and a name equal to
                // LocalServerConnectionName (compared case-sensitively) is stored as empty, so
                // setting "Local" when the local connection is "Local" stores "".
                var maintenancePlan = Plan;
                if (!ReferenceEquals(maintenancePlan,null))
                {
                    value = value ?? String.Empty;
                    if (String.Compare(maintenancePlan.LocalServerConnectionName, value, false) == 0)
                        value = String.Empty;
                    if (String.Compare(taskConnectionName, value, false) != 0)
                    {
                        taskConnectionName = value;
                        // While IsInitialize is true, ChengedConnection is skipped, but the change
                        // notification is still raised.
                        if (!IsInitialize)
                            ChengedConnection();
                        OnPropertyChanged();
                    }
                }
                
            }
        }

        [DtsObjectData(100, @"TimeOut")]
        public virtual uint TimeOut { get; set; }

        [DtsObjectData(110, @"IsStoredProc")]
        public bool IsStoredProc { get; set; }

        [DtsObjectData(120, @"BypassPrepare")]
        public bool BypassPrepare { get; set; }

        /// <summary>
        /// Определяет метод ввода запроса задачи
        /// </summary>
        [DtsObjectData(130, @"SqlStmtSourceType")]
        public SqlStatementSourceType SqlStatementSourceType { get; set; }

        [DtsObjectData(140, @"SqlStatementSource")]
        public virtual string SqlStatementSource { get; set; }

        [DtsObjectData(150, @"ResultType")]
        public ResultSetType ResultSetType { get; set; }

        /// <summary>
        /// Written as the ServerVersion attribute; reading it needs a resolved TaskConnection.
        /// </summary>
        [DtsObjectData(160, @"ServerVersion")]
        protected int DtsServerVersion { get { return TaskConnection.ServerMajorVersion; } }

        /// <summary>
        /// Used by OnSaveToDtsXML to filter out properties marked for a higher SQLVersion.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        protected SQLVersion ServerVersion { get { return (SQLVersion) TaskConnection.ServerMajorVersion; } }

        [DtsObjectData(170, @"ExtendedLogging")]
        [DefaultValue(false)]
        [Bindable(true)]
        public virtual bool ExtendedLogging
        {
            get { return extendedLogging; }
            set
            {
                if (extendedLogging != value)
                {
                    extendedLogging = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectData(180, @"LocalConnectionForLogging")]
        public virtual string LocalConnectionForLogging
        {
            get
            {
                // Uses the plan's local connection name; without a plan it falls back to
                // TaskConnectionName.
                CoreMaintenancePlan maintenancePlan = Plan;
                return ReferenceEquals(maintenancePlan, null) ? TaskConnectionName : maintenancePlan.LocalServerConnectionName;
            }
        }

        [DtsObjectData(190, @"TaskName")]
        [Bindable(true)]
        [OrderXmlAttribute(10)]
        public string TaskName
        {
            // Stored as Name, whose accessors pass the value through ScriptConsts.ValidateName.
            get { return Name; }
            set
            {
                Name = value;
            }
        }

        [DtsObjectData(350, @"LiteSpeedCreateVersion", SpecificCreate.LiteSpeed)]
        [Bindable(true)]
        [DefaultValue("")]
        public string CreateVersion
        {
            get
            {
                // Reports the LiteSpeed engine version of the connection, or EmptyEngineVersion
                // when there is no connection or the version string is empty.
                string result = VersionTaskAttribute.EmptyEngineVersion.ToString();
                CoreConnection connection = TaskConnection;
                if (connection != null)
                {
                    string ver = connection.ServerInfo.LiteSpeedDescription.EngineVersion.ToString();
                    if (!string.IsNullOrEmpty(ver))
                        result = ver;
                }
                return result;
            }
            set
            {
                string ver = value ?? string.Empty;
                ReadVersion = new Version(string.IsNullOrEmpty(ver) ? "0.0.0.0" : ver);
            }
        }

        /// <summary>
        /// Version read back from the task XML, kept apart from the connection-based CreateVersion.
        /// </summary>
        [Browsable(false)]
        public Version ReadVersion { get; private set; }

        public override bool IgnoreCase
        {
            get
            {
                CoreConnection connection = TaskConnection;
                // With a connection, this follows the server's case sensitivity.
                return ReferenceEquals(connection, null) ? base.IgnoreCase : !connection.ServerInfo.CaseSensitive;
            }
            // Only sets the base value, which is used only while there is no connection.
            protected internal set
            {
                base.IgnoreCase = value;
            }
        }

        [Browsable(false)]
        public override string Name
        {
            get { return ScriptConsts.ValidateName(base.Name); }
            set { base.Name = ScriptConsts.ValidateName(value); }
        }

        /// <summary>
        /// The grandparent is cast to CoreMaintenancePlan, so a grandparent of any other type
        /// throws.
        /// </summary>
        [Browsable(false),ReadOnly(true)]
        public CoreMaintenancePlan Plan { get { return Parent != null ? (CoreMaintenancePlan)Parent.Parent : null; } }

        [Browsable(false)]
        public virtual CoreConnection TaskConnection
        {
            get
            {
                // Looks up the effective connection name, which may be the local fallback, through
                // the plan; assigning to this property has no effect.
                CoreMaintenancePlan plan = Plan;
                return ReferenceEquals(plan, null) ? null : plan.GetConnection(TaskConnectionName);
            }
            set { }
        }
    }
    /// <summary>
    /// Предок для задачи
    /// </summary>
    public abstract class SQLTaskAbstract : CoreSQLTask
    {
        /// <summary>
        /// Passes a null childType on to ElementCollection.
        /// </summary>
        public SQLTaskAbstract() : this(null)
        {
            
        }

        public SQLTaskAbstract(Type childType) : base(childType)
        {
            // Goes through the virtual setter, so overrides such as the one in
            // ReportingExecuteTask receive this call.
            LiteSpeedEnabled = false;
        }

        /// <summary>
        /// Replaces the plan lookup with a stored connection that is null until assigned; base
        /// members that read TaskConnection use this value.
        /// </summary>
        [Browsable(false)]
        public override CoreConnection TaskConnection { get; set; }
        
        protected override void Free()
        {
            base.Free();
            // Releases the stored connection after the base cleanup.
            TaskConnection = null;
        }
    }
}
