/*
 * Represents one SQL Server connection setting: a SqlConnectionStringBuilder holds every option,
 * and a SqlConnection is created lazily from it. Changing any option resets the live connection,
 * the cached server info, the query helper and the loaded child list, so the next access rebuilds
 * them from the new settings. Connect and Disconnect share a reference count under SyncRoot, so
 * nested callers use one open connection and it closes only when the last holder leaves. The
 * children are DatabaseDescription items fetched through QueryHelper. ConnectionList is a typed
 * collection of these connections owned by a maintenance plan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using Quest.MaintenancePlan.PL.Data;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Base;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
	[Serializable]
    [Quest.MaintenancePlan.PL.ResManager.ClassDescriptionRes("ConnectionDesc")]
    [Quest.MaintenancePlan.PL.Attributes.ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.ConnectionForm")]
    public sealed class CoreConnection 
        : SqlElementCollection, IMPConnection, IBaseConnection
    {
		#region Для внутреннего пользования
        /// <summary>
        /// Single source of every connection option; each setting property below writes into it,
        /// and Connection builds its SqlConnection from its string.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
		private readonly SqlConnectionStringBuilder builder;
        [NonSerialized]
        [NotPersistent]
		private SqlConnection connection;	
		/// <summary>
		/// Number of Connect calls not yet matched by Disconnect; the connection is closed only
		/// when this returns to zero.
		/// </summary>
		private int refCount = 0;
        [NonSerialized]
        [NotPersistent]
		private QueryHelper connectionHelper;
        [NonSerialized]
        private ConnectionServerInfo connectionServerInfo;
        /// <summary>
        /// Snapshot taken by SaveState so UndoChanges can put the previous settings back.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
        private string storeConnectionString;

        protected override void SaveState()
        {
            this.storeConnectionString = this.builder.ConnectionString;

            base.SaveState();
        }

        protected override void UndoChanges()
        {
            base.UndoChanges();

            // Restores through the builder directly rather than the ConnectionString setter, so no
            // ResetConnection or change notification happens here.
            this.builder.ConnectionString = this.storeConnectionString;
        }

        public SQLVersion LocalServerVersion
        {
            // Reading this goes through ServerInfo, so it may query the server the first time.
            get { return (SQLVersion)this.ServerMajorVersion; }
        }
        #endregion

        #region конструкторы 
        /// <summary>
        /// Defaults are Windows authentication, the master catalog, MARS and pooling; children are
        /// typed as DatabaseDescription.
        /// </summary>
        public CoreConnection()
			: base(typeof(DatabaseDescription))
		{
            DoNotSaveChild = true;
		    builder			            = new SqlConnectionStringBuilder();
			builder.IntegratedSecurity	= true;
			builder.ApplicationName	    = Settings.ApplicationName;
			builder.MultipleActiveResultSets = true;
			builder.InitialCatalog		= "master";
			builder.Pooling				= true;
		}
		#endregion

        protected override object GetChildElementList()
        {
            return this.QueryHelper.ExecuteList<DatabaseDescription>(new object[0]);
        }

        public IList<Operator> GetOperators()
        {
            return this.QueryHelper.ExecuteList<Operator>(new object[0]);
        }

        public ArrayList GetDatabases()
        {
            return this.GetDatabases(true);
        }

        public ArrayList GetDatabases(bool refresh)
        {
            // With refresh false, the list is reloaded only when nothing has been loaded yet.
            if (refresh || this.AllowedItems.Count == 0)
                this.RefreshChild();
            // Returns a new ArrayList, so callers can change it without touching AllowedItems.
            return new ArrayList((ICollection)this.AllowedItems);
        }

        public ArrayList GetSystemDatabase()
        {
            ArrayList res = new ArrayList();
            // Uses the cached list without forcing a reload, then keeps only entries flagged as
            // system databases.
            foreach (DatabaseDescription database in this.GetDatabases(false))
            {
                if (database.IsSystem)
                    res.Add(database);
            }
            return res;
        }

        public string GetConnectionString()
        {
            return this.ConnectionString;
        }

        protected override void Free()
        {
            this.ResetConnection();
            base.Free();
        }

		/// <summary>
		/// Clears everything tied to the current settings so the next access rebuilds it. When no
		/// SqlConnection has been created yet, nothing is cleared, including a cached helper or
		/// server info.
		/// </summary>
		internal void ResetConnection()
		{
			lock(SyncRoot)
			{
				if (this.connection!=null)
				{
					// Forcing the count to 1 makes the following Disconnect drop it to 0 and close
					// the connection, however many Connect calls are still outstanding.
					refCount = 1;
					this.Disconnect();
					this.connection.Dispose();
					this.connection = null;

                    if (!ReferenceEquals(this.connectionServerInfo, null))
                    {
                        this.connectionServerInfo.Dispose();
                        this.connectionServerInfo = null;
                    }

                    this.connectionHelper = null;
                    // Drops the loaded databases, since they belong to the old server or settings.
                    this.Clear();
				}
			}
		}

        #region публичные свойства
        /// <summary>
		/// Gets Connection object based on connectionString.
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				// Created under the lock from the builder's current string; the reference is
				// returned after the lock is released.
				lock(this.SyncRoot)
					if (this.connection == null)
						this.connection = new SqlConnection(this.builder.ConnectionString); 				
				return this.connection;
			}
		}


        public ConnectionServerInfo ServerInfo
        {
            get
            {
                // Fetched once and cached until ResetConnection.
                if(this.connectionServerInfo == null)
                {
                    try
                    {
                        this.connectionServerInfo = this.QueryHelper.GetServerDescription();
                    }
                    catch
                    {
                        // On failure an empty info object is cached before rethrowing, so later
                        // reads return it without querying again until the connection is reset.
                        this.connectionServerInfo = new ConnectionServerInfo();
                        throw;
                    }
                }
                return this.connectionServerInfo;
            }
        }

        [Bindable(false)]
        public Version Engine
        {
            get
            {
                return this.ServerInfo.LiteSpeedDescription.EngineVersion;
            }
        }

        [Bindable(false)]
        public string ServerVersion
        {
            get
            {
                return this.ServerInfo.ProductVersion;
            }
        }
        
        [Bindable(false)]
        public int ServerMajorVersion
        {
            get
            {
                return this.ServerInfo.Version;
            }
        }

        public override bool IgnoreCase
        {
            get
            {
                // Reads only the cached info and never triggers a query: false until ServerInfo
                // has been loaded. The setter passes to the base, but this getter does not read
                // the base value.
                return !ReferenceEquals(this.connectionServerInfo, null) && !this.connectionServerInfo.CaseSensitive;
            }
            protected internal set
            {
                base.IgnoreCase = value;
            }
        }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        [Bindable(false)]
        public string UserName
        {
            get
            {
                return this.ServerInfo.LoginName;
            }
        }

        /// <summary>
        /// Gets Connection String.
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        public string ConnectionString
        {
            get { return this.builder.ConnectionString; }
            set
            {
                // Null is stored as empty. The comparison ignores case, so "Server=A" over
                // "server=a" is treated as no change and does not reset the connection.
                value = value ?? string.Empty;
                if (string.Compare(this.builder.ConnectionString, value, true) != 0)
                {
                    this.builder.ConnectionString = value;
                    
					this.ResetConnection();
                    
					this.OnPropertyChanged();
                }
            }
        }

        public bool IsOpen
        {
            // Bitwise test of the state flags; reading Connection creates the SqlConnection if
            // there is none.
            get { return (ConnectionState.Open == (ConnectionState.Open & this.Connection.State)); }
        }
        #endregion

        #region мембера соединения
        /// <summary>
		/// Opens the database connection.
		/// </summary>
		public void Connect()
		{
			lock(SyncRoot)
			{
				// Opens only when nobody holds the connection or it was closed in the meantime;
				// the count is set back to 0 so the increment below makes it 1. Example: two
				// nested Connect calls give 2, the first Disconnect leaves 1 and the connection
				// open, the second gives 0 and closes it.
				if (refCount == 0 || !this.IsOpen)
				{
					try
					{
						if (!this.IsOpen)
                            this.Connection.Open();
						refCount = 0;			
					}
					catch(Exception ex)
					{
						// On failure the connection is reset and the error logged, then the inner
						// exception is rethrown when there is one, otherwise the original.
						this.ResetConnection();
						Settings.WriteLog(ex, EnumSeverity.FALTAL);
                        if (ex.InnerException != null)
                            throw ex.InnerException;
                        throw;
					}
				}
				refCount++;			
			}
		}

		/// <summary>
		/// Closes database connection.
		/// </summary>
		public void Disconnect()
		{
			lock(SyncRoot)
			{
				// A Disconnect with no matching Connect leaves the count at 0 and does nothing.
				if (refCount>0)
				{
					refCount--;
					if (refCount == 0 && IsOpen)                    
					{
                        this.Connection.Close();
					}
				}
			}
		}
        #endregion

        #region Public нстании QueryHelper
        public QueryHelper QueryHelper
		{
			get
			{	
				// Created lazily and bound to this connection; ResetConnection clears it so a new
				// one is made after settings change.
				if(this.connectionHelper == null)
					this.connectionHelper = new QueryHelper(this);
				return this.connectionHelper;	
			}
		}
        #endregion

        #region Public методы QueryHelper
        internal static SqlCommand GetSqlCommand(string query, SqlConnection thisConnection)
        {
            return new SqlCommand(query, thisConnection);
        }

        /// <summary>
        /// Opens the given connection if needed without touching any reference count; the caller
        /// owns closing it.
        /// </summary>
        internal static CoreSafeReader ExecuteReader(string query, SqlConnection thisConnection)
        {
            if (ConnectionState.Open != (ConnectionState.Open & thisConnection.State))
                thisConnection.Open();
            return new CoreSafeReader(GetSqlCommand(query, thisConnection).ExecuteReader());
        }
		
		internal SqlCommand GetSqlCommand(string query)
		{
            return GetSqlCommand(query,this.Connection);
		}

        internal object ExecuteScalar(string query)
        {
			// Connect and Disconnect bracket the command, so the connection closes afterwards if
			// this was its only holder.
			Connect();
			try{ return this.GetSqlCommand(query).ExecuteScalar();}
			finally{Disconnect();}
        }

        internal CoreSafeReader ExecuteReader(string query)
        {
            // Connect is called only when closed and no Disconnect follows, because the returned
            // reader needs the connection to stay open; that count increment remains outstanding.
            if (!this.IsOpen)
                this.Connect();
            return new CoreSafeReader(this.GetSqlCommand(query).ExecuteReader());
        }

        internal int ExecuteNonQuery(string query)
        {
			Connect();
			try{ return this.GetSqlCommand(query).ExecuteNonQuery();}
			finally{Disconnect();}
        }
        #endregion

        #region публичные свойства
        [Bindable(true)]
        [OrderXml(1040)]
        public bool WinAuthentication
        {
            get { return this.builder.IntegratedSecurity; }
            set 
            {
                // Every setting setter follows the same pattern: write only on a real change,
                // reset the connection, then raise the property change.
                if (this.builder.IntegratedSecurity != value)
                {
                    this.builder.IntegratedSecurity = value;
                    
					this.ResetConnection();
                   
					this.OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
		/// Gets instance name.
		/// </summary>
		[Bindable(true)]
        [OrderXml(1050)]
        public string ServerName
        {
            get { return this.builder.DataSource; }
            set
            {
                value = value ?? string.Empty;
                if (string.Compare(this.builder.DataSource, value, true) != 0)
                {
                    this.builder.DataSource = value;
                    // With Windows-only authentication the connection's Name follows the server
                    // name.
                    if (this.OnlyWinAuthentication)
                        this.Name = value;

                    this.ResetConnection();
                    
					this.OnPropertyChanged();
                }
            }
        }

        [Bindable(true)]
        [OrderXml(1070)]
        public string Login
        {
            get 
            { 
                // Under Windows authentication this reports empty even when the builder still
                // holds a user id.
                return this.WinAuthentication ? string.Empty : this.builder.UserID;
            }
            set 
            {
                value = value ?? string.Empty;
                if (string.Compare(this.builder.UserID, value, true) != 0)
                {
                    // Resets before writing, unlike the other setters; either order leaves the
                    // builder updated and the connection cleared before any new use.
                    this.ResetConnection();
                    this.builder.UserID = value; 
                    this.OnPropertyChanged();
                }
            }
        }

        [PasswordPropertyText(true)]
        [Bindable(true)]
        [OrderXml(1080)]
        public string Password
        {
            get 
            { 
                return this.WinAuthentication ? string.Empty : this.builder.Password;
            }
            set 
            {
                value = value ?? string.Empty;
                if (string.Compare(this.builder.Password, value, true) != 0)
                {
                    this.builder.Password = value;
                    this.ResetConnection();
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
		/// Gets / sets catalog name.
		/// </summary>
		[Bindable(true)]
        [OrderXml(1060)]
        public string Database
        {
            get { return this.builder.InitialCatalog; }
            set
            {
                value = value ?? string.Empty;
                if (string.Compare(this.builder.InitialCatalog, value, true) != 0)
                {
                    this.builder.InitialCatalog = value;

                    this.ResetConnection();

					this.OnPropertyChanged();
                }
            }
        }

        #endregion

        public override string ToString()
        {
            return this.Name;
        }

        [Bindable(true)]
        [OrderXml(1020)]
        [Browsable(true)]
        public override string ID 
        { 
            get { return base.ID; } 
            set { base.ID = value; } 
        }
        
        [Bindable(true)]
        [OrderXml(1010)]
        [Browsable(true)]
        public override string Name 
        { 
            get { return base.Name; } 
            set { base.Name = value; } 
        }

        [Bindable(true)]
        [OrderXml(1030)]
        [Browsable(true)]
        public override string Description 
        { 
            get { return base.Description; } 
            set { base.Description = value; } 
        }

        #region Текущее соединение
        /// <summary>
        /// Set by the owner; when true it disables SQL authentication and name editing and ties
        /// Name to ServerName.
        /// </summary>
        [Bindable(true)]
        [Browsable(false)]
        public bool OnlyWinAuthentication { get; set; }

        [Bindable(true)]
        [Browsable(false)]
        public bool WinAuthenticationEnabled { get { return true; } }

        [Bindable(true)]
        [Browsable(false)]
        public bool SQLAuthenticationEnabled { get { return !this.OnlyWinAuthentication; } }

        [Bindable(true)]
        [Browsable(false)]
        public bool AllowEditName
        {
            get 
            { 
                bool res = true;
                // Name editing is refused for the parent server's own local connection, matched by
                // name, and whenever only Windows authentication is allowed.
                CoreServer coreServer = this.Parent as CoreServer;
                if (coreServer != null)
                    res = !coreServer.isLocalConnection(this.Name);
                return  res && !this.OnlyWinAuthentication;
            }
        }

        [Bindable(true)]
        [Browsable(false)]
        public bool AuthenticationPwd
        {
            get { return !this.WinAuthentication && !this.OnlyWinAuthentication; }
            // Stores the inverse into WinAuthentication, which resets the connection on change.
            set { this.WinAuthentication = !value; }
        }

		[Bindable(true)]
		[Browsable(false)]
		public bool IsValidateName
		{
			get { return !string.IsNullOrEmpty(Name); }
		}

        [Bindable(true)]
        [Browsable(false)]
        protected override bool GetValidate()
        {
			// Valid needs the base check, a Name and a ServerName; with SQL authentication a Login
			// is also required. Example: server "." with SQL auth and empty Login fails, the same
			// with Windows auth passes.
			bool res = base.GetValidate() && this.IsValidateName && !string.IsNullOrEmpty(this.ServerName);
			if (res && !this.WinAuthentication)
				res = !string.IsNullOrEmpty(this.Login);
			return res;
        }
        
        #endregion
    }

    [Serializable]
    [Quest.MaintenancePlan.PL.ResManager.ClassDescriptionRes("ConnectionListDesc")]
    [Quest.MaintenancePlan.PL.Attributes.ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.ManageConnectionsForm")]
    public class ConnectionList : ElementList<CoreConnection>
    {
        /// <summary>
        /// Typed list of connections whose parent is the given maintenance plan.
        /// </summary>
        public ConnectionList(CoreMaintenancePlan parent)
            : base(parent)
        { }
    }
}
