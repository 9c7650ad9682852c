using System;
using System.Globalization;
using System.Xml;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject {
	/// <summary>
	/// The SSIS <see cref="DtsPackage"/> object. Represents a package that contains tasks, connection managers, event handlers, and variables that you can save to SQL Server.
	/// You can create packages programmatically, save them as *.dtsx files, and load the files to run them.
	/// For more information, see <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmldocument.aspx">XmlDocument Class</a>.
	/// </summary>
    internal class DtsPackage : DtsExecutable {
		/// <summary>
		/// Stays 0 when the package is built from XML that has no PackageFormatVersion property.
		/// </summary>
		private int packageFormatVersion;
		private readonly XmlDocument document;
		private readonly XmlNamespaceManager namespaceManager;

		/// <summary>
		/// The constructor of the package.
		/// </summary>
		/// <param name="version">Indicates the PackageFormatVersion.</param>
		public DtsPackage(int version)
			: this() {
			this.packageFormatVersion = version;
			return;
		}

		/// <summary>
		/// The constructor of the package.
		/// </summary>
		/// <param name="doc">The XML content of the package.</param>
		public DtsPackage(XmlDocument doc)
			: this() {
			this.document = doc;
			this.namespaceManager = new XmlNamespaceManager(this.document.NameTable);
			this.namespaceManager.AddNamespace(PERSIST_PREFIX, PERSIST_NAMESPACE);

            // Older layouts store the format version as a property of the root Executable;
            // Int32.Parse throws if its text is not an integer.
            XmlNode version = doc.SelectSingleNode("/DTS:Executable/DTS:Property[@DTS:Name=\"PackageFormatVersion\"]", this.NamespaceManager);
            if(!ReferenceEquals(version, null))
                this.packageFormatVersion = Int32.Parse(version.InnerText);
		}

		private DtsPackage()
			: base() {
			string domainName = Environment.UserDomainName;
			this.CreatorName = (String.IsNullOrEmpty(domainName) ? string.Empty : domainName + "\\") + Environment.UserName;
			this.CreatorComputerName = Environment.MachineName;
			// The "g" invariant pattern gives month/day/year with a 24-hour time, for example
			// "05/03/2024 14:07"; InitializeInnerObject parses it back with the same culture.
			this.CreationDate = DateTime.Now.ToString("g", CultureInfo.InvariantCulture);
			this.PackageType = DtsPackageType.SQLDBMaint;
			this.ProtectionLevel = DtsProtectionLevel.ServerStorage;
			// -1 lets the runtime pick the degree of parallelism; 0 must not be used.
			this.MaxConcurrentExecutables = -1;
			this.PackagePriorityClass = DtsPriorityClass.Default;
			this.VersionMajor = 1;
			this.VersionGUID = DtsCore.NewGuid();
			this.CheckpointFileName = string.Empty;
			this.SaveCheckpoints = false;
			this.CheckpointUsage = DtsCheckpointUsage.Never;
			this.LocaleID = CultureInfo.CurrentCulture.LCID;
			this.Connections = new DtsConnections(this);
			this.PackageVariables = new DtsPackageVariables(this);
			this.FailParentOnFailure = false;
			this.DesignTimeProperties = string.Empty;

			return;
		}

        /// <summary>
        /// Frees the resources.
        /// </summary>
        protected override void Free() {
			base.Free();
			// Variables and connections are disposed and cleared after the base has been freed, so
			// they are not available after Free.
			this.PackageVariables.Dispose();
			this.PackageVariables = null;
			this.Connections.Dispose();
			this.Connections = null;
			return;
		}

		/// <summary>
		/// Fired when the instance of this object makes changes.
		/// </summary>
		protected override void InitFromInnerObject() {
			base.InitFromInnerObject();
			CoreMaintenancePlan coreObject = this.InnerObject as CoreMaintenancePlan;
			if (coreObject != null) {
				this.VersionMajor = coreObject.CommitVersion.Major;
				this.VersionMinor = coreObject.CommitVersion.Minor;
				this.VersionBuild = coreObject.CommitVersion.Build;
				this.CreationDate = coreObject.CreateDate.ToString("g", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Initialize the inner objects' status.
		/// </summary>
		protected override void InitializeInnerObject() {
			base.InitializeInnerObject();
			CoreMaintenancePlan coreObject = this.InnerObject as CoreMaintenancePlan;
			if (coreObject != null) {
				coreObject.CommitVersion = new Version(String.Format(CultureInfo.InvariantCulture,
				                                              "{0}.{1}.{2}.0", VersionMajor, VersionMinor, VersionBuild));
                coreObject.CreateDate = DateTime.Parse(CreationDate, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Gets the XmlNamespaceManager Object.
		/// </summary>
		public override XmlNamespaceManager NamespaceManager {
			get {
				return this.namespaceManager;
			}
		}

	    /// <summary>
	    /// Fired when the instance of this object has been loaded from XML.
	    /// </summary>
	    protected override void OnLoadFromXML() {
			this.Connections.LoadFromXML();
			CoreMaintenancePlan coreObject = this.InnerObject as CoreMaintenancePlan;
			if (coreObject != null) {
				CoreConnection localServerConnection = coreObject.LocalServerConnection;
				// The first connection in the file is the local server connection: only its ID and
				// name are copied into the plan's existing local connection. Every other
				// connection gets the plan as its parent.
				if (this.Connections.Count > 0) {
					string id = this.Connections[0].Name;
					foreach (DtsConnection connection in this.Connections) {
						if (connection.Name.Equals(id)) {
							localServerConnection.ID = connection.ID;
							localServerConnection.Name = connection.Name;
						}
						else {
							((CoreConnection)connection.InnerObject).Parent = coreObject;
						}
					}
				}
			}
			// Connections are loaded before the base content so that tasks loaded afterwards can
			// resolve them.
			base.OnLoadFromXML();
			this.PackageVariables.LoadFromXML();
			XmlNode designTimeProperties = this.SelectSingleNode("DesignTimeProperties");
			if (!ReferenceEquals(designTimeProperties, null)) {
				this.DesignTimeProperties = designTimeProperties.InnerText;
			}
		}

		/// <summary>
		/// The ref Id.
		/// </summary>
		[
		DtsAttribute(90, "refId", 6),
		]
		public override string RefId {
			get {
				return "Package";
			}
		}

		/// <summary>
		/// True registers package configurations for the package at design time,
		/// or applies those configurations to the package at run time; false when configurations are disabled for the package.
		/// </summary>
		[
		DtsAttribute(220, "EnableConfig"),
		]
		public bool EnableConfigurations {
			get;
			set;
		}

		/// <summary>
		/// The package format version.
		/// </summary>
		[
		DtsAttribute(100, "PackageFormatVersion"),
		]
		public override int PackageFormatVersion {
			get {
				return this.packageFormatVersion;
			}
			set {
				this.packageFormatVersion = value;
				return;
			}
		}

		/// <summary>
		/// The version comments.
		/// </summary>
		[
		DtsAttribute(110, "VersionComments"),
		]
		public string VersionComments {
			get;
			set;
		}

        /// <summary>
        /// Name of the package creator.
        /// </summary>
        [
        DtsAttribute(120, "CreatorName"),
        ]
        public string CreatorName {
            get;
            set;
        }

        /// <summary>
        /// Name of the computer where the package was created.
        /// </summary>
        [
        DtsAttribute(130, "CreatorComputerName"),
        ]
        public string CreatorComputerName {
            get;
            set;
        }

        /// <summary>
        /// The date the package was created (CreatorDate DTS Property).
        /// </summary>
        [
        DtsAttribute(140, "CreationDate", DataType.DT_DATE),
        ]
        public string CreationDate {
            get;
            set;
        }

        /// <summary>
        /// The type (CreatorPackageProperty DTS Property) of the package: SQLDBMaint.
        /// </summary>
        [
        DtsAttribute(150, "PackageType"),
        ]
        public DtsPackageType PackageType {
            get;
            set;
        }

        /// <summary>
        /// The protection level of the package.
        /// </summary>
        [
        DtsAttribute(150, "ProtectionLevel"),
        ]
        public DtsProtectionLevel ProtectionLevel {
            get;
            set;
        }

        /// <summary>
        /// The number of tasks that can run at the same time.
        /// When the property is -1, the maximum number of tasks to be run in parallel is calculated as the number of processors on the computer, plus 2.
        /// When the property is 0, the package hangs, so do not set the value to 0. Default values is -1.
        /// </summary>
        [
        DtsAttribute(160, "MaxConcurrentExecutables"),
        ]
        public int MaxConcurrentExecutables {
            get;
            set;
        }

        /// <summary>
        /// The priority that is given to events that occur inside this package.
        /// </summary>
        [
        DtsAttribute(170, "PackagePriorityClass"),
        ]
        public DtsPriorityClass PackagePriorityClass {
            get;
            set;
        }

        /// <summary>
        /// The major version number of the package where major increments indicate a release of the package that is widely different than its previous version.
        /// </summary>
        [
        DtsAttribute(180, "VersionMajor"),
        ]
        public int VersionMajor {
            get;
            set;
        }

        /// <summary>
        /// The minor version number of the package where minor increments indicate a release of the package that contains changes from the previous version, but is not widely different than the last version.
        /// </summary>
        [
        DtsAttribute(190, "VersionMinor"),
        ]
        public int VersionMinor {
            get;
            set;
        }

        /// <summary>
        /// The build version number of the package where build increments indicate a release of the package after a bug fix.
        /// </summary>
        [
        DtsAttribute(200, "VersionBuild"),
        ]
        public int VersionBuild {
            get;
            set;
        }

        /// <summary>
        /// The version GUID of the package.
        /// </summary>
        [
        DtsAttribute(210, "VersionGUID"),
        ]
        public string VersionGUID {
            get;
            set;
        }

		/// <summary>
		/// The file name of the checkpoint.
		/// </summary>
		[
		DtsAttribute(240, "CheckpointFileName"),
		]
		public string CheckpointFileName {
			get;
			set;
		}

        /// <summary>
        /// True saves a checkpoint each time execution of a container finishes; false when no checkpoints are taken.
        /// </summary>
        [
        DtsAttribute(250, "SaveCheckpoints"),
        ]
        public bool SaveCheckpoints {
            get;
            set;
        }

        /// <summary>
        /// Indicates when the checkpoint is written.
        /// </summary>
        [
        DtsAttribute(260, "CheckpointUsage"),
        ]
        public DtsCheckpointUsage CheckpointUsage {
            get;
            set;
        }

        /// <summary>
        /// True prevents unused configurations from generating warning messages at design time; false causes warning messages to be generated.
        /// </summary>
        [
        DtsAttribute(270, "SuppressConfigurationWarnings"),
        ]
        public bool SuppressConfigurationWarnings {
            get;
            set;
        }

        /// <summary>
        /// Access to maintenance plan connections collection.
        /// </summary>
        [
        DtsAttribute(280, "ConnectionManager"),
        ]
        public DtsConnections Connections {
            get;
            private set;
        }

		/// <summary>
        /// The version of the package that last changed (LastModifiedProductVersion DTS Property).
		/// </summary>
		[
        DtsAttribute(290, "LastModifiedProductVersion", 3),
		]
		public string LastModifiedProductVersion {
			get;
			set;
		}

        /// <summary>
        /// Access to local package variables collection.
        /// </summary>
        [
        DtsAttribute(9000, "PackageVariable"),
        ]
        public DtsPackageVariables PackageVariables {
            get;
            set;
        }

        /// <summary>
        /// A place for developers to save and load a property(save as a text string property) to the package at design time.
        /// </summary>
        public string DesignTimeProperties {
            get;
            set;
        }

        /// <summary>
		/// Overrides the creation name.
		/// </summary>
		[
		DtsAttribute(10130, "CreationName"),
		]
		public override string CreationName {
			get {
				// Format versions 1 and 2 use the MSDTS prefix and later ones use SSIS, with a
				// suffix one less than the version; for example 2 gives "MSDTS.Package.1" and 3
				// gives "SSIS.Package.2".
				switch(this.PackageFormatVersion) {
					case 1:
					case 2:
						return string.Format("MSDTS.Package.{0}", this.PackageFormatVersion - 1);
					default:
						return string.Format("SSIS.Package.{0}", this.PackageFormatVersion - 1);
				}
            }
            // The setter ignores loaded values, so the creation name is always derived from the
            // format version.
            set {
                // Do not save
                return;	
            }
        }
    }
}
