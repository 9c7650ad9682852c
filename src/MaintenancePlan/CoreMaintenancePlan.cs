/*
 * Models a maintenance plan as an element collection of subplans that gets its local connection
 * from a parent server element. It holds a description and reporting options as child elements, a
 * private list of extra named connections, and database include/exclude settings. Changes to those
 * settings mark every subplan changed. The plan can be copied to and pasted from an XML transfer
 * document, loaded from and saved to XML, and read from or written to the server through the
 * builder manager. Writing produces one T-SQL batch inside a transaction, then lets each subplan
 * add its own delete and create statements.
 */
namespace Quest.MaintenancePlan.PL.MaintenancePlan
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Text;
  using System.Xml;
  using Quest.MaintenancePlan.Interfaces;
  using Quest.MaintenancePlan.Interfaces.Edit;
  using Quest.MaintenancePlan.Interfaces.Enumerations;
  using Quest.MaintenancePlan.Interfaces.Loggining;
  using Quest.MaintenancePlan.Interfaces.Utils;
  using Quest.MaintenancePlan.PL.Attributes;
  using Quest.MaintenancePlan.PL.ClientSide;
  using Quest.MaintenancePlan.PL.Core;
  using Quest.MaintenancePlan.PL.MaintenanceHead;
  using Quest.MaintenancePlan.PL.MaintenanceSubplan;
  using Quest.MaintenancePlan.PL.MaintenanceTask;
  using Quest.MaintenancePlan.PL.ResManager;
  using Quest.MaintenancePlan.PL.Utils;
  using Quest.MaintenancePlan.PL.Utils.Objects;
  using DataGUISystem = Quest.MaintenancePlan.PL.Builder.BuilderManager;

  [Serializable]
  [ClassDescriptionRes("MaintenancePlanDesc")]
  [ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.PlanDescriptionEditUI")]
  [ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.PlanCtrl")]
  [TypeConverter(typeof(PropertySorter))]
  [TypeDescriptionProvider(typeof(LocalizedTypeDescriptionProvider<CoreMaintenancePlan>))]
  public sealed partial class CoreMaintenancePlan : ElementCollection, ITransfer, IPlanEdit2005, IPlanEdit, INotifyPropertyChanged
  {
    /// <summary>
    /// Holds the plan's ID, name, description, owner and old-style flag; the matching properties
    /// below read and write through this object rather than through their own fields.
    /// </summary>
    [NotPersistent]
    private readonly PlanDescription planDescription = new PlanDescription();

    /// <summary>
    /// Child element whose LogRemote flag and RemoteConnectionName select the history server used
    /// by old-style scripts and by the connection filtering in OnLoadFromXML.
    /// </summary>
    [NotPersistent] private readonly ReportOptions reportingOptions = new ReportOptions();

    #region Transfer

    /// <summary>
    /// Deletes the extra connections first, walking from the end so the loop stays valid if
    /// deleting a connection removes it from the list. Then it deletes the reporting options and
    /// finally the plan itself.
    /// </summary>
    public override void Delete()
    {
      for (var i = connections.Count - 1; i > -1; i--)
        connections[i].Delete();

      reportingOptions.Delete();
      base.Delete();
    }

    /// <summary>
    /// Disposes every extra connection and drops the list. After this, any member that enumerates
    /// connections (ConnectionList, GetConnection, MarkOld, ExternalConnections) fails on null, so
    /// Free must be the last call on the plan.
    /// </summary>
    protected override void Free()
    {
      base.Free();
      foreach (var connection in connections)
        connection.Dispose();

      connections = null;
    }

    /// <summary>
    /// A transfer is accepted only if all three stamps from SetTransferAttributes match this plan:
    /// the same legacy flag, the same server name compared case-insensitively, and an equal engine
    /// version.
    /// </summary>
    internal bool CheckTransferAttributes(Transfer transfer)
    {
      var info = LocalServerConnection.ServerInfo;

      return transfer.Legacy == CreateOldStyle && String.Compare(transfer.Server, info.ServerName, true) == 0 &&
             transfer.CreateVersion.CompareTo(info.LiteSpeedDescription.EngineVersion) == 0;
    }

    internal void SetTransferAttributes(Transfer transfer)
    {
      transfer.Legacy = CreateOldStyle;
      transfer.Server = LocalServerConnection.ServerInfo.ServerName;
      transfer.CreateVersion = LocalServerConnection.ServerInfo.LiteSpeedDescription.EngineVersion;
    }

    /// <summary>
    /// Serializes the whole plan into a new XML document and wraps it as a plan transfer stamped
    /// with this server's attributes, so CanPaste on another plan can check compatibility.
    /// </summary>
    public Transfer Copy()
    {
      var document = XmlHelper.CreateXmlDocument("Quest");
      OnSaveToXML(document);

      var result = new Transfer(TransferID.Plan, document);
      SetTransferAttributes(result);

      return result;
    }

    object IPlanEdit.Copy()
    {
      return Copy();
    }

    /// <summary>
    /// Replaces the plan contents with the transfer's XML without checking CanPaste, so callers are
    /// expected to check it first; the plan is marked changed afterwards.
    /// </summary>
    public void Paste(Transfer transfer)
    {
      var element = transfer.Document.DocumentElement;
      LoadFromXML(element);
      IsChanged = true;
    }

    public bool CanPaste(Transfer transfer)
    {
      return CheckTransferAttributes(transfer) && transfer.TransferID == TransferID.Plan;
    }
    #endregion

    #region Serialization

    /// <summary>
    /// The base class writes the plan itself; this override then appends a ConnectionList element
    /// holding only the extra connections. The local connection is skipped because it comes from
    /// the parent server, not from the saved data.
    /// </summary>
    protected override void OnSaveToXML(XmlDocument doc)
    {
      base.OnSaveToXML(doc);
      var root = doc.DocumentElement;
      if (root == null)
        return;

      var connectionListNode = doc.CreateElement("ConnectionList");
      root.AppendChild(connectionListNode);
      foreach (var connection in ConnectionList)
      {
        if (ReferenceEquals(connection, LocalServerConnection))
          continue;

        ElementMapping.XMLSaveItemAttribute(doc, connectionListNode, "Connection", connection);
      }
    }

    /// <summary>
    /// Rebuilds the plan from XML. Existing subplans are cleared and extra connections deleted
    /// before anything is loaded. Connections are recreated before the base load runs, so they
    /// already exist while the rest of the element is read. IsNew is restored in the finally block,
    /// so loading never changes whether the plan counts as new.
    /// </summary>
    protected override void OnLoadFromXML(XmlElement element)
    {
      var oldState = IsNew;
      try
      {
        Clear();

        // Clear connection list
        for (var i = connections.Count - 1; i > -1; i--)
          connections[i].Delete();

        var connectionListNode = element.SelectSingleNode("ConnectionList");
        if (connectionListNode != null)
        {
          // The loop casts every child node to XmlElement, so the ConnectionList node must contain
          // only element children.
          foreach (XmlElement childElement in connectionListNode.ChildNodes)
          {
            var conn = MakeNewConnection();
            conn.LoadFromXML(childElement);
            // Attaching can throw; the error is only logged at debug level, and loading continues
            // with the next connection.
            try { conn.Parent = this; } catch (Exception e) { LogManager.Log.Debug("LoadFromXML", e); }
          }
        }

        base.OnLoadFromXML(element);

        // Old-style plans keep only the connection whose name exactly equals the remote history
        // connection name (a case-sensitive compare). The name is used only when remote logging is
        // on; every other extra connection is deleted.
        if (CreateOldStyle)
        {
          var reportEnabled = reportingOptions.LogRemote ? reportingOptions.RemoteConnectionName : string.Empty;
          for (var i = connections.Count - 1; i > -1; i--)
          {
            var connection = connections[i];
            if (!reportEnabled.Equals(connection.Name))
              connection.Delete();
          }
        }
      }
      finally
      {
        // Runs even if loading throws, so a partial load still leaves the plan flagged as changed.
        IsNew = oldState;
        IsChanged = true;
      }
    }
    #endregion

    #region Data Methods

    /// <summary>
    /// Fills this object from the plan descriptor query for the current ID, then records
    /// OriginalName. GenerateScript and CheckValidateBeforeSave compare against OriginalName to
    /// detect a rename.
    /// </summary>
    internal override void OnRead(CoreConnection connection)
    {
      var sql = ScriptConsts.Format(Queries.Queries.GetPlanDescriptor, ID);
      connection.QueryHelper.Execute<CoreMaintenancePlan>(this, sql);

      OriginalName = Name;
    }

    /// <summary>
    /// Clears the changed state of the plan and also of each extra connection, so a saved or
    /// freshly opened plan reports no pending edits.
    /// </summary>
    internal override void MarkOld()
    {
      base.MarkOld();
      foreach (var connection in connections)
        connection.MarkOld();
    }

    #endregion

    #region element methods

    /// <summary>
    /// Plan-level edits such as name, owner or the exclude settings affect all subplans, so each
    /// one is flagged changed. During initialization this is skipped, so loading does not mark
    /// children dirty.
    /// </summary>
    private void MarkChildChanged()
    {
      if (IsInitialize)
        return;

      foreach (Element child in AllowedItems)
        child.IsChanged = true;
    }

    /// <summary>
    /// When a new plan is attached to a server, the defaults come from that server. Old style is
    /// chosen for server major versions below 9, and the owner is set to the login name of the
    /// connection.
    /// </summary>
    protected override void OnChangeParent(Element owner)
    {
      base.OnChangeParent(owner);

      var conn = LocalServerConnection;
      if (conn != null && IsNew)
      {
        planDescription.CreateOldStyle = conn.ServerInfo.Version < 9;
        planDescription.Owner = conn.ServerInfo.LoginName;
      }
    }

    /// <summary>
    /// Only an exact ReportOptions sender marks subplans changed; other child notifications only go
    /// to the base handler.
    /// </summary>
    protected override void OnChildPropertyChanged(object sender, String propertyName)
    {
      var typeChild = sender.GetType();
      if (typeChild == typeof(ReportOptions))
        MarkChildChanged();

      base.OnChildPropertyChanged(sender, propertyName);
    }

    /// <summary>
    /// Attaches the description and reporting options as children. OnAppendChild accepts both types
    /// without storing them, because the readonly fields already hold them.
    /// </summary>
    protected override void OnAfterConstruction()
    {
      base.OnAfterConstruction();
      planDescription.Parent = this;
      reportingOptions.Parent = this;
    }

    /// <summary>
    /// Description and reporting options are accepted as they are. A connection is rejected with an
    /// exception if its name matches any name in ConnectionList, compared case-insensitively; that
    /// list includes the local connection. For example, with "SRV1" present, appending "srv1"
    /// throws. Other types go to the base collection.
    /// </summary>
    protected override bool OnAppendChild(Element child)
    {
      var typeChild = child.GetType();
      if (typeChild == typeof(ReportOptions) || typeChild == typeof(PlanDescription))
        return true;

      if (typeChild == typeof(CoreConnection))
      {
        var newConnection = (CoreConnection)child;
        foreach (var connect in ConnectionList)
        {
          if (String.Compare(connect.Name, newConnection.Name, true) == 0)
            throw new MaintenancePlanException(String.Format(ResMng.GetString("ErrorConnectionAlreadyExists"), connect.Name));
        }

        connections.Add(newConnection);
        newConnection.Parent = this;
        return true;
      }

      return base.OnAppendChild(child);
    }

    /// <summary>
    /// Connections are removed only from the private list; every other child type is handled by the
    /// base collection.
    /// </summary>
    protected override void OnDeleteChild(Element child)
    {
      var typeChild = child.GetType();
      if (typeChild == typeof(CoreConnection))
        connections.Remove((CoreConnection)child);
      else
        base.OnDeleteChild(child);
    }
    #endregion

    #region connection's methods

    /// <summary>
    /// Extra connections only; the local server connection is never stored here. Null after Free.
    /// </summary>
    private ConnectionList connections;

    /// <summary>
    /// Builds a connection from parsed script switches: -S server, -P plain password, -EP encrypted
    /// password, -U login. Nothing happens without -S. The plain password takes precedence; -EP is
    /// used only when -P is empty, and a null decrypt result becomes empty. No login means Windows
    /// authentication.
    /// </summary>
    internal void SetConnectionScript(ScriptParser parser)
    {
      var serverConn = parser.ReadString("-S");
      if (String.IsNullOrEmpty(serverConn))
        return;

      var connection = MakeNewConnection();
      var password = parser.ReadString("-P");
      if (String.IsNullOrEmpty(password))
      {
        var strEncrypted = parser.ReadString("-EP");
        if (!String.IsNullOrEmpty(strEncrypted))
          password = Crypt.DecryptKey(strEncrypted) ?? string.Empty;
      }

      connection.Name = serverConn;
      connection.ServerName = serverConn;
      connection.Password = password;
      connection.Login = parser.ReadString("-U");
      connection.WinAuthentication = String.IsNullOrEmpty(connection.Login);

      // Skips adding a duplicate: an existing connection to the same server (case-insensitive)
      // matches if both use Windows authentication, or if login and password match
      // case-insensitively. For example, an existing sa/x connection to "srv" makes "-S srv -U SA
      // -P X" a no-op.
      foreach (var connect in connections)
      {
        if (String.Compare(connect.ServerName, connection.ServerName, true) != 0)
          continue;

        var winAuthenticationBoth = connection.WinAuthentication && connect.WinAuthentication;
        var logBothEqual = String.Compare(connect.Login, connection.Login, true) == 0;
        var passwordBothEqual = String.Compare(connect.Password, connection.Password, true) == 0;
        if (winAuthenticationBoth || (logBothEqual && passwordBothEqual))
          return;
      }

      // Attaching goes through OnAppendChild, which still throws if another connection already
      // uses this server name as its name.
      connection.Parent = this;
    }
    
    /// <summary>
    /// Writes the switches that SetConnectionScript reads back, each value quoted. Local
    /// connections write nothing, and Windows authentication stops after -S. Passwords are emitted
    /// only encrypted under -EP and only when non-empty, so -P never appears in the output.
    /// </summary>
    internal void GetConnectionScript(StringBuilder sb, CorePlanTask task)
    {
      var conn = task.TaskConnection;
      if (conn.Equals(LocalServerConnection))
        return;
      
      sb.AppendFormat("{0} {1} ", "-S", ScriptConsts.SingleQuotedStr(conn.ServerName));
      if (conn.WinAuthentication)
        return;

      sb.AppendFormat("{0} {1} ", "-U", ScriptConsts.SingleQuotedStr(conn.Login));
      if (!String.IsNullOrEmpty(conn.Password))
        sb.AppendFormat("{0} {1} ", "-EP", ScriptConsts.SingleQuotedStr(Crypt.EncryptKey(conn.Password)));
    }

    /// <summary>
    /// Creates an unattached connection. Old-style plans restrict it to Windows authentication.
    /// Callers set Parent to add it to the plan.
    /// </summary>
    public CoreConnection MakeNewConnection()
    {
      var connection = new CoreConnection();
      connection.OnlyWinAuthentication = CreateOldStyle;
      return connection;
    }
    #endregion

    /// <summary>
    /// Database names chosen for the plan; GenerateDiffDatabaseScript casts each entry to string.
    /// </summary>
    private ArrayList selectedDatabasesList = new ArrayList();
    [Browsable(false)]
    internal ArrayList SelectedDatabases
    {
      get { return selectedDatabasesList; }
      set { selectedDatabasesList = value; }
    }

    /// <summary>
    /// Decides how GenerateDiffDatabaseScript rewrites the plan's database rows: none, one of the
    /// three pseudo-database rows, or one row per selected name.
    /// </summary>
    private DatabaseSelectionType databaseSelectionType;
    [Browsable(false)]
    internal DatabaseSelectionType DatabaseSelectionType
    {
      get { return databaseSelectionType; }
      set { databaseSelectionType = value; }
    }

    /// <summary>
    /// By default read-only, standby, loading and non-online databases are excluded;
    /// IgnoreDatabasesInNotOnlineState reads the last flag.
    /// </summary>
    private ExcludeMode exclude = ExcludeMode.IgnoreReadOnly | ExcludeMode.IgnoreInStandby | ExcludeMode.IgnoreInLoad | ExcludeMode.IgnoreEmptyStateDb;

    [Bindable(true)]
    public ExcludeMode Exclude
    {
      get { return exclude; }
      set
      {
        // Setting the same flags again raises no notification and marks nothing changed.
        if (exclude == value)
          return;

        exclude = value;        
        OnPropertyChanged();
        MarkChildChanged();
      }
    }

    /// <summary>
    /// The list instance is fixed. The setter copies the items of the given list into it, so the
    /// caller's list is not kept. Assigning the same instance does nothing, and assigning null just
    /// clears it. The three lists below follow the same rule.
    /// </summary>
    private readonly ArrayList excludeMask = new ArrayList();
    public ArrayList ExcludeMask
    {
      get { return excludeMask; }
      set
      {
        if (ReferenceEquals(excludeMask, value))
          return;

        excludeMask.Clear();
        if (!ReferenceEquals(value, null))
          excludeMask.AddRange(value);

        OnPropertyChanged();
        MarkChildChanged();
      }
    }

    /// <summary>
    /// Same copy-in rules as ExcludeMask.
    /// </summary>
    private readonly ArrayList excludeRegex = new ArrayList();
    public ArrayList ExcludeRegex
    {
      get { return excludeRegex; }
      set
      {
        if (ReferenceEquals(excludeRegex, value))
          return;

        excludeRegex.Clear();
        if (!ReferenceEquals(value, null))
          excludeRegex.AddRange(value);

        OnPropertyChanged();
        MarkChildChanged();
      }
    }

    /// <summary>
    /// Same copy-in rules as ExcludeMask.
    /// </summary>
    private readonly ArrayList includeMask = new ArrayList();
    public ArrayList IncludeMask
    {
      get { return includeMask; }
      set
      {
        if (ReferenceEquals(includeMask, value))
          return;

        includeMask.Clear();
        if (!ReferenceEquals(value, null))
          includeMask.AddRange(value);

        OnPropertyChanged();
        MarkChildChanged();
      }
    }

    /// <summary>
    /// Same copy-in rules as ExcludeMask.
    /// </summary>
    private readonly ArrayList includeRegex = new ArrayList();
    public ArrayList IncludeRegex
    {
      get { return includeRegex; }
      set
      {
        if (ReferenceEquals(includeRegex, value))
          return;

        includeRegex.Clear();
        if (!ReferenceEquals(value, null))
          includeRegex.AddRange(value);

        OnPropertyChanged();
        MarkChildChanged();
      }
    }

    /// <summary>
    /// Like the other plan-level settings, a real change notifies listeners and marks every subplan
    /// changed.
    /// </summary>
    private bool ordered;

    [Bindable(true)]
    public bool Ordered
    {
      get { return ordered; }
      set
      {
        if (ordered == value)
          return;

        ordered = value;
        OnPropertyChanged();
        MarkChildChanged();
      }
    }

    /// <summary>
    /// Read-only view of the IgnoreEmptyStateDb flag in Exclude; set Exclude to change it.
    /// </summary>
    [Bindable(true), DefaultValue(false)]
    public bool IgnoreDatabasesInNotOnlineState
    {
      get { return (Exclude & ExcludeMode.IgnoreEmptyStateDb) != 0; }
    }

    public CoreMaintenancePlan()
      : base(typeof (CoreMaintenanceSubplan))
    {
      connections = new ConnectionList(this);
      CommitVersion = new Version("1.0.0.0");
      CreateDate = DateTime.Now;
    }

    /// <summary>
    /// Returns the given name only if an extra connection has that name, using the plan's
    /// IgnoreCase rule. Otherwise it returns an empty string, and the local connection's name is
    /// never matched.
    /// </summary>
    internal string CheckValidConnectionName(string value)
    {
      var result = String.Empty;
      if (String.IsNullOrEmpty(value))
        return result;

      foreach (var connection in connections)
      {
        if (ElementNamed.CompareString(connection.Name, value, IgnoreCase) == 0)
        {
          result = value;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Resolves a name to a connection. The parent server decides first whether the name means the
    /// local connection; otherwise the extra connections are searched. An unknown name also falls
    /// back to the local connection, so the result is null only when the plan has no parent server.
    /// </summary>
    public CoreConnection GetConnection(string connectionName)
    {
      CoreConnection connection = null;
      var server = Parent as CoreServer;
      if (server != null && server.isLocalConnection(connectionName))
      {
        connection = LocalServerConnection;
      }
      else
      {
        foreach (var conn in connections)
        {
          if (ElementNamed.CompareString(conn.Name, connectionName, IgnoreCase) == 0)
          {
            connection = conn;
            break;
          }
        }
      }

      return connection ?? LocalServerConnection;
    }
    /// <summary>
    /// Lists the defined tasks available on this server. A task qualifies if its version list
    /// contains the server major version, or if the list's first entry is -1. Old-style plans cap
    /// the version at 8, so major version 10 is checked as 8. When the engine extension applies, a
    /// task also qualifies if the engine version is greater than its required version.
    /// </summary>
    [Browsable(false)]
    public DefinedUtilizeTask[] UtilizeTasks
    {
      get
      {
        var conn = LocalServerConnection;

        int serverVersion = conn.ServerMajorVersion;
        if (CreateOldStyle && serverVersion > 8)
          serverVersion = 8;

        Version engVersion = conn.ServerInfo.LiteSpeedDescription.EngineVersion;
        if (!conn.ServerInfo.LiteSpeedDescription.Supported)
          engVersion = new Version("100.0.0.0");

        var utilTasks = new List<DefinedUtilizeTask>();
        foreach (DefinedUtilizeTask definedTask in ProxyLibrary.DefinedTasks)
        {
          var list = ArrayList.Adapter(definedTask.Versions);
          var createTask = list.Contains(serverVersion) || ((int)list[0] == -1);

          if (!createTask && ExtendEngine)
              createTask = engVersion.CompareTo(definedTask.ReqEngVersion) > 0;

          if (createTask)
            utilTasks.Add(definedTask);
        }

        return utilTasks.ToArray();
      }
    }

    /// <summary>
    /// Null when the plan has no parent server; many members below dereference it directly and so
    /// need the plan attached first.
    /// </summary>
    [Browsable(false)]
    public CoreConnection LocalServerConnection
    {
      get
      {
        CoreConnection connection = null;
        var server = Parent as CoreServer;
        if (server != null)
          connection = server.LocalServerConnection;

        return connection;
      }
    }

    /// <summary>
    /// True when a connection is given and its server reports the engine as supported.
    /// </summary>
    [Browsable(false)]
    internal static bool IsExtendEngine(CoreConnection con, bool createOldStyle)
    {
      return con != null && con.ServerInfo.LiteSpeedDescription.Supported;
    }

    #region properties

    /// <summary>
    /// IDs are stored upper-cased, and the compare ignores case, so assigning the same ID in lower
    /// case raises no notification.
    /// </summary>
    [DataField(100, "ID"), ReadOnly(true)]
    [DisplayNameRes(1, "ID")]
    public override string ID
    {
      get { return planDescription.ID.ToUpper(); }
      set
      {
        value = (value ?? String.Empty).ToUpper();
        if (String.Compare(planDescription.ID, value, true) != 0)
        {
          planDescription.ID = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// The setter cuts the value to MaxNameLength (128) and then validates it; the getter validates
    /// and truncates again. A 200-character name is stored as its first 128 characters after
    /// validation. Changes are detected with the plan's IgnoreCase rule.
    /// </summary>
    [OrderXmlAttribute(1010)]
    [DataField(110, "Name")]
    [DisplayNameRes(2, "Name")]
    public override string Name
    {
      get
      {
        var validName = ScriptConsts.ValidateName(planDescription.Name);
        return validName.Substring(0, Math.Min(validName.Length, MaxNameLength));
      }
      set
      {
        value = value ?? String.Empty;
        if (value.Length > MaxNameLength)
          value = value.Substring(0, MaxNameLength);

        value = ScriptConsts.ValidateName(value);
        if (ElementNamed.CompareString(planDescription.Name, value, IgnoreCase) != 0)
        {
          planDescription.Name = value;
          OnPropertyChanged();
          MarkChildChanged();
        }
      }
    }

    /// <summary>
    /// The limit depends on style: 100 characters for old-style plans, otherwise 1024. The getter
    /// truncates to the current limit, so switching to old style shortens the returned text. The
    /// compare ignores case, so an edit that only changes case is not stored.
    /// </summary>
    [OrderXmlAttribute(1020)]
    [DataField(120, "Description")]
    [DisplayNameRes(3, "Description")]
    public override string Description
    {
      get { return planDescription.Description.Substring(0, Math.Min(planDescription.Description.Length, MaxDescriptionLength)); }
      set
      {
        value = value ?? String.Empty;
        if (value.Length > MaxDescriptionLength)
          value = value.Substring(0, MaxDescriptionLength);

        if (String.Compare(planDescription.Description, value, true) != 0)
        {
          planDescription.Description = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// If no owner is stored, reading the property stores and returns the login name of the local
    /// connection, so a read can change the description.
    /// </summary>
    [DataField(130, "Owner")]    
    [DisplayNameRes(4, "Owner")]
    public string Owner
    {
      get
      {
        if (String.IsNullOrEmpty(planDescription.Owner))
          planDescription.Owner = LocalServerConnection.ServerInfo.LoginName;

        return planDescription.Owner;
      }
      set
      {
        value = value ?? String.Empty;
        if (ElementNamed.CompareString(planDescription.Owner, value, IgnoreCase) != 0)
        {
          planDescription.Owner = value;
          OnPropertyChanged();
          MarkChildChanged();
        }
      }
    }

    /// <summary>
    /// Any assignment turns remote logging on, even a null or empty one, which stores an empty
    /// name. The options are changed inside BeginInit/EndInit. A non-empty value also adds a
    /// Windows-only connection named after the server, and OnAppendChild throws if that name
    /// already exists.
    /// </summary>
    [DataField(140, "HistoryServer")]
    public string HistoryServer
    {
      get { return reportingOptions.RemoteConnectionName; }
      set
      {
        reportingOptions.BeginInit();
        reportingOptions.LogRemote = true;
        reportingOptions.RemoteConnectionName = (value ?? String.Empty);
        reportingOptions.EndInit();

        if (!String.IsNullOrEmpty(value))
        {
          var history = MakeNewConnection();
          history.ServerName = value;
          history.Name = value;
          history.WinAuthentication = true;
          history.OnlyWinAuthentication = true;
          history.Parent = this;

          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// The stored flag is only one input. The getter also returns true when the server lacks
    /// SissInstalled, or for major version 9 at service pack level RTM or SP1. For example, a
    /// version 9 SP1 server reads true even after the setter stores false.
    /// </summary>
    [Browsable(false)]
    [DataField(150, "IsOld")]
    public bool CreateOldStyle
    {
      get
      {
        var info = LocalServerConnection.ServerInfo;
        var spl = info.ServicePackLevel.Trim().ToUpper();

        return planDescription.CreateOldStyle || !info.SissInstalled ||
          (info.Version == 9 && (spl.Equals("RTM") || spl.Equals("SP1")));
      }
      set { planDescription.CreateOldStyle = value; }
    }

    /// <summary>
    /// Builds a new list on each call: the local connection first, then every extra connection not
    /// marked deleted. Serialization and the duplicate-name check both use this view.
    /// </summary>
    [DisplayNameRes(5, "Connection")]
    [TypeConverter(typeof(CollectionTypeConverter))]
    [Editor(typeof(CoreEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Browsable(true)]
    public ConnectionList ConnectionList
    {
      get
      {
        var list = new ConnectionList(this);
        list.Add(LocalServerConnection);
        foreach (var connection in connections)
        {
          if (!connection.IsDeleted)
            list.Add(connection);
        }

        return list;
      }
    }

    [OrderXmlAttribute(1040)]
    [DisplayNameRes(6, "Reporting and Logging")]
    [Editor(typeof(CoreEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public ReportOptions ReportOptions
    {
      get { return reportingOptions; }
    }

    public Version CommitVersion { get; set; }

    public DateTime CreateDate { get; set; }

    [Browsable(false)]
    public PlanDescription PlanDescription
    {
      get { return planDescription; }
    }

    /// <summary>
    /// Reads or renames the parent server's local connection; without a parent the getter returns
    /// empty and the setter does nothing.
    /// </summary>
    [Browsable(false), ReadOnly(true)]
    public string LocalServerConnectionName
    {
      get
      {
        var parent = Parent as CoreServer;
        return parent == null ? String.Empty : parent.LocalServerConnection.Name;
      }
      set
      {
        var parent = Parent as CoreServer;
        value = value ?? String.Empty;
        if (parent != null && String.Compare(parent.LocalServerConnection.Name, value, true) != 0)
        {
          parent.LocalServerConnection.Name = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Snapshot array of the current subplans, in collection order.
    /// </summary>
    [Browsable(false)]
    public CoreMaintenanceSubplan[] SubPlanList
    {
      get
      {
        var subplans = new List<CoreMaintenanceSubplan>();
        foreach (CoreMaintenanceSubplan subplan in AllowedItems)
          subplans.Add(subplan);

        return subplans.ToArray();
      }
    }

    [Browsable(false)]
    public bool HaveOldMaintenanceTask
    {
      get { return false; }
    }

    /// <summary>
    /// Serializes the layout as XML: for each subplan its ID, and for each task its ID and
    /// rectangle. The setter restores it for matching IDs only; unknown subplans and tasks are
    /// skipped.
    /// </summary>
    public string DisignerInfo
    {
      get
      {
        var result = new QuestPlanInfoLocation();
        foreach (CoreMaintenanceSubplan subplan in AllowedItems)
        {
          var list = new SubPlanID(subplan.ID);
          result.SubPlanIDs.Add(list);

          foreach (CorePlanTask task in subplan.AllowedItems)
            list.TaskPositions.Add(new Position(task.ID, task.Position));
        }

        var sb = new StringBuilder();
        var x = new System.Xml.Serialization.XmlSerializer(typeof(QuestPlanInfoLocation));
        using (var writer = new System.IO.StringWriter(sb))
        {
          x.Serialize(writer, result);
        }
        return sb.ToString();
      }
      set
      {
        QuestPlanInfoLocation result;
        using (var sr = new System.IO.StringReader(value))
        {
          var def = new System.Xml.Serialization.XmlSerializer(typeof (QuestPlanInfoLocation));
          result = (QuestPlanInfoLocation) def.Deserialize(sr);
        }

        result.SubPlanIDs.Sort();
        foreach (CoreMaintenanceSubplan subplan in AllowedItems)
        {
          var subIndex = result.SubPlanIDs.IndexOf(new SubPlanID(subplan.ID));
          if (subIndex <= -1)
            continue;

          var list = result.SubPlanIDs[subIndex].TaskPositions;
          list.Sort();

          // The minimums start at 0, so only negative coordinates shift the layout. Tasks at X -50
          // and 30 move to 0 and 80, while an all-positive layout stays where it is.
          var xMin = 0;
          var yMin = 0;
          foreach (var pos in list)
          {
            xMin = Math.Min(xMin, pos.Value.X);
            yMin = Math.Min(yMin, pos.Value.Y);
          }

          foreach (CorePlanTask task in subplan.AllowedItems)
          {
            var index = list.IndexOf(new Position(task.ID));
            if (index <= -1)
              continue;

            // Each position is assigned between Lock and Unlock on the task.
            task.Lock();
            var newRect = list[index].Value;
            task.Position = new Rectangle(newRect.X - xMin, newRect.Y - yMin, newRect.Width, newRect.Height);
            task.Unlock();
          }
        }
      }
    }

    #endregion

    #region for generate script
    /// <summary>
    /// Emits the SQL that brings the plan's stored database rows into line with the current
    /// selection. NotInPlan just deletes all rows. Otherwise the rows stored on the server are read
    /// and compared with the selected names, and only the differences are scripted before
    /// GenerateScriptForPlanDatabases adds the new rows.
    /// </summary>
    private void GenerateDiffDatabaseScript(StringBuilder sql)
    {
      switch (databaseSelectionType)
      {
        case DatabaseSelectionType.NotInPlan:
          sql.AppendLine("delete from msdb.dbo.sysdbmaintplan_databases WHERE plan_id = @MaintPlanID\n");
          return;
      }

      var conn = LocalServerConnection;
      if (conn == null)
        return;

      var oldList = conn.QueryHelper.GetMPDatabases(ID);
      var scriptStrList = new List<string>();
      foreach (var item in selectedDatabasesList)
        scriptStrList.Add((string)item);

      scriptStrList.Sort();
      oldList.Sort();

      // For the three all-database types, the stored state is inferred from the pseudo-database
      // row. If it differs, all rows are deleted and the matching pseudo row is re-added. If it
      // matches, the list is set to null so no insert is written.
      if (databaseSelectionType != DatabaseSelectionType.SelectDatabases)
      {
        var state = DatabaseSelectionType.NotInPlan;

        if (oldList.Contains("All Databases"))
          state = DatabaseSelectionType.AllDatabases;
        else if (oldList.Contains("All System Databases"))
          state = DatabaseSelectionType.AllSystemDatabases;
        else if (oldList.Contains("All User Databases"))
          state = DatabaseSelectionType.AllUserDatabases;

        if (state != databaseSelectionType)
        {
          sql.AppendLine("delete from msdb.dbo.sysdbmaintplan_databases WHERE plan_id = @MaintPlanID\n");
          sql.AppendLine(ElementMapping.csRollbackScript);
        }
        else
        {
          scriptStrList = null;
        }
      }
      else
      {
        // For explicit selection, each stored name no longer selected is deleted, using the
        // procedure on servers above major version 7 and a direct delete otherwise. Kept names are
        // removed from the list. For example, stored {a,b} with selection {b,c} deletes a and adds
        // only c.
        foreach (var dbName in oldList)
        {
          if (!scriptStrList.Contains(dbName))
          {
            if (conn.ServerMajorVersion > 7)
            {
              sql.AppendFormat("execute @retCode = msdb.dbo.sp_delete_maintenance_plan_db @plan_id = @MaintPlanID, @db_name = N{0}\n",
                ScriptConsts.SingleQuotedStr(dbName));
            }
            else
            {
              sql.AppendFormat("delete from msdb.dbo.sysdbmaintplan_databases where plan_id = @MaintPlanID and database_name = N{0}\n",
                ScriptConsts.SingleQuotedStr(dbName));
            }

            sql.AppendLine(ElementMapping.csRollbackScript);
          }
          else
          {
            scriptStrList.Remove(dbName);
          }
        }
      }

      GenerateScriptForPlanDatabases(sql, scriptStrList);
    }

    /// <summary>
    /// Adds one database row to the plan. Servers above major version 7 use the stored procedure.
    /// Older ones get inline checks that the plan and the database exist and that the row is new,
    /// before the insert.
    /// </summary>
    private void GenerateForSingleDatabase(StringBuilder sql, string database)
    {
      var conn = LocalServerConnection;
      if (conn == null)
        return;

      if (conn.ServerMajorVersion > 7)
      {
        sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_maintenance_plan_db @plan_id = @MaintPlanID, @db_name = N{0}\n",
          ScriptConsts.SingleQuotedStr(database));
      }
      else
      {
        sql.AppendFormat(
          "\r\n" +
          "if (not exists (select plan_id from  msdb.dbo.sysdbmaintplans where plan_id = @MaintPlanID))\r\n" +
          "begin\r\n" +
          "  select @syserr = convert(varchar(100), @MaintPlanID)\r\n" +
          "  raiserror(14262,-1,-1, '@plan_id', @syserr)\r\n" +
          "end\r\n" +
          "if (not exists (select name from master.dbo.sysdatabases where name = {0}))\r\n" +
          "begin\r\n" +
          "  raiserror(14262, -1, -1, '@db_name', {0})\r\n" +
          "end\r\n" +
          "if (exists (select * from msdb.dbo.sysdbmaintplan_databases where plan_id = @MaintPlanID AND database_name = {0}))\r\n" +
          "begin\r\n" +
          "  select @syserr = convert(varchar(100), @MaintPlanID) + {0}\r\n" +
          "  raiserror(14261, -1, -1, '@plan_id + @db_name', @syserr)\r\n" +
          "end\r\n" +
          "insert into msdb.dbo.sysdbmaintplan_databases (plan_id,database_name) values (@MaintPlanID, {0})\r\n",
          ScriptConsts.SingleQuotedStr(database));
      }

      sql.AppendLine(ElementMapping.csRollbackScript);
    }

    private static void GenerateForSpecDatabase(StringBuilder sql, string database)
    {
      sql.AppendFormat("insert into msdb.dbo.sysdbmaintplan_databases (plan_id,database_name) values (@MaintPlanID, {0})\n",
        ScriptConsts.SingleQuotedStr(database));
      sql.AppendLine(ElementMapping.csRollbackScript);
    }

    /// <summary>
    /// Does nothing for a null list or NotInPlan. The all-database types write their single pseudo
    /// row and ignore the list; only SelectDatabases uses each name.
    /// </summary>
    private void GenerateScriptForPlanDatabases(StringBuilder sql, IEnumerable<string> list)
    {
      if (list == null || databaseSelectionType == DatabaseSelectionType.NotInPlan)
        return;

      switch (databaseSelectionType)
      {
        case DatabaseSelectionType.AllDatabases:
          GenerateForSpecDatabase(sql, "All Databases");
          break;

        case DatabaseSelectionType.AllSystemDatabases:
          GenerateForSpecDatabase(sql, "All System Databases");
          break;

        case DatabaseSelectionType.AllUserDatabases:
          GenerateForSpecDatabase(sql, "All User Databases");
          break;

        case DatabaseSelectionType.SelectDatabases:
          foreach (var mask in list)
          {
            GenerateForSingleDatabase(sql, mask);
          }
          break;
      }
    }

    #region code for Sql Server 2000

    /// <summary>
    /// Deletes every agent job linked to the plan and the registry key built from the fixed key
    /// path plus the job ID. It then deletes the plan itself, through the procedure when the
    /// server's major version is above 7 or the procedure exists, and otherwise by deleting its
    /// history, job, database and plan rows directly.
    /// </summary>
    internal override void GenerateDeleteScript(StringBuilder sql)
    {
      sql.AppendFormat(
        "\r\n" +
        "declare @PlanID uniqueidentifier\r\n" +
        "set @PlanID = {0}\r\n" +
        "declare @JobID uniqueidentifier\r\n" +
        "declare @JobKey nvarchar(255)\r\n" +
        "declare DeleteCursor cursor for\r\n" +
        "   select job_id from msdb.dbo.sysdbmaintplan_jobs\r\n" +
        "   where plan_id = @PlanID\r\n" +
        "open DeleteCursor\r\n" +
        "fetch next from DeleteCursor into @JobID\r\n" +
        "while @@FETCH_STATUS = 0\r\n" +
        "begin\r\n" +
        "  execute msdb.dbo.sp_delete_job @job_id = @JobID\r\n" +
        "  set @JobKey = N{1} + cast(@JobID as nvarchar(1024))\r\n" +
        "  execute master..xp_regdeletekey @root_key='HKEY_LOCAL_MACHINE', @key=@JobKey\r\n" +
        "  fetch next from DeleteCursor into @JobID\r\n" +
        "end\r\n" +
        "close DeleteCursor\r\n" +
        "deallocate DeleteCursor\r\n" +
        "if ((@@microsoftversion / 0x1000000) > 7) or (object_id('msdb.dbo.sp_delete_maintenance_plan') is not null)\r\n" +
        "begin\r\n" +
        "  declare @sql nvarchar(1024)\r\n" +
        "  set @sql = N'execute msdb.dbo.sp_delete_maintenance_plan @plan_id = [' + cast(@PlanID as nvarchar(1024)) + ']'\r\n" +
        "  exec(@sql)\r\n" +
        "end else\r\n" +
        "begin\r\n" +
        "  delete msdb.dbo.sysdbmaintplan_history where plan_id = @PlanID\r\n" +
        "  delete msdb.dbo.sysdbmaintplan_jobs where plan_id = @PlanID\r\n" +
        "  delete msdb.dbo.sysdbmaintplan_databases where plan_id = @PlanID\r\n" +
        "  delete msdb.dbo.sysdbmaintplans where plan_id = @PlanID\r\n" +
        "end\r\n", ScriptConsts.GuidToID(ID), ScriptConsts.SingleQuotedStr(csLiteSpeedKey));
    }

    #endregion

    /// <summary>
    /// Writes the full save batch for the plan. A deleted plan gets only the delete script.
    /// Otherwise variables are declared, the plan row or package is handled according to style, and
    /// subplans add their scripts. Every batch ends by committing and jumping to Succ; the EndSave
    /// label rolls back any open transaction.
    /// </summary>
    internal override void GenerateScript(StringBuilder sql)
    {
      if (IsDeleted)
      {
        sql.AppendLine("BEGIN TRANSACTION");
        GenerateDeleteScript(sql);
      }
      else
      {
        sql.AppendLine("BEGIN TRANSACTION");

        sql.AppendLine("declare @MaintPlanID nchar(36)");
        sql.AppendLine("declare @JobID nchar(36)");
        sql.AppendLine("declare @ScheduleID int");
        sql.AppendLine("declare @syserr varchar(100)");
        sql.AppendLine("declare @CommandStr nvarchar(3200)");
        sql.AppendLine("declare @retCode int");

        sql.AppendLine("select @retCode = 0");

        // A plan without an ID gets a new upper-case GUID here, so generating the script also
        // assigns the ID.
        if (String.IsNullOrEmpty(ID))
          ID = Guid.NewGuid().ToString().ToUpper();

        sql.AppendFormat("set @MaintPlanID = {0}\n", ScriptConsts.GuidToID(ID));
        if (CreateOldStyle)
        {
          //Sql Server 2000
          var remoteServer = ScriptConsts.SingleQuotedStr(String.Empty);
          // The history server is written as empty when remote logging is off or the chosen
          // connection is the local one; GetConnection falls back to local for unknown names.
          if (reportingOptions.LogRemote)
          {
            var connection = GetConnection(reportingOptions.RemoteConnectionName);
            remoteServer = ScriptConsts.SingleQuotedStr(connection.Equals(LocalServerConnection) ? String.Empty : connection.ServerName);
          }
          var description = ScriptConsts.SingleQuotedStr(Description);
          var name = ScriptConsts.SingleQuotedStr(ScriptConsts.ValidateName(Name));
          var ownerName = ScriptConsts.SingleQuotedStr(Owner);

          if (IsNew)
          {
            sql.AppendLine("insert into msdb.dbo.sysdbmaintplans (plan_id, plan_name, owner, max_history_rows, remote_history_server, max_remote_history_rows, user_defined_2)");
            sql.Append("values (@MaintPlanID,\n");
            sql.AppendFormat(" N{0},\n", name);
            sql.AppendFormat(" N{0},\n", ownerName);
            sql.AppendFormat(" {0},\n", 0);
            sql.AppendFormat(" N{0},\n", remoteServer);
            sql.AppendFormat(" {0},\n", 0);
            sql.AppendFormat(" N{0})\n", description);
          }
          else
          {
            sql.AppendFormat("update msdb.dbo.sysdbmaintplans set\n");
            sql.AppendFormat(" plan_name = N{0},\n", name);
            sql.AppendFormat(" owner = N{0},\n", ownerName);
            sql.AppendFormat(" max_history_rows = {0},\n", 0);
            sql.AppendFormat(" remote_history_server = N{0},\n", remoteServer);
            sql.AppendFormat(" max_remote_history_rows = {0},\n", 0);
            sql.AppendFormat(" user_defined_2 = N{0}\n", description);
            sql.AppendFormat("where plan_id = @MaintPlanID\n");
          }

          sql.AppendLine(ElementMapping.csRollbackScript);

          GenerateDiffDatabaseScript(sql);
        }
        else
        {
          // For new-style plans, a rename deletes the package under its original name and marks
          // all subplans changed. The procedure and folder are left as placeholder tokens for
          // later substitution.
          if (!IsNew && (!String.IsNullOrEmpty(OriginalName)) && (!OriginalName.Equals(Name)))
          {
            MarkChildChanged();
            sql.AppendFormat("exec [msdb].{0} @name = N{1}, @folderid = '{2}'\n", "%PACKAGE_DELETE%",
              ScriptConsts.SingleQuotedStr(OriginalName), "%PACKAGE_FOLDER%");
            sql.AppendLine(ElementMapping.csRollbackScript);
          }
        }

        // Deleted subplans get only delete scripts. Live subplans are deleted and then
        // regenerated, so each save recreates them.
        foreach (CoreMaintenanceSubplan delChild in DeletedItems)
          delChild.GenerateDeleteScript(sql);

        foreach (CoreMaintenanceSubplan delChild in AllowedItems)
          delChild.GenerateDeleteScript(sql);

        foreach (CoreMaintenanceSubplan child in AllowedItems)
          child.GenerateScript(sql);
      }

      sql.AppendLine("COMMIT TRANSACTION");
      sql.AppendLine("goto Succ");
      sql.AppendLine("EndSave:");
      sql.AppendLine("IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION");
      sql.AppendLine("Succ:");
    }

    #endregion

    /// <summary>
    /// The first task with the engine flag set decides the result: true only if the connection's
    /// engine is at least Version600. Plans with no such task return false.
    /// </summary>
    public bool IsPostExecuteTaskEnabled(CoreConnection connection)
    {
      foreach (CoreMaintenanceSubplan subplan in AllowedItems)
      {
        foreach (CorePlanTask task in subplan.AllowedItems)
        {
          if (task.LiteSpeedEnabled)
            return connection.Engine.CompareTo(ScriptConsts.Version600) >= 0;
        }
      }
      return false;
    }

    /// <summary>
    /// Throws before anything is written. The name must not be empty, and a new or renamed plan
    /// must not clash with an existing plan name. Old-style plans are checked in sysdbmaintplans
    /// and others in sysmaintplan_plans. New-style plans also require the agent extended
    /// procedures. The rename check compares names case-sensitively.
    /// </summary>
    public void CheckValidateBeforeSave()
    {
      var conn = LocalServerConnection;
      if (String.IsNullOrEmpty(Name))
        throw new MaintenancePlanException(String.Format(ResMng.GetString("ErrorBadPlanName"), Name));

      if (!IsDeleted && conn != null)
      {
        var isNameChanged = !IsNew && String.Compare(Name, OriginalName) != 0;
        if (CreateOldStyle)
        {
          int countPlans = conn.QueryHelper.ExecuteScalar(String.Format("select count(*) from msdb.dbo.sysdbmaintplans where plan_name = {0}", ScriptConsts.SingleQuotedStr(Name)));

          if (countPlans > 0 && (IsNew || isNameChanged))
            throw new MaintenancePlanException(String.Format(ResMng.GetString("ErrorPlanAlreadyExists"), Name));
        }
        else
        {
          if (!conn.QueryHelper.IsAgentXPsAvailable())
            throw new MaintenancePlanException(ResMng.GetString("AgentIsNotStartedDesc"));

          var countPlans = conn.QueryHelper.ExecuteScalar(String.Format("select count(*) from msdb.dbo.sysmaintplan_plans where name = {0}", ScriptConsts.SingleQuotedStr(Name)));
          if (countPlans > 0 && (IsNew || isNameChanged))
            throw new MaintenancePlanException(String.Format(ResMng.GetString("ErrorPlanAlreadyExists"), Name));
        }
      }

    }

    /// <summary>
    /// Enables the engine flag on every engine-capable task that supports the extension, recording
    /// those that cannot be converted. The reporting options are enabled before any result is
    /// checked, so they stay enabled even when a warning follows. Warnings are thrown when the plan
    /// has no engine tasks or every one was already enabled. Unconvertible tasks are returned as
    /// text, or thrown when genException is set. An unsupported engine throws at once.
    /// </summary>
    public string ConvertToLiteSpeed(bool genException)
    {
      var result = String.Empty;
      if (LocalServerConnection.ServerInfo.LiteSpeedDescription.Supported)
      {
        var hasExtTask = false;
        var oldStyle = false;
        var existsErrorType = false;
        var errorTasks = new StringBuilder();
        foreach (CoreMaintenanceSubplan subplan in AllowedItems)
        {
          foreach (CorePlanTask task in subplan.AllowedItems)
          {
            var type = task.GetType();
            if (!ProxyLibrary.EngineTasks.Contains(type))
              continue;

            hasExtTask = true;
            if (task.LiteSpeedEnabled)
              continue;

            if (task.ExtendEngine)
            {
              task.LiteSpeedEnabled = true;
              oldStyle = true;
            }
            else
            {
              errorTasks.AppendFormat("\n Subplan: \"{0}\". Task: \"{1}\"", subplan.Name, task.Name);
              existsErrorType = true;
            }
          }
        }

        ReportOptions.LiteSpeedEnabled = true;
        if (!hasExtTask)
          throw new MaintenancePlanWarning(ResMng.GetString("OnlyBackupAndCleanupDesc"));

        if (!oldStyle && !existsErrorType)
          throw new MaintenancePlanWarning(ResMng.GetString("AlreadyConvertedDesc"));
        
        if (existsErrorType)
        {
          result = String.Format(ResMng.GetString("ItIsImpossibleToConvertDesc"), errorTasks);
          if (genException)
            throw new MaintenancePlanWarning(result);
        }
      }
      else
      {
        throw new MaintenancePlanException(ResMng.GetString("LiteSpeedMustBeInstalledDesc"));
      }

      return result;
    }

    /// <summary>
    /// Raises the generic plan-changed notification that IsChanged and Save use.
    /// </summary>
    private void NotifyPlanPropertyChanged()
    {
      SendNotifyPropertyChanged(new PropertyChangedEventArgs("PlanPropertyChanged"));
    }

    /// <summary>
    /// Loads an existing plan by copying ID, name and style from the description, reading the rest
    /// through the builder, and recording OriginalName. It is marked unchanged unless the first
    /// subplan still has schedules pending removal, which leaves it changed so the next save
    /// handles them.
    /// </summary>
    public void Open(IPlan plan)
    {
      if (plan == null)
        return;

      ID = plan.ID.ToString();
      Name = plan.Name;
      CreateOldStyle = plan.Legacy;

      DataGUISystem.Instance.Read(this);
      OriginalName = Name;

      var subplans = AllowedItems;
      if (subplans.Count <= 0)
      {
        MarkOld();
        return;
      }

      var subPlan = (CoreMaintenanceSubplan) subplans[0];
      var delList = subPlan.RemoveSchedule;
      if (ReferenceEquals(delList, null) || (delList.Count == 0))
        MarkOld();
    }

    public void Save(bool isNewStyle)
    {
      planDescription.CreateOldStyle = !isNewStyle;
      CheckValidateBeforeSave();

      if (IsChanged)
        CommitVersion = new Version(CommitVersion.Major, CommitVersion.Minor, CommitVersion.Build + 1, CommitVersion.Revision);

      DataGUISystem.Instance.Write(this);
      OriginalName = Name;
      Pack();
      MarkOld();

      NotifyPlanPropertyChanged();
      SendNotifyPropertyChanged(new PropertyChangedEventArgs("RefreshPlan"));
    }
    [Browsable(false)]
    public bool ExtendEngine
    {
      get { return IsExtendEngine(LocalServerConnection, CreateOldStyle); }
    }

    [Browsable(false)]
    public bool AllowedDeleteSubplan
    {
      get { return AllowedItems.Count > 1; }
    }

    [Browsable(false)]
    public int MaxNameLength
    {
      get { return 128; }
    }

    [Browsable(false)]
    public int MaxDescriptionLength
    {
      // Follows the stored style flag only, not the server checks in CreateOldStyle.
      get { return planDescription.CreateOldStyle ? 100 : 1024; }
    }

    [Browsable(false)]
    public IList OwnerList
    {
      get { return global::Quest.MaintenancePlan.PL.Utils.Objects.Owner.List(LocalServerConnection, Owner); }
    }

    /// <summary>
    /// Ignored during initialization, and listeners are notified only when the value actually
    /// changes.
    /// </summary>
    public override bool IsChanged
    {
      get { return base.IsChanged; }
      internal set
      {
        if (IsInitialize) return;
        if (base.IsChanged != value)
        {
          base.IsChanged = value;
          NotifyPlanPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Registry key path used by the delete script to remove per-job entries.
    /// </summary>
    private const String csLiteSpeedKey = @"SOFTWARE\Velrotia\SQLLiteSpeed\Engine\jobinfo";

    #region IPlanEdit Members

    IMPConnection IPlanEdit.Connection
    {
      get
      {
        return LocalServerConnection;
      }
    }

    EditMode IPlanEdit.Mode
    {
      get { return IsNew ? EditMode.Create : EditMode.Edit; }
    }

    /// <summary>
    /// ID must parse as a GUID; an empty or malformed ID makes Guid throw FormatException.
    /// </summary>
    Guid IPlanEdit.ID
    {
      get
      {
        return new Guid(ID);
      }
    }

    bool IPlanEdit.IsChanged()
    {
      return IsChanged;
    }

    string IPlanEdit.Name
    {
      get
      {
        return Name;
      }
      set
      {
        Name = value;
      }
    }

    /// <summary>
    /// For a saved plan, searches the parent server's plan list by case-insensitive name and
    /// returns null if none matches; this requires a parent server. A new plan gets a freshly built
    /// description flagged NewPlan.
    /// </summary>
    private IPlan thisPlan()
    {
      IPlan result = null;

      if (!IsNew)
      {
        var server = Parent as CoreServer;
        var list = server.MaintenancePlans;
        foreach (var plan in list)
        {
          if (String.Compare(plan.Name, Name, true) == 0)
          {
            result = plan;
            break;
          }
        }
      }
      else
      {
        // New Plan
        result = new MaintenanceDescription(new Guid(ID), Name, Owner, DateTime.Now,
            LocalServerConnection.ServerMajorVersion, CreateOldStyle, DateTime.MinValue, RunResult.Unknown, Parent as CoreServer);
        ((MaintenanceDescription) result).NewPlan = true;
      }

      return result;
    }

    /// <summary>
    /// IsNew is captured before Save, which ends in MarkOld, so the returned description reports
    /// whether the plan was new before this save.
    /// </summary>
    IPlan IPlanEdit.Save()
    {
      var isNew = IsNew;
      Save(!CreateOldStyle);

      var result = thisPlan();
      if (result != null)
        ((MaintenanceDescription) result).NewPlan = isNew;

      return result;
    }

    IPlan IPlanEdit.Plan
    {
      get { return thisPlan(); }
    }

    /// <summary>
    /// Unlike ConnectionList, this excludes the local connection and includes connections marked
    /// deleted.
    /// </summary>
    [Browsable(false)]
    public IList<IMPConnection> ExternalConnections
    {
      get
      {
        var conns = new List<IMPConnection>();
        foreach (var conn in connections)
          conns.Add(conn);

        return conns;
      }
    }

    [Browsable(false)]
    public IMPConnection ServerConnection
    {
      get { return LocalServerConnection; }
    }

    #endregion
  }
}
