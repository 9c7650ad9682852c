/*
 * Converts a core connection to and from an SSIS ConnectionManager XML element. On save, it writes
 * a Retain property, then the connection string with the password and application name removed.
 * Unless the connection uses Windows authentication, the password is written as a separate
 * property marked Sensitive. On load, the connection string is read from an attribute (format 6
 * and later) or from a property element (earlier formats). Any stored password is put back into
 * it, the application name is dropped, and the result is assigned to the core connection.
 * CreationName comes from ConnectionType through the static table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder {
	/// <summary>
	/// The SSIS Connection object. Represents a connection to a data source. A package can contain multiple connections. A connection can be accessed by its tasks and containers.
	/// </summary>
    [DtsElementName("ConnectionManager")]
    [DtsElementContainerName("ConnectionManagers")]
    internal class DtsConnection : DtsNativeObject
	{
		/// <summary>
		/// Mapping between connection type and SSIS CreationName.
		/// </summary>
		private static readonly Dictionary<CreateConnectionType, String> createConnectionType =
			new Dictionary<CreateConnectionType, String> {
				{CreateConnectionType.Odbc, "ODBC"},
				{CreateConnectionType.OleDb, "OLEDB"},
				{CreateConnectionType.Excel, "EXCEL"},
				{CreateConnectionType.Ado, "ADO"},
				{CreateConnectionType.AdoNetOleDb, "ADO.NET:OLEDB"},
				{CreateConnectionType.AdoNetSql, "ADO.NET:SQL"},
				{CreateConnectionType.SqlMobile, "SQLMOBILE"},
			};

	    /// <summary>
	    /// These are key names shared by the connection string builder calls and the XML property
	    /// names, so both sides agree on them.
	    /// </summary>
	    private const string PERSIST_Password = "Password";
	    private const string PERSIST_PWD = "PWD";
        private const string PERSIST_ConnectionString = "ConnectionString";
        private const string PERSIST_ApplicationName = "Application Name";

		/// <summary>
		/// The constructor of the connection.
		/// </summary>
		public DtsConnection()
			: base() {
			// Every new connection defaults to ADO.NET:SQL until ConnectionType is set.
			this.ConnectionType = CreateConnectionType.AdoNetSql;
		}

	    /// <summary>
	    /// Fired when the instance of this object makes changes.
	    /// </summary>
	    protected override void OnSaveToXML() {
			base.OnSaveToXML();
			CoreConnection coreConnection = InnerObject as CoreConnection;
			if(coreConnection == null) {
				return;
			}

			// A connection whose parent is a CoreServer counts as local. That choice changes how
			// the password property is named and quoted below.
			bool isLocal = coreConnection.Parent.GetType() == typeof(CoreServer);
            XmlNode objectData = this.CreateElement(PERSIST_ObjectData);
			this.ElementNode.AppendChild(objectData);

			XmlNode connectionManager = this.CreateElement("ConnectionManager");
			objectData.AppendChild(connectionManager);

            DtsCore.SaveProperty(connectionManager, "Retain", 0, DataType.EmptyFieldDataType);

            // The builder parses the stored string so individual keys can be removed before it is
            // written out.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder {ConnectionString = coreConnection.ConnectionString};

		    // With Windows authentication no user name or password is written.
		    if(coreConnection.WinAuthentication)
		        builder.Remove("User ID");
		    else {
                string pwd = coreConnection.Password;
		        // Local connections get the name "password" and a single-quoted value. Other
		        // connections get the name "PWD" and the raw value.
		        XmlNode pwdNode = DtsCore.SaveProperty(connectionManager,
		                                               PERSIST_Password,
		                                               isLocal ? PERSIST_Password.ToLowerInvariant() : PERSIST_PWD,
		                                               isLocal ? ScriptConsts.SingleQuotedStr(pwd) : pwd, DataType.EmptyFieldDataType);
		        // Marks the password node Sensitive="1" so it is flagged apart from ordinary
		        // properties.
		        XmlAttribute attribute = this.ElementNode.OwnerDocument.CreateAttribute("Sensitive");
		        pwdNode.Attributes.Append(attribute);
		        attribute.Value = "1";
		    }

		    // The password is removed in both branches, so it is never written inside the
		    // ConnectionString value.
		    builder.Remove(PERSIST_Password);
            builder.Remove(PERSIST_ApplicationName);

            DtsCore.SaveProperty(connectionManager, PERSIST_ConnectionString, builder.ConnectionString, DataType.EmptyFieldDataType);
		}

	    /// <summary>
	    /// Fired when the instance of this object makes changes.
	    /// </summary>
	    protected override void OnLoadFromXML() {
			base.OnLoadFromXML();
			CoreConnection coreConnection = InnerObject as CoreConnection;
			if(coreConnection == null) {
				return;
			}

			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder {
			                                                                 ConnectionString =
			                                                                     GetConnectionString(PERSIST_PROPERTY, PERSIST_ConnectionString)
			                                                             };
            
            // Reads the Password element whose Name is "PWD". An empty or missing value leaves any
            // password already in the parsed string unchanged.
            string password = GetValue(PERSIST_Password, PERSIST_PWD);
		    if (!string.IsNullOrEmpty(password))
		        builder.Password = password;
            
		    // The application name is stripped on load as on save, so it never reaches the core
		    // connection.
		    builder.Remove(PERSIST_ApplicationName);

		    coreConnection.ConnectionString = builder.ConnectionString;
		}

        private string GetValue(string property, string key)
        {
            // For example, GetValue("Password", "PWD") selects
            // DTS:ObjectData/DTS:ConnectionManager/DTS:Password[@DTS:Name="PWD"]. A missing node
            // yields an empty string.
            XmlNode node = ElementNode.SelectSingleNode(ScriptConsts.Format("DTS:ObjectData/DTS:ConnectionManager/DTS:{0}[@DTS:Name=\"{1}\"]", property, key),
                                                        NamespaceManager);

            return node == null ? string.Empty : node.InnerText;
        }

        private string GetConnectionString(string property, string key)
        {
            // From format 6 on, the connection string is stored as a namespaced attribute of the
            // ConnectionManager element instead of a named property element.
            if (PackageFormatVersion >= 6)
            {
                XmlNode node = ElementNode.SelectSingleNode("DTS:ObjectData/DTS:ConnectionManager", NamespaceManager);
                if (!ReferenceEquals(node, null) && !ReferenceEquals(node.Attributes, null))
                {
                    XmlNode attr = node.Attributes.GetNamedItem(key, PERSIST_NAMESPACE);
                    if (!ReferenceEquals(attr, null))
                        return attr.Value;
                }

                // A missing node or attribute gives an empty connection string rather than null.
                return string.Empty;
            }

            return GetValue(property, key);
        }

        /// <summary>
		/// The connection type.
		/// </summary>
		public CreateConnectionType ConnectionType {
			get;
			set;
		}

		/// <summary>
		/// The ref Id.
		/// </summary>
		[
		DtsAttribute(90, "refId", 6),
		]
		public override string RefId {
			get {
				return base.RefId;
			}
		}

		/// <summary>
		/// The creation name.
		/// </summary>
		[
		DtsAttribute(10130, "CreationName"),
		]
		public override string CreationName {
			get {
				// A ConnectionType that is not in the table makes the dictionary indexer throw
				// KeyNotFoundException.
				return createConnectionType[this.ConnectionType];
			}
			// The setter drops the value, so a CreationName read from XML never changes
			// ConnectionType.
			set {
				// Do not save
				return;
			}
		}

		/// <summary>
		/// True to delay connection validation until run time; false to enable the connection manager to validate itself during package validation. The default value is false.
		/// </summary>
		[
		DtsAttribute(100, "DelayValidation"),
		]
		public bool DelayValidation {
			get;
			set;
		}
    }
}
