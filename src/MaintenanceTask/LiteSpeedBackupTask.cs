using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.Interfaces.TSM;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Enumerations = Quest.MaintenancePlan.PL.Enumerations;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
    /// <summary>
    /// LiteSpeed Backup object
    /// </summary>
    [Serializable]
    [DatabaseMaintenanceClass( SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedBackupTask" )]
    [DatabaseMaintenanceClass( SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceBackupTask" )]
    [ClassEditGUI( "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.BackupEditUI" )]
    [ClassEditControl( PlanTabs.Main, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.BackupGeneralCtrl" )]
    [ClassEditControl( PlanTabs.General, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.BackupOptionsCtrl" )]
    [ClassEditControl( PlanTabs.Advanced, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.BackupLiteSpeedCtrl" )]
    [VersionTask]
    [ResManager.ClassDescriptionRes( "BackupTaskDesc" )]
    [ResManager.BitmapRes( "LiteSpeedBackupTaskImg", true )]
    [ResManager.BitmapRes( "LiteSpeedBackupTaskIco", false )]
    [ScriptTask( "-BkUpDB" )]
    [ScriptTask( "-BkUpLog" )]
    public class LiteSpeedBackupTask:BackupTask
    {
        /// <summary>
        /// Type name returned by CreationMaintenanceClass for engines older than Version500; there
        /// it gets an assembly-qualified suffix built from the engine version.
        /// </summary>
        internal const string oldMaintenanceClass = "Quest.SqlServer.MaintenancePlanTasks.DbMaintenanceLiteSpeedBackupTask";
        /// <summary>
        /// Timestamp format for native backup names: four-digit year down to seconds, fourteen
        /// digits with no separators, formatted with the invariant culture so the result does not
        /// depend on the machine's locale.
        /// </summary>
        private const string csFormatBackup = "yyyyMMddHHmmss";
        /// <summary>
        /// Placed between database name and timestamp, so a native backup of a database named Sales
        /// is named Sales_backup_ followed by the fourteen timestamp digits.
        /// </summary>
        private const string csBackupAddition = "_backup_";
        /// <summary>
        /// Category text for the property grid; the Category attributes below spell out the same
        /// literal instead of referring to this constant.
        /// </summary>
        public const string csLiteSpeedCategory = "LiteSpeed options";
        /// <summary>
        /// Upper bound used once a loaded level already exceeds MaxNewCompressionLevel, so a stored
        /// level such as 10 stays within range instead of being cut down to 8 by the
        /// CompressionLevel setter.
        /// </summary>
        private const int MaxOldCompressionLevel = 11;
        /// <summary>
        /// Normal upper bound for CompressionLevel; with this bound the setter turns 12 into 8 and
        /// -2 into 0.
        /// </summary>
        private const int MaxNewCompressionLevel = 8;
        /// <summary>
        /// Name of the child element that holds tsmStorage in plan XML; OnSaveToXML writes it and
        /// OnLoadFromXML reads every element with this name.
        /// </summary>
        private const string TSMXMLKey = "TSMStorage";

        /// <summary>
        /// The numeric engine options start at -1, and SetScript assigns each only when its switch
        /// is present, so a script without the switch leaves -1 for GetScript to hand to
        /// SqlBackupBuilder.
        /// </summary>
        private int affinity = -1;
        private int bufferCount = -1;
        private int backupThreads = -1;
        private string comment = string.Empty;
        private long maxTransferSize = -1;
        private string password = string.Empty;
        private PriorityType priority = PriorityType.InValid;
        /// <summary>
        /// Starts at InValid, a value that PriorityList does not offer; SetScript and
        /// LoadDefaultValues replace it only under their own conditions.
        /// </summary>
        private int throttle = -1;
        private int diskRetryCount = -1;
        private int diskRetryWait = -1;
        /// <summary>
        /// Both SmartDisk option flags start true, but SetScript sets each from the mere presence
        /// of its switch, so loading a script without -SDDupBk or -SDAdvPrs turns them off.
        /// </summary>
        private bool smartDiskDublicateBackup = true;
        private bool smartDiskAdvProccessing = true;
        /// <summary>
        /// Kept within 0..MaxCompressionValue by the CompressionLevel setter; SetScript and
        /// CheckAfterLoad also read the field directly to choose maxCompressionValue.
        /// </summary>
        private int compressionLevel;
        /// <summary>
        /// Upper bound used by the CompressionLevel setter through MaxCompressionValue; SetScript
        /// and CheckAfterLoad recompute it from the current level, 11 when the level is above 8 and
        /// 8 otherwise.
        /// </summary>
        private int maxCompressionValue = MaxNewCompressionLevel;
        private TSMCoreClass tsmStorage;
        private SmartDisk smartDisk;
        private bool optimizeOLRSpeed;
        /// <summary>
        /// Raw double-click flag; the public DblClick getter returns it only while
        /// CanChangeDlbClick holds, and UpdatePhisycalDestination reads it under the same
        /// condition.
        /// </summary>
        private bool dblClick = false;
        /// <summary>
        /// Raw stubloader-only flag; DblClickStubloaderOnly reports it only together with an
        /// effective DblClick.
        /// </summary>
        private bool dblClickStubloaderOnly = false;
        private EncryptionLevelType encryptionLevel;
        /// <summary>
        /// The initial template equals BackupFileFormatTemplate for non-TSM media; the
        /// BackupPhisycalDestinationType setter swaps it for the other default while it still
        /// equals the current one.
        /// </summary>
        private string backupFileTemplate = "%D_%T_%Y-%m-%d-%H%M%S.%EXT%";
        private LoggingType logging;
        /// <summary>
        /// Both path lists are readonly and their setters copy items into them, so a reference
        /// obtained from MirrorPathList or AttachedList keeps reflecting later loads and
        /// assignments.
        /// </summary>
        private readonly ArrayList mirrorPathList = new ArrayList();
        private readonly ArrayList attachedList = new ArrayList();
        private bool secureBackup;
        /// <summary>
        /// Read by UpdateFileMask, which derives a template from it through
        /// CustomSuffix.ConvertToTemplate when no template is set.
        /// </summary>
        private string timestampSuffix = CustomSuffix.DefaultSuffix;
        private bool shrinkLog;
        private bool smartDiskDoNotDudlicateForResores;
        private Reliability reliability;
        private AdaptiveCompression adaptiveCompression;

        /// <summary>
        /// Patterns returned by BackupFileFormat: index 0, with a {0} placeholder, for ordinary
        /// media and index 1, without it, for both TSM destination types.
        /// </summary>
        private static readonly string[] backupFormat = new string[]
             {
                 "<Database>_<Type>_{0}.<Ext>",
                 "<Database>_<Type>.<Ext>"
             };

        /// <summary>
        /// Maintenance class name for creation
        /// </summary>
        public override string CreationMaintenanceClass()
        {
            // The engine version comes from the plan's local server connection rather than
            // TaskConnection; below Version500 in LiteSpeedEnabled mode the old type name is
            // returned, assembly-qualified with the engine's Major, Minor and Build and a revision
            // of zero.
            Version engine = Plan.LocalServerConnection.Engine;
            if ( LiteSpeedEnabled && engine.CompareTo( ScriptConsts.Version500 ) < 0 )
            {
                return oldMaintenanceClass + ScriptConsts.Format(
                    ", Quest.SqlServer.MaintenancePlanTasks, Version={0}.{1}.{2}.0, Culture=neutral, PublicKeyToken=c862883b2ae69822",
                    new object[] { engine.Major, engine.Minor, engine.Build } );
            }
            // Every other case, a disabled extended mode or an engine at Version500 or later, uses
            // the base choice.
            return base.CreationMaintenanceClass();
        }

        /// <summary>
        /// Create child storages
        /// </summary>
        protected override void OnAfterConstruction()
        {
            // Base construction runs first; afterwards both children are created with this task as
            // their Parent, and all other members use tsmStorage and smartDisk without checking
            // for null.
            base.OnAfterConstruction();
            tsmStorage = new TSMCoreClass { Parent = this };
            smartDisk = new SmartDisk { Parent = this };
        }

        /// <summary>
        /// Accepts a child whose exact runtime type is TSMCoreClass or SmartDisk; classes derived
        /// from them and every other element are left to the base decision.
        /// </summary>
        protected override bool OnAppendChild( Element child )
        {
            Type childType = child.GetType();
            return childType == typeof( TSMCoreClass ) || childType == typeof( SmartDisk ) || base.OnAppendChild( child );
        }

        /// <summary>
        /// Load the object from script parameters
        /// </summary>
        internal override void SetScript( string key, ScriptParser parser )
        {
            // The init bracket opens before any property is touched, and EndInit sits in the
            // finally block, so the bracket is closed even when a parser read throws halfway
            // through.
            BeginInit();
            try
            {
                // The base reads its own switches first, which matters because later steps read
                // values set there, for example BackupPhisycalDestinationType when deciding
                // tsmStorage.IsArchive.
                base.SetScript( key, parser );
                // Read unconditionally; the Comment setter turns a null into an empty string and
                // ignores case when comparing.
                Comment = parser.ReadString( "-Comment" );
                // These optional switches are assigned only when present, so an absent switch
                // keeps whatever value the property already held, -1 on a fresh task.
                if ( parser.Contains( "-Affinity" ) )
                    Affinity = parser.ReadInteger( "-Affinity" );
                if ( parser.Contains( "-Threads" ) )
                    BackupThreads = parser.ReadInteger( "-Threads" );
                if ( parser.Contains( "-Priority" ) )
                    Priority = (PriorityType)parser.ReadInteger( "-Priority" );
                if ( parser.Contains( "-Throttle" ) )
                    Throttle = parser.ReadInteger( "-Throttle" );
                if ( parser.Contains( "-BufferCount" ) )
                    BufferCount = parser.ReadInteger( "-BufferCount" );
                if ( parser.Contains( "-MaxTransferSize" ) )
                    MaxTransferSize = parser.ReadInteger( "-MaxTransferSize" );

                // A numeric level wins: when both -CompressionLevel and -AdaptiveCompression are
                // present only the level is used, and adaptiveCompression keeps its earlier value.
                // The level is clamped against the MaxCompressionValue in effect at this point,
                // because maxCompressionValue is recomputed only further down.
                if ( parser.Contains( "-CompressionLevel" ) )
                {
                    CompressionLevel = parser.ReadInteger( "-CompressionLevel" );
                }
                else if ( parser.Contains( "-AdaptiveCompression" ) )
                {
                    // After trimming and lowering, only the text size selects
                    // WithBetterCompression; any other text, an empty one included, selects
                    // WithFasterCompression. The field is set directly, so no property change is
                    // raised.
                    string compression = parser.ReadString( "-AdaptiveCompression" ).Trim().ToLowerInvariant();
                    adaptiveCompression = compression.Equals( "size" )
                                              ? AdaptiveCompression.WithBetterCompression
                                              : AdaptiveCompression.WithFasterCompression;
                }

                // The -X parameters form name and value pairs: for DISK_RETRY_COUNT, 3,
                // DISK_RETRY_WAIT, 10 the loop sets a retry count of 3 and a wait of 10. Names
                // match after trimming and upper-casing, unknown names are skipped, and a name
                // whose next token is missing or not an integer leaves that token to be examined
                // as a name on the next pass.
                if ( parser.Contains( "-X" ) )
                {
                    string[] ioFlags = parser.Params( "-X" );
                    if ( ioFlags != null )
                    {
                        for ( int i = 0; i < ioFlags.Length; i++ )
                        {
                            int flagValue;
                            switch ( ioFlags[ i ].Trim().ToUpperInvariant() )
                            {
                                case "DISK_RETRY_COUNT":
                                    if ( i + 1 < ioFlags.Length && int.TryParse( ioFlags[ i + 1 ], out flagValue ) )
                                    {
                                        DiskRetryCount = flagValue;
                                        // Skips the consumed number so it is not taken as the next
                                        // flag name.
                                        i++;
                                    }
                                    break;
                                case "DISK_RETRY_WAIT":
                                    if ( i + 1 < ioFlags.Length && int.TryParse( ioFlags[ i + 1 ], out flagValue ) )
                                    {
                                        DiskRetryWait = flagValue;
                                        i++;
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Read without a presence check and cast to Reliability; the getter hides the
                // stored flags unless IsReliability holds.
                Reliability = (Reliability)parser.ReadInteger( "-Reliability" );
                // Presence alone turns optimisation on, and absence sets it to false rather than
                // keeping the earlier value.
                OptimizeOLRSpeed = parser.Contains( "-OPTOLR" );
                // Presence of -DblClick enables double-click output, and its integer value above 1
                // also selects stubloader-only: 2 sets both flags, 1 sets only dblClick. Both
                // fields are written directly, so the extension update in the DblClick setter does
                // not run here.
                dblClick = parser.Contains( "-DblClick" );
                if ( dblClick )
                    dblClickStubloaderOnly = parser.ReadInteger( "-DblClick" ) > 1;
                if ( parser.Contains( "-Logging" ) )
                    Logging = (LoggingType)parser.ReadInteger( "-Logging" );
                if ( parser.Contains( "-CryptLevel" ) )
                    EncryptionLevel = (EncryptionLevelType)parser.ReadInteger( "-CryptLevel" );

                // Recomputes the bound from the level just loaded, so a level of 10 yields 11 and
                // a level of 5 yields 8.
                maxCompressionValue = compressionLevel > MaxNewCompressionLevel ? MaxOldCompressionLevel : MaxNewCompressionLevel;
                // Suffix and template are read before UpdateFileMask, which fills an empty
                // template from the suffix, or from BackupFileFormatTemplate when the suffix is
                // empty as well.
                TimestampSuffix = parser.ReadString( "-FmtMask" );
                BackupFileTemplate = parser.ReadString( "-Default" );
                UpdateFileMask();
                // Presence flag; a script without -ShrnkLog sets shrinking to false.
                ShrinkLogFile = parser.Contains( "-ShrnkLog" );

                string value;
                // The plain key is read first and the key passed through Crypt.DecryptKey second,
                // so when both are present the -jobp value wins. Either one, when non-empty, also
                // turns SecureBackup on; when both are absent or empty, SecureBackup and Password
                // keep their earlier values.
                if ( parser.Contains( "-EncryptionKey" ) )
                {
                    value = parser.ReadString( "-EncryptionKey" );
                    if ( !string.IsNullOrEmpty( value ) )
                    {
                        Password = value;
                        SecureBackup = true;
                    }
                }
                if ( parser.Contains( "-jobp" ) )
                {
                    value = parser.ReadString( "-jobp" );
                    if ( !string.IsNullOrEmpty( value ) )
                    {
                        Password = Crypt.DecryptKey( value );
                        SecureBackup = true;
                    }
                }

                // Both lists are emptied and refilled through the fields, so no property change is
                // raised; empty entries are kept here, unlike in the TSM lists below.
                mirrorPathList.Clear();
                string[] paths = parser.Params( "-Mirror" );
                if ( paths != null )
                {
                    foreach ( string path in paths )
                        mirrorPathList.Add( path );
                }

                attachedList.Clear();
                paths = parser.Params( "-Attached" );
                if ( paths != null )
                {
                    foreach ( string path in paths )
                        attachedList.Add( path );
                }

                // Archive mode follows the destination type loaded by the base call at the top of
                // this method.
                tsmStorage.IsArchive = BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTSMArchive;
                tsmStorage.ClientNode = parser.ReadString( "-TSMClientNode" );
                tsmStorage.ManagementClass = parser.ReadString( "-TSMManagementClass" );
                tsmStorage.ConfigurationFile = parser.ReadString( "-TSMConfigFile" );
                tsmStorage.DeviceTimeoutMinutes = parser.ReadInteger( "-TSMDeviceTimeoutMinutes" );
                // The stored password is decrypted only when non-empty; UsePasswordAccessGenerate
                // becomes true only when both the client node and that stored password are empty.
                value = parser.ReadString( "-TSMClientOwnerPWD" );
                if ( !string.IsNullOrEmpty( value ) )
                    tsmStorage.ClientOwnerPassword = Crypt.DecryptKey( value );
                tsmStorage.UsePasswordAccessGenerate = string.IsNullOrEmpty( tsmStorage.ClientNode ) && string.IsNullOrEmpty( value );

                // Empty entries are dropped from both TSM lists, and each list is assigned only
                // when its switch is present, so a missing -TSMObject or -TSMObjectPath keeps the
                // earlier list.
                ArrayList tsmList = new ArrayList();
                string[] tsmObjects = parser.Params( "-TSMObject" );
                if ( tsmObjects != null )
                {
                    foreach ( string tsmObject in tsmObjects )
                    {
                        if ( !string.IsNullOrEmpty( tsmObject ) )
                            tsmList.Add( tsmObject );
                    }
                    tsmStorage.BackupTo = tsmList;
                }
                tsmObjects = parser.Params( "-TSMObjectPath" );
                if ( tsmObjects != null )
                {
                    tsmList.Clear();
                    foreach ( string tsmObject in tsmObjects )
                    {
                        if ( !string.IsNullOrEmpty( tsmObject ) )
                            tsmList.Add( tsmObject );
                    }
                    tsmStorage.BackupPath = tsmList;
                }

                // SmartDisk settings are read whatever the destination type; the password always
                // passes through Crypt.DecryptKey, even when the switch is missing.
                smartDisk.Host = parser.ReadString( "-SDHost" );
                smartDisk.Port = parser.ReadInteger( "-SDPort" );
                smartDisk.Username = parser.ReadString( "-SDUser" );
                smartDisk.Password = Crypt.DecryptKey( parser.ReadString( "-SDPwd" ) );
                // Presence flags: each switch turns its option on, and its absence sets the option
                // to false.
                smartDiskDublicateBackup = parser.Contains( "-SDDupBk" );
                smartDiskAdvProccessing = parser.Contains( "-SDAdvPrs" );
                smartDiskDoNotDudlicateForResores = parser.Contains( "-SDFstRstr" );
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// Save the object to script parameters
        /// </summary>
        internal override void GetScript( StringBuilder sb )
        {
            // Base switches are always written; the extended ones follow only in LiteSpeedEnabled
            // mode, so in native mode this produces the base output alone.
            base.GetScript( sb );
            if ( !LiteSpeedEnabled )
                return;

            // The engine version goes to the builder steps whose output depends on it: IO flags,
            // compression and the file template.
            Version engine = TaskConnection.Engine;
            // These two flags gate the file template step and the two SmartDisk steps.
            bool isAutoCreation = DestinationCreationType == DestinationCreationType.Auto;
            bool isSmartDisk = BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationSmartDisk;
            // The order of this chain is the order of the switches in the output. Some values are
            // already gated by their getters, DblClick by CanChangeDlbClick and Reliability by
            // IsReliability; OLR optimisation is also gated by CanChangeOLRSpeed and mirrors by
            // CanChangeMirrorList, while the attached list is always passed with true.
            SqlBackupBuilder builder = new SqlBackupBuilder()
                .AppendComment( Comment )
                .AppendOptimizeOlr( CanChangeOLRSpeed && OptimizeOLRSpeed )
                .AppendBackupThreads( BackupThreads )
                .AppendThrottle( Throttle )
                .AppendBufferCount( BufferCount )
                .AppendMaxTransferSize( MaxTransferSize )
                .AppendPriority( Priority )
                .AppendLogging( Logging )
                .AppendAffinity( Affinity )
                .AppendReliability( Reliability )
                .AppendIOFlag( engine, DiskRetryCount, DiskRetryWait )
                .AppendDblClick( DblClick, DblClickStubloaderOnly )
                .AppendSecureBackup( SecureBackup, EncryptionLevel, Password )
                .AppendCompression( engine, AdaptiveCompression, CompressionLevel )
                .AppendMirror( CanChangeMirrorList, MirrorPathList )
                .AppendAttached( true, AttachedList )
                .AppendFileTemplate( isAutoCreation, IsMediaTSM(), engine, BackupFileTemplate, TimestampSuffix )
                .AppendSmartDisk( isSmartDisk, SmartDiskHost, SmartDiskPort, SmartDiskUsername, SmartDiskPassword )
                .AppendSmartDiskOpt( isSmartDisk, SmartDiskDublicateBackup, SmartDiskAdvProccessing, SmartDiskDoNotDudlicateForResores );
            // TSM switches are appended only for TSM media; usePasswordAccessGenerate goes to the
            // node and password steps so the builder can decide whether to write those two.
            if ( IsMediaTSM() )
            {
                bool usePasswordAccessGenerate = tsmStorage.UsePasswordAccessGenerate;
                builder.AppendTSMClientNode( usePasswordAccessGenerate, tsmStorage.ClientNode )
                       .AppendTSMClientOwnerPwd( usePasswordAccessGenerate, tsmStorage.ClientOwnerPassword )
                       .AppendTSMConfigFile( tsmStorage.ConfigurationFile )
                       .AppendTSMManagementClass( tsmStorage.ManagementClass )
                       .AppendTSMDeviceTimeoutMinutes( tsmStorage.DeviceTimeoutMinutes )
                       .AppendTSMObject( tsmStorage.BackupTo )
                       .AppendTSMObjectPath( tsmStorage.BackupPath );
            }
            // The builder text lands after the base output in the caller's buffer;
            // GenerateTailBatchCommands places that buffer after its database list.
            sb.Append( builder.ToString() );
        }

        /// <summary>
        /// Writes the whole task as one statement in LiteSpeedEnabled mode; in native mode it
        /// writes nothing and the step methods below do the work instead.
        /// </summary>
        protected override void GenerateTailBatchCommands( StringBuilder sql )
        {
            if ( !LiteSpeedEnabled )
                return;

            // The argument string starts with the -D switch followed by one token per database
            // selector, each ending in a space.
            StringBuilder args = new StringBuilder();
            args.Append( "-D " );
            switch ( DatabaseSelectionType )
            {
                // A mask such as Sales* becomes Mask: followed by the value passed through
                // ScriptConsts.DoubleQuotedStr; regular expressions get the Regex: prefix in the
                // same way.
                case DatabaseSelectionType.Mask:
                    foreach ( string mask in IncludeMask )
                        args.AppendFormat( "{0}{1} ", "Mask:", ScriptConsts.DoubleQuotedStr( mask ) );
                    break;
                case DatabaseSelectionType.Regex:
                    foreach ( string regex in IncludeRegex )
                        args.AppendFormat( "{0}{1} ", "Regex:", ScriptConsts.DoubleQuotedStr( regex ) );
                    break;
                // Specific names pass through DoubleDashQuotedStr and then DoubleQuotedStr, with
                // no prefix.
                case DatabaseSelectionType.SpecificDatabases:
                    foreach ( string database in SelectedDatabases )
                        args.AppendFormat( "{0} ", ScriptConsts.DoubleQuotedStr( ScriptConsts.DoubleDashQuotedStr( database ) ) );
                    break;
                // The three All modes become upper-case literals such as ALL USER DATABASES; any
                // other selection type leaves the string empty, and that empty value is still
                // quoted and written.
                default:
                    string allDatabases = string.Empty;
                    switch ( DatabaseSelectionType )
                    {
                        case DatabaseSelectionType.AllDatabases:
                            allDatabases = "All Databases".ToUpperInvariant();
                            break;
                        case DatabaseSelectionType.AllSystemDatabases:
                            allDatabases = "All System Databases".ToUpperInvariant();
                            break;
                        case DatabaseSelectionType.AllUserDatabases:
                            allDatabases = "All User Databases".ToUpperInvariant();
                            break;
                    }
                    args.AppendFormat( "{0} ", ScriptConsts.DoubleQuotedStr( allDatabases ) );
                    break;
            }
            // GetScript appends the base and extended switches after the database list, and the
            // exclusion switches follow last.
            GetScript( args );
            CorePlanTask.GenerateExcludeScript( args, ExtendEngine, DatabaseSelectionType, Ordered, Plan.LocalServerConnection, Exclude, ExcludeMask, ExcludeRegex );
            // The whole argument string is wrapped by SingleQuotedStr and passed as an N-prefixed
            // literal to master.dbo.xp_slssqlmaint.
            sql.Append( ScriptConsts.Format( "execute master.dbo.{0} N{1}",
                new object[] { "xp_slssqlmaint", ScriptConsts.SingleQuotedStr( args.ToString() ) } ) );
        }

        /// <summary>
        /// Native mode only: the header for each database may create a subfolder named after it
        /// under DestinationAutoFolderPath through xp_create_subdir, ended by GO, before
        /// GenerateStepBatchCommands writes that database's backup into it.
        /// </summary>
        protected override void GenerateStepHeaderBatchCommands( StringBuilder sql, DatabaseDescription database )
        {
            if ( LiteSpeedEnabled )
                return;

            base.GenerateStepHeaderBatchCommands( sql, database );
            if ( CanEnabledCreateSubFolder && CreateSubFolder )
            {
                sql.AppendFormat( "exec master.dbo.xp_create_subdir N{0}\nGO\n",
                    ScriptConsts.SingleQuotedStr( ScriptConsts.IncludeTrailingPathDelimiter( DestinationAutoFolderPath ) + database ) );
            }
        }

        /// <summary>
        /// Writes one native backup, plus an optional verification, for one database; step is the
        /// position in the run, and only step 0 may initialise the media.
        /// </summary>
        protected override void GenerateStepBatchCommands( StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table )
        {
            if ( LiteSpeedEnabled )
                return;

            // no partial or differential backup for master
            if ( ( BackupAction == ActionTypeBackup.partialDB || BackupIsIncremental ) &&
                 string.Compare( database.Name, "master", StringComparison.OrdinalIgnoreCase ) == 0 )
                return;

            // On servers with a major version above 10, a database with a replica role is guarded
            // by an IF on the preferred-replica function unless IgnoreReplica is set in Exclude;
            // the IF covers only the BACKUP statement that follows it.
            if ( TaskConnection.ServerMajorVersion > 10 && database.ReplicaRole != ReplicaRole.None &&
                 ( Exclude & ExcludeMode.IgnoreReplica ) == 0 )
            {
                sql.AppendFormat( "IF (SELECT [master].sys.fn_hadr_backup_is_preferred_replica({0})) = 1\n",
                    ScriptConsts.SingleQuotedStr( database.Name ) );
            }

            // The timestamp is fixed when the script text is generated, so every run of that same
            // text uses the same backup name.
            string backupName = database.Name + csBackupAddition +
                                DateTime.Now.ToString( csFormatBackup, DateTimeFormatInfo.InvariantInfo );
            // LOG is chosen only for PlanBackupType.LogBackup; full and differential backups both
            // use DATABASE, and the differential one adds DIFFERENTIAL in the WITH list.
            sql.AppendFormat( "BACKUP {0} {1}", PlanBackupType == PlanBackupType.LogBackup ? "LOG" : "DATABASE",
                ScriptConsts.QuoteName( database.Name ) );

            // FileGroupsFiles is comma-separated, and each trimmed item loses its first and last
            // character; a name with a dot becomes FILE with the text after the first dot,
            // otherwise FILEGROUP. For [PRIMARY], [FG1.data1] this writes a FILEGROUP clause for
            // PRIMARY and a FILE clause for data1; every item must be at least two characters long
            // or Substring throws.
            if ( IsFileGroupBackupAction && CanSelectBackupComponent )
            {
                foreach ( string item in FileGroupsFiles.Split( ',' ) )
                {
                    string name = item.Trim();
                    name = name.Substring( 1, name.Length - 2 );
                    if ( name.Contains( "." ) )
                        sql.AppendFormat( " FILE = N{0},", ScriptConsts.SingleQuotedStr( name.Substring( name.IndexOf( "." ) + 1 ) ) );
                    else
                        sql.AppendFormat( " FILEGROUP = N{0},", ScriptConsts.SingleQuotedStr( name ) );
                }
                // Drops the comma left after the last FILE or FILEGROUP clause.
                sql.Length--;
            }

            string destination;
            // Manual destinations list every device: logical backup devices by quoted name, the
            // others as TAPE or DISK with their physical path, depending on the destination type.
            if ( DestinationCreationType == DestinationCreationType.Manual )
            {
                StringBuilder devices = new StringBuilder();
                string deviceKind = BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTape ? "TAPE" : "DISK";
                foreach ( ReadWriteBackupDevice device in DestinationBackupList )
                {
                    if ( device.Type == LiteSpeedBackupDeviceType.BACKUP_TO_DEVICE )
                        devices.AppendFormat( "{0}, ", ScriptConsts.QuoteName( device.Name ) );
                    else
                        devices.AppendFormat( "{0} = N{1}, ", deviceKind, ScriptConsts.SingleQuotedStr( device.PhysicalLocation ) );
                }
                // Removes the trailing comma and space; the list must hold at least one device,
                // which GetValidate requires for these destination types, otherwise Remove gets a
                // negative index.
                destination = devices.ToString().Remove( devices.Length - 2, 2 );
            }
            else
            {
                // Auto destinations write one file per database from folder, optional database
                // subfolder, generated name and extension, with csExtBAK when BackupFileExtension
                // is null or empty. For folder D:\Bk, database Sales and CreateSubFolder on, the
                // path is D:\Bk\Sales\Sales_backup_ plus the timestamp and the extension.
                string extension = BackupFileExtension ?? string.Empty;
                if ( extension.Length == 0 )
                    extension = csExtBAK;
                string folder = ScriptConsts.IncludeTrailingPathDelimiter( DestinationAutoFolderPath ) +
                                ( CreateSubFolder ? database.Name : string.Empty );
                destination = string.Format( "DISK = N{0}", ScriptConsts.SingleQuotedStr(
                    ScriptConsts.IncludeTrailingPathDelimiter( folder ) + backupName + ScriptConsts.IncludeDotExtension( extension ) ) );
            }

            sql.Append( " TO " );
            sql.Append( destination );
            sql.Append( " WITH " );
            // Each WITH clause ends in a comma and space, and STATS = 10 always comes last, so no
            // trailing comma remains.
            if ( BackupIsIncremental )
                sql.Append( "DIFFERENTIAL, " );
            if ( UseExpiration )
            {
                if ( InDays )
                    sql.AppendFormat( "RETAINDAYS = {0}, ", RetainDays );
                else
                    sql.AppendFormat( "EXPIREDATE = N'{0}', ", ExpireDate );
            }
            sql.Append( "NOFORMAT, " );
            // INIT is written only for the first database on manual media set to overwrite; later
            // steps write NOINIT so they append to the same devices instead of erasing the backups
            // just made.
            if ( step == 0 && DestinationCreationType == DestinationCreationType.Manual &&
                 ExistingBackupsAction == FileWriteMode.Overwrite )
                sql.Append( "INIT, " );
            else
                sql.Append( "NOINIT, " );
            sql.AppendFormat( "NAME = N{0}, ", ScriptConsts.SingleQuotedStr( backupName ) );
            sql.Append( "SKIP, " );
            // Tapes get NOREWIND so the next database's backup continues on the same tape; all
            // other media use REWIND.
            if ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTape )
                sql.Append( "NOREWIND, " );
            else
                sql.Append( "REWIND, " );
            sql.Append( "NOUNLOAD, " );
            // A compression clause is written only above ServerVersion 9 and only when the option
            // is not Default; On gives COMPRESSION and any other value NO_COMPRESSION.
            if ( (int)ServerVersion > 9 && BackupCompressionOption != Enumerations.CompressionOptions.Default )
            {
                sql.AppendFormat( "{0}, ",
                    BackupCompressionOption == Enumerations.CompressionOptions.On ? "COMPRESSION" : "NO_COMPRESSION" );
            }
            if ( BackupCopyOnly )
                sql.Append( "COPY_ONLY, " );
            // GO ends the batch, so the verification block below runs as its own batch.
            sql.Append( "STATS = 10\nGO" );
            // Verification looks up the newest backup set for the database in msdb, raises an
            // error of severity 16 when none exists, and then verifies the same destination text
            // with FILE set to that set's position.
            if ( VerifyIntegrity )
            {
                sql.AppendFormat( "\r\ndeclare @backupSetId as int\r\nselect @backupSetId = position \r\nfrom msdb..backupset \r\nwhere database_name = N{0} and backup_set_id = (\r\n  select max(backup_set_id) \r\n  from msdb..backupset \r\n  where database_name=N{0}\r\n)\r\nif @backupSetId is null \r\n  begin raiserror(N'Verify failed. Backup information for database '{0}' not found.', 16, 1) \r\nend\r\nRESTORE VERIFYONLY FROM {1}",
                    ScriptConsts.SingleQuotedStr( database.Name ), destination );
                sql.Append( " WITH FILE = @backupSetId, NOUNLOAD, NOREWIND\nGO" );
            }
            // Separates this database's text from the next step's output.
            sql.Append( "\n" );
        }

        /// <summary>
        /// Adjusts the database picker: availability-group options appear only on servers with a
        /// major version above 10, and databases that cannot take this kind of backup are marked
        /// Invalidated.
        /// </summary>
        protected override void SetSelectDatabasesMode( DatabasesSelectedList result )
        {
            base.SetSelectDatabasesMode( result );
            bool supportsAvailabilityGroups = TaskConnection.ServerMajorVersion > 10;
            if ( supportsAvailabilityGroups )
            {
                result.IgnoreReplica = IgnoreReplicaType;
                result.Advanced |= AdvancedMode.IgnoreSecondaryReplica;
                // The mode is SmartDiff only when the runtime type is exactly SmartDiffTask; every
                // other extended-mode task, derived ones included, gets LiteSpeed, and native
                // tasks get Native.
                if ( LiteSpeedEnabled )
                    result.AvailabilityGroupMode = GetType() == typeof( SmartDiffTask )
                                                       ? AvailabilityGroupMode.SmartDiff
                                                       : AvailabilityGroupMode.LiteSpeed;
                else
                    result.AvailabilityGroupMode = AvailabilityGroupMode.Native;
            }
            // Log backups set the warning flag, which the loop at the end uses to invalidate
            // databases in simple recovery.
            result.WarnSimpleRecovery = PlanBackupType == PlanBackupType.LogBackup;

            // For differential backups master is always invalidated; on servers with availability
            // groups the picker also moves to secondary replicas, drops the advanced flags outside
            // the fixed mask, and invalidates databases whose role is Secondary.
            if ( BackupIsIncremental )
            {
                if ( supportsAvailabilityGroups )
                {
                    result.Advanced &= (AdvancedMode)0xE3FF;
                    result.SecondaryAg = true;
                    result.PrimaryAg = false;
                    result.IgnoreReplica = true;
                }
                foreach ( StateDescriptor item in result.PermissibleDatabases )
                {
                    DatabaseDescription database = (DatabaseDescription)item.Descriptor;
                    if ( string.Compare( database.Name, "master", StringComparison.OrdinalIgnoreCase ) == 0 )
                        item.State = DescriptorFlag.Invalidated;
                    else if ( supportsAvailabilityGroups && database.ReplicaRole == ReplicaRole.Secondary )
                        item.State = DescriptorFlag.Invalidated;
                }
            }

            if ( result.WarnSimpleRecovery )
            {
                foreach ( StateDescriptor item in result.PermissibleDatabases )
                {
                    DatabaseDescription database = (DatabaseDescription)item.Descriptor;
                    if ( database.RecoveryModel == RecoveryModel.Simple )
                        item.State = DescriptorFlag.Invalidated;
                }
            }
        }

        /// <summary>
        /// After the picker result is read back, chosen files and filegroups are cleared, since
        /// they are tied to one selected database, and any action other than partialDB falls back
        /// to fullDB.
        /// </summary>
        protected override void GetSelectDatabasesMode( DatabasesSelectedList result )
        {
            base.GetSelectDatabasesMode( result );
            FileGroupsFiles = string.Empty;
            if ( BackupAction != ActionTypeBackup.partialDB )
                BackupAction = ActionTypeBackup.fullDB;
        }

        /// <summary>
        /// Recomputes maxCompressionValue from the loaded level as SetScript does, so a stored
        /// level of 9 to 11 sets the bound to 11 and is not clipped by later assignments through
        /// the CompressionLevel setter.
        /// </summary>
        protected override void CheckAfterLoad()
        {
            base.CheckAfterLoad();
            maxCompressionValue = compressionLevel > MaxNewCompressionLevel ? MaxOldCompressionLevel : MaxNewCompressionLevel;
        }

        /// <summary>
        /// Builds on the base result: auto destinations need a folder, manual TSM and SmartDisk
        /// media defer to their child's Validate, and other manual media need at least one device.
        /// In LiteSpeedEnabled mode a secure backup also needs a non-empty password equal to
        /// confirmPassword, and engines using templates need a non-empty BackupFileTemplate, except
        /// for exact SmartDiffTask instances.
        /// </summary>
        protected override bool GetValidate()
        {
            bool isValid = base.GetValidate();
            if ( isValid )
            {
                switch ( DestinationCreationType )
                {
                    case DestinationCreationType.Auto:
                        isValid = !string.IsNullOrEmpty( DestinationAutoFolderPath );
                        break;
                    case DestinationCreationType.Manual:
                        switch ( BackupPhisycalDestinationType )
                        {
                            case EnumBackupDeviceType.DestinationTSM:
                            case EnumBackupDeviceType.DestinationTSMArchive:
                                isValid = tsmStorage.Validate;
                                break;
                            case EnumBackupDeviceType.DestinationSmartDisk:
                                isValid = smartDisk.Validate;
                                break;
                            default:
                                isValid = DestinationBackupList.Count > 0;
                                break;
                        }
                        break;
                }
            }
            if ( isValid && LiteSpeedEnabled )
            {
                if ( SecureBackup )
                    isValid = !string.IsNullOrEmpty( Password ) && string.Compare( password, confirmPassword ) == 0;
                if ( isValid && UseBackupFileFormat && GetType() != typeof( SmartDiffTask ) )
                    isValid = !string.IsNullOrEmpty( BackupFileTemplate );
            }
            return isValid;
        }

        /// <summary>
        /// CoreObject.cs:
        /// Calls our OnInitializeComplete function so the object can do any work it needs to do once it is fully populated
        /// </summary>
        protected override void OnInitializeComplete()
        {
            // Runs once the object is populated; a loaded destination of DestinationTSM becomes
            // DestinationTSMArchive when the child's archive flag is set, so the type and the
            // child agree before editing starts.
            base.OnInitializeComplete();

            if ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTSM && tsmStorage.IsArchive )
                BackupPhisycalDestinationType = EnumBackupDeviceType.DestinationTSMArchive;
               
            // Copies the loaded password into the confirmation, so a loaded secure task passes
            // GetValidate without retyping.
            confirmPassword = password;
        }

        /// <summary>
        /// Load the object from XML
        /// </summary>
        protected override void OnLoadFromXML( XmlElement element )
        {
            // Each child element named by TSMXMLKey is loaded in turn into the single tsmStorage;
            // afterwards an empty template is filled by UpdateFileMask and the base flag
            // useGUIEdited is set.
            base.OnLoadFromXML( element );
            XmlNodeList nodes = element.SelectNodes( TSMXMLKey );
            if ( nodes != null )
            {
                foreach ( XmlElement node in nodes )
                    tsmStorage.LoadFromXML( node );
            }
            UpdateFileMask();
            useGUIEdited = true;
        }

        /// <summary>
        /// Save the object to XML
        /// </summary>
        protected override void OnSaveToXML( XmlDocument doc )
        {
            // Writes tsmStorage under TSMXMLKey into the document's root element; when the base
            // left no root, nothing is added.
            base.OnSaveToXML( doc );
            XmlElement element = doc.DocumentElement;
            if ( element == null )
                return;
            ElementMapping.XMLSaveItemAttribute( doc, element, TSMXMLKey, tsmStorage );
        }

        /// <summary>
        /// Special info for LiteSpeed backup
        /// </summary>
        [Bindable( true )]
        [OrderXmlAttribute( 1004, "BackupPhisycalDestinationType" )]
        [DtsObjectData( 540, "BackupPhisycalDestinationType" )]
        public override EnumBackupDeviceType BackupPhisycalDestinationType
        {
            get { return base.BackupPhisycalDestinationType; }
            set
            {
                // The default template depends on the media, so it is read before and after the
                // change: a template still equal to the old default is replaced by the new
                // default, for example the timestamped disk pattern becomes %D_%T when the new
                // type makes IsMediaTSM true, while a customised template is kept as it is.
                bool isDefaultFileFormat = BackupFileFormatTemplate.Equals( BackupFileTemplate );
                base.BackupPhisycalDestinationType = value;
                if ( isDefaultFileFormat )
                    BackupFileTemplate = BackupFileFormatTemplate;

                // Keeps the child's archive flag in step with the destination type.
                tsmStorage.IsArchive = value == EnumBackupDeviceType.DestinationTSMArchive;
            }
        }

        #region IProperty

        #region DTS property param index

        // 1000. LiteSpeedAffinity								
        // 1010. LiteSpeedBackupThreads
        // 1020. LiteSpeedBufferCount
        // 1030. LiteSpeedComment
        // 1040. LiteSpeedCompressionLevel
        // 1050. LiteSpeedEncryptionLevel
        // 1060. LiteSpeedLogging
        // 1070. LiteSpeedMaxTransferSize
        // 1080. LiteSpeedOptimizeOLRSpeed
        // 1090. LiteSpeedPassword
        // 1100. LiteSpeedPriority
        // 1110. LiteSpeedSecureBackup
        // 1120. LiteSpeedThrottle
        // 1120. LiteSpeedDlbClick
        // 1125. LiteSpeedDlbClickStubloaderOnly
        // 600 LiteSpeedMirrorPathList
        // 610 LiteSpeedAttachedList
        // 1130  LiteSpeedTimestampSuffix
        // 1140  LiteSpeedShrinkLogFile
        // 1150  DiskRetryCount
        // 1160  DiskRetryWait
        // 1170 Reliability
        // 1180 FileTemplate
        // 1190 AdaptiveCompression

        #endregion

        /// <summary>
        /// Returns count logical processor for current server
        /// </summary>
        [Browsable( false )]
        [Bindable( true )]
        public int MaxAffinity
        {
            // Processor count reported by the task connection, or 0 when there is no connection.
            get
            {
                CoreConnection conn = TaskConnection;
                if ( conn != null )
                    return conn.ServerInfo.ProcessorCount;
                return 0;
            }
        }

        /// <summary>
        /// LiteSpeed Processor Affinity
        /// </summary>
        [Bindable( true )]
        [Category( "LiteSpeed options" )]
        [DtsObjectData( 1000, "LiteSpeedAffinity", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1500, "LiteSpeedAffinity" )]
        public int Affinity
        {
            get { return affinity; }
            set {
                    // Like the other simple option setters, this one stores and raises
                    // OnPropertyChanged only when the value differs, so assigning the same value
                    // sends no notification.
                    if ( affinity != value )
                        {
                        affinity = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Backup Threads
        /// </summary>
        [Bindable( true )]
        [OrderXmlAttribute( 1501, "LiteSpeedBackupThreads" )]
        [Category( "LiteSpeed options" )]
        [DtsObjectData( 1010, "LiteSpeedBackupThreads", SpecificCreate.LiteSpeed )]
        public int BackupThreads
        {
            get { return backupThreads; }
            set {
                    if ( backupThreads != value )
                        {
                        backupThreads = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Buffer Count
        /// </summary>
        [Category( "LiteSpeed options" )]
        [Bindable( true )]
        [OrderXmlAttribute( 1502, "LiteSpeedBufferCount" )]
        [DtsObjectData( 1020, "LiteSpeedBufferCount", SpecificCreate.LiteSpeed )]
        public int BufferCount
        {
            get { return bufferCount; }
            set {
                    if ( bufferCount != value )
                        {
                        bufferCount = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Comment
        /// </summary>
        [Category( "LiteSpeed options" )]
        [Bindable( true )]
        [OrderXmlAttribute( 1503, "LiteSpeedComment" )]
        [DtsObjectData( 1030, "LiteSpeedComment", SpecificCreate.LiteSpeed )]
        public string Comment
        {
            get { return comment; }
            set {
                    // Null becomes empty, and the comparison ignores case, so changing only the
                    // case of a comment, Nightly to NIGHTLY, keeps the old text and raises
                    // nothing.
                    value = ( value != null ? value : string.Empty );
                    if ( String.Compare( comment, value, true ) != 0 )
                        {
                        comment = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Compression Level
        /// </summary>
        [Category( "LiteSpeed options" )]
        [Bindable( true )]
        [OrderXmlAttribute( 1504, "LiteSpeedCompressionLevel" )]
        [DtsObjectData( 1040, "LiteSpeedCompressionLevel", SpecificCreate.LiteSpeed )]
        public int CompressionLevel
        {
            get { return compressionLevel; }
            set {
                    // Clamps to 0..MaxCompressionValue before comparing: -3 becomes 0, and 12
                    // becomes 8 while the bound is 8.
                    value = Math.Min( Math.Max( 0, value ), MaxCompressionValue );
                    if ( compressionLevel != value )
                        {
                        compressionLevel = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Encryption Level
        /// </summary>
        [OrderXmlAttribute( 1505, "LiteSpeedEncryptionLevel" )]
        [DtsObjectData( 1050, "LiteSpeedEncryptionLevel", SpecificCreate.LiteSpeed )]
        [Category( "LiteSpeed options" )]
        [Bindable( true )]
        public EncryptionLevelType EncryptionLevel
        {
            get { return encryptionLevel; }
            set {
                    if ( encryptionLevel != value )
                        {
                        encryptionLevel = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Logging
        /// </summary>        
        [Bindable( true )]
        [OrderXmlAttribute( 1506, "LiteSpeedLogging" )]
        [DtsObjectData( 1060, "LiteSpeedLogging", SpecificCreate.LiteSpeed )]
        [Category( "LiteSpeed options" )]
        public LoggingType Logging
        {
            get { return logging; }
            set {
                    if ( logging != value )
                        {
                        logging = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Max Transfer Size
        /// </summary>
        [Bindable( true )]
        [Category( "LiteSpeed options" )]
        [OrderXmlAttribute( 1507, "LiteSpeedMaxTransferSize" )]
        [DtsObjectData( 1070, "LiteSpeedMaxTransferSize", SpecificCreate.LiteSpeed )]
        public long MaxTransferSize
        {
            get { return maxTransferSize; }
            set {
                    if ( maxTransferSize != value )
                        {
                        maxTransferSize = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// Optomize OLR backup
        /// </summary>
        [Bindable( true )]
        [Category( "LiteSpeed options" )]
        [DtsObjectData( 1080, "LiteSpeedOptimizeOLRSpeed", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1508, "LiteSpeedOptimizeOLRSpeed" )]
        public bool OptimizeOLRSpeed
        {
            get { return optimizeOLRSpeed; }
            set {
                    if ( optimizeOLRSpeed != value )
                        {
                        optimizeOLRSpeed = value;
                        OnPropertyChanged();
                    }
                }
        }


        /// <summary>
        /// Password
        /// </summary>
        [PasswordPropertyText( true )]
        [OrderXmlAttribute( 1509, "LiteSpeedPassword" )]
        [Category( "LiteSpeed options" )]
        [Bindable( true )]
        public string Password
        {
            get { return password; }
            set {
                    if ( value == null )
                        value = string.Empty;
                    if ( String.Compare( password, value, true ) != 0 )
                        {
                        password = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Priority
        /// </summary>
        [Bindable( true )]
        [Category( "LiteSpeed options" )]
        [OrderXmlAttribute( 1510, "LiteSpeedPriority" )]
        [DtsObjectData( 1100, "LiteSpeedPriority", SpecificCreate.LiteSpeed )]
        public PriorityType Priority
        {
            get { return priority; }
            set {
                    if ( priority != value )
                        {
                        priority = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Secure Backup
        /// </summary>
        [Bindable( true )]
        [OrderXmlAttribute( 1511, "LiteSpeedSecureBackup" )]
        [DtsObjectData( 1110, "LiteSpeedSecureBackup", SpecificCreate.LiteSpeed )]
        [Category( "LiteSpeed options" )]
        public bool SecureBackup
        {
            get { return secureBackup; }
            set {
                    if ( secureBackup != value )
                        {
                        secureBackup = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Backup throttling
        /// </summary>
        [DtsObjectData( 1120, "LiteSpeedThrottle", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1512, "LiteSpeedThrottle" )]
        [Category( "LiteSpeed options" )]
        [Bindable( true )]
        public int Throttle
        {
            get { return throttle; }
            set {
                    if ( throttle != value )
                        {
                        throttle = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// Create *.exe file
        /// </summary>
        [Category( "LiteSpeed options" )]
        [DtsObjectData( 1120, "LiteSpeedDlbClick", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1514, "LiteSpeedDlbClick" )]
        [Bindable( true )]
        public bool DblClick
        {
            // The getter hides the stored flag while CanChangeDlbClick is false; the setter
            // compares against the raw field and, on a change, recomputes BackupFileExtension
            // through UpdatePhisycalDestination before notifying.
            get { return CanChangeDlbClick && dblClick; }
            set {
                if ( dblClick != value )
                    {
                        dblClick = value;
                        BackupFileExtension = UpdatePhisycalDestination();
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// Generate double click stubloader-only .EXEs.
        /// </summary>
        [OrderXmlAttribute( 1515, "LiteSpeedDlbClickStubloaderOnly" )]
        [DtsObjectData( 1125, "LiteSpeedDlbClickStubloaderOnly", SpecificCreate.LiteSpeed )]
        [Bindable( true )]
        public bool DblClickStubloaderOnly
        {
            // True only when the stored flag is set and DblClick is effective.
            get { return dblClickStubloaderOnly && DblClick; }
            set
            {
                if ( dblClickStubloaderOnly != value )
                {
                    dblClickStubloaderOnly = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backup to alternate location
        /// </summary>
        [DtsObjectArray( 600, "LiteSpeedMirrorLocation", "LiteSpeedMirrorPathList", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1517, "LiteSpeedMirrorPathList" )]
        [Bindable( true )]
        public ArrayList MirrorPathList
        {
            get { return mirrorPathList; }
            set {
                    // The reference check matters: assigning the list to itself would otherwise
                    // Clear it before AddRange copies from it, leaving it empty. Null simply
                    // empties the list.
                    if ( !ReferenceEquals( mirrorPathList, value ) )
                        {
                        mirrorPathList.Clear();
                        if ( value != null )
                            {
                                mirrorPathList.AddRange( value );
                            }
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// Backup files attached files
        /// </summary>
        [DtsObjectArray( 610, "LiteSpeedAttachedLocation", "LiteSpeedAttachedList", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1518, "LiteSpeedAttachedList" )]
        [Bindable( true )]
        public ArrayList AttachedList
        {
            get { return attachedList; }
            set
            {
                // Same reference check and copy-in as MirrorPathList, for the same reason.
                if ( !ReferenceEquals( attachedList, value ) )
                {
                    attachedList.Clear();
                    if ( value != null )
                    {
                        attachedList.AddRange( value );
                    }
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Timestamp string
        /// </summary>
        [Bindable( true )]
        [OrderXmlAttribute( 1519, "LiteSpeedTimestampSuffix" )]
        [DtsObjectData( 1130, "LiteSpeedTimestampSuffix", SpecificCreate.LiteSpeed )]
        public string TimestampSuffix
        {
            get { return timestampSuffix; }
            set
            {
                value = ( value != null ) ? value : string.Empty;
                // Null becomes empty and the comparison ignores case, as in Comment.
                if ( String.Compare( timestampSuffix, value, true ) != 0 )
                {
                    timestampSuffix = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Yes to shrink log file after BACKUP LOG
        /// </summary>
        [Bindable( true )]
        [OrderXmlAttribute( 1520, "LiteSpeedShrinkLogFile" )]
        [DtsObjectData( 1140, "LiteSpeedShrinkLogFile", SpecificCreate.LiteSpeed )]
        public bool ShrinkLogFile
        {
            get { return shrinkLog; }
            set
            {
                if ( shrinkLog != value )
                {
                    shrinkLog = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// LiteSpeed Disk Retry Count
        /// </summary>
        [DtsObjectData( 1150, "DiskRetryCount", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1530, "DiskRetryCount" )]
        public int DiskRetryCount
        {
            get { return diskRetryCount; }
            set { 
                    if ( diskRetryCount != value )
                        {
                        diskRetryCount = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// LiteSpeed Disk Retry Wait
        /// </summary>
        [DtsObjectData( 1160, "DiskRetryWait", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1540, "DiskRetryWait" )]
        public int DiskRetryWait
        {
            get { return diskRetryWait; }
            set
            {
                    if ( diskRetryWait != value )
                        {
                        diskRetryWait = value;
                        OnPropertyChanged();
                    }
                }
        }
        
        /// <summary>
        /// LiteSpeed Media reliabiliy
        /// </summary>
        [DtsObjectData( 1170, "Reliability", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1550, "Reliability" )]
        public Reliability Reliability
        {
            // Reports None while IsReliability is false, but the setter stores the raw value, so
            // flags stored now reappear once connection and engine allow them.
            get { return IsReliability ? reliability : Reliability.None; }
            set 
            {
                if ( reliability != value )
                    {
                        reliability = value;
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// Template with format backup file name
        /// </summary>
        [DtsObjectData( 1180, "FileTemplate", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1560, "FileTemplate" )]
        public string BackupFileTemplate
        {
            get { return backupFileTemplate; }
            set
            {
                value = ( value != null ) ? value : string.Empty;
                // Unlike Comment and TimestampSuffix, the comparison here is case-sensitive, so a
                // change of case alone is stored and notified.
                if ( !backupFileTemplate.Equals( value ) )
                {
                    backupFileTemplate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Adaptive compression
        /// </summary>
        [DtsObjectData( 1190, "AdaptiveCompression", SpecificCreate.LiteSpeed )]
        [OrderXmlAttribute( 1570, "AdaptiveCompression" )]
        public AdaptiveCompression AdaptiveCompression
        {
            get { return adaptiveCompression; }
            set
            {
                if ( adaptiveCompression != value )
                {
                    adaptiveCompression = value;
                    OnPropertyChanged();
                }
            }
        }

        #region TSM storage

        /// <summary>
        /// Storage TSM
        /// </summary>
        
        public ITSMStorage TSMStorage 
        {
            // The getter re-syncs the child's archive flag from the destination type, only when
            // that type is one of the two TSM kinds, and then returns the live child object rather
            // than a copy.
            get
            {
                //sync archive flag
                switch ( BackupPhisycalDestinationType )
                {
                    case EnumBackupDeviceType.DestinationTSMArchive:
                    case EnumBackupDeviceType.DestinationTSM:
                        tsmStorage.IsArchive = BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTSMArchive;
                        break;
                }
                return tsmStorage;
            }
            set
            {
                // A null value is ignored; otherwise the listed settings are copied into the
                // existing child inside its own init bracket, and this task then raises one change
                // notification.
                if ( value != null ) 
                    {
                        tsmStorage.BeginInit();
                        try
                        {
                            tsmStorage.ClientNode = value.ClientNode;
                            tsmStorage.ClientOwnerPassword = value.ClientOwnerPassword;
                            tsmStorage.ConfigurationFile = value.ConfigurationFile;
                            tsmStorage.ManagementClass = value.ManagementClass;
                            tsmStorage.UsePasswordAccessGenerate = value.UsePasswordAccessGenerate;
                            tsmStorage.IsArchive = value.IsArchive;
                            tsmStorage.BackupTo = value.BackupTo;
                            tsmStorage.BackupPath = value.BackupPath;
                        }
                        finally
                        {
                            tsmStorage.EndInit();
                        }
                        OnPropertyChanged();
                    }
                }
        }

        /// <summary>
        /// TSM node
        /// </summary>
        [Bindable( true )]        
        [DtsObjectData( 1500, "TSMClientNode", SpecificCreate.LiteSpeed )]
        public string TSMClientNode
        {
            // These wrappers read and write the child directly and raise no change notification on
            // this task.
            get { return tsmStorage.ClientNode; }
            set { tsmStorage.ClientNode = value; }
        }

        /// <summary>
        /// Node password
        /// </summary>
        [PasswordPropertyText( true )]
        public string TSMClientOwnerPassword
        {
            get { return tsmStorage.ClientOwnerPassword; }
            set { tsmStorage.ClientOwnerPassword = value; }
        }

        /// <summary>
        /// TSM Configuration file
        /// </summary>
        [DtsObjectData( 1520, "LiteSpeedTSMConfigFile", SpecificCreate.LiteSpeed )]
        public string TSMConfigurationFile
        {
            get { return tsmStorage.ConfigurationFile; }
            set { tsmStorage.ConfigurationFile = value; }
        }

        /// <summary>
        /// TSM Management class
        /// </summary>
        [DtsObjectData( 1530, "TSMManagementClass", SpecificCreate.LiteSpeed )]
        public string TSMManagementClass
        {
            get { return tsmStorage.ManagementClass; }
            set { tsmStorage.ManagementClass = value; }
        }

        /// <summary>
        /// Generate password for sessions
        /// </summary>
        [DtsObjectData( 1540, "TSMUsePasswordAccessGenerate", SpecificCreate.LiteSpeed )]
        public bool TSMUsePasswordAccessGenerate
        {
            get { return tsmStorage.UsePasswordAccessGenerate; }
            set { tsmStorage.UsePasswordAccessGenerate = value; }
        }

        [DtsObjectData( 1545, "TSMDeviceTimeoutMinutes", SpecificCreate.LiteSpeed )]
        public int TSMDeviceTimeoutMinutes
        {
            get { return tsmStorage.DeviceTimeoutMinutes; }
            set { tsmStorage.DeviceTimeoutMinutes = value; }
        }

        /// <summary>
        /// Is archive storage
        /// </summary>
        [DtsObjectData( 1550, "TSMIsArchive", SpecificCreate.LiteSpeed )]
        public bool TSMIsArchive
        {
            get { return tsmStorage.IsArchive; }
            set { tsmStorage.IsArchive = value; }
        }

        /// <summary>
        /// Backup to
        /// </summary>
        [DtsObjectArray( 650, "LiteSpeedTSMBackupTo", "LiteSpeedTSMBackupToList", SpecificCreate.LiteSpeed )]
        public ArrayList TSMBackupTo
        {
            get { return tsmStorage.BackupTo; }
            set { tsmStorage.BackupTo = value; }
        }

        /// <summary>
        /// Backup to path
        /// </summary>
        [DtsObjectArray( 660, "LiteSpeedTSMBackupPath", "LiteSpeedTSMBackupPathList", SpecificCreate.LiteSpeed )]
        public ArrayList TSMBackupPath
        {
            get { return tsmStorage.BackupPath; }
            set { tsmStorage.BackupPath = value; }
        }
        #endregion
        #region SmartDisk

        //SmartDisk
        /// <summary>
        /// For easy programing
        /// </summary>
        public SmartDisk SmartDisk
        {
            // Gives direct access to the child; the wrapper properties below forward to the same
            // object.
            get { return smartDisk; }
        }

        /// <summary>
        /// SmartDisk host
        /// </summary>
        
        [Bindable( true )]
        [DtsObjectData( 1580, "SmartDiskHost", SpecificCreate.LiteSpeed )]
        public string SmartDiskHost
        {
            get { return smartDisk.Host; }
            set { smartDisk.Host = value; }
        }

        /// <summary>
        /// SmartDisk port
        /// </summary>
        [Bindable( true )]
        [DtsObjectData( 1585, "SmartDiskPort", SpecificCreate.LiteSpeed )]
        public int SmartDiskPort
        {
            get { return smartDisk.Port; }
            set { smartDisk.Port = value; }
        }

        /// <summary>
        /// SmartDisk user name
        /// </summary>
        [DtsObjectData( 1590, "SmartDiskUsername", SpecificCreate.LiteSpeed )]
        [Bindable( true )]
        
        public string SmartDiskUsername
        {
            get { return smartDisk.Username; }
            set { smartDisk.Username = value; }
        }

        /// <summary>
        /// SmartDisk password
        /// </summary>
        [PasswordPropertyText( true )]
        [DtsObjectData( 1595, "SmartDiskPassword", SpecificCreate.LiteSpeed )]
        [Bindable( true )]
        public string SmartDiskPassword
        {
            get { return smartDisk.Password; }
            set { smartDisk.Password = value; }
        }

        /// <summary>
        /// Dublicate backup to host
        /// </summary>
        [OrderXmlAttribute( 1600, "SmartDiskDublicateBackup" )]
        [Bindable( true )]
        [DtsObjectData( 1600, "SmartDiskDublicateBackup", SpecificCreate.LiteSpeed )]
        public bool SmartDiskDublicateBackup
        {
            get { return smartDiskDublicateBackup; }
            set
            {
                if ( smartDiskDublicateBackup != value )
                    {
                    smartDiskDublicateBackup = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Proccessing of the backup process
        /// </summary>
        [OrderXmlAttribute( 1605, "SmartDiskAdvProccessing" )]
        [DtsObjectData( 1605, "SmartDiskAdvProccessing", SpecificCreate.LiteSpeed )]
        [Bindable( true )]
        public bool SmartDiskAdvProccessing
        {
            get { return smartDiskAdvProccessing; }
            set { 
                if ( smartDiskAdvProccessing != value )
                    {
                    smartDiskAdvProccessing = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Dont dublicate for restore process
        /// </summary>
        [OrderXmlAttribute( 1610, "SmartDiskEnableFastResore" )]
        [DtsObjectData( 1610, "SmartDiskEnableFastResore", SpecificCreate.LiteSpeed )]
        [Bindable( true )]
        public bool SmartDiskDoNotDudlicateForResores
        {
            get { return smartDiskDoNotDudlicateForResores; }
            set
            {
                if ( smartDiskDoNotDudlicateForResores != value )
                {
                    smartDiskDoNotDudlicateForResores = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion
        #endregion
        #region IPropertyForUI

        #region DTS->XLM property descriptions
        ///////////////////////////////////////////////////////////////////////////////
        // DTS property				XML property
        //
        // 7.0.x
        // LiteSpeedUseExpireDate === > UseExpiration
        // LiteSpeedExpireDays === > RetainDays
        // LiteSpeedExpireDate === > ExpireDate
        // LiteSpeedExpireDateInDays === > InDays
        // LiteSpeedEnabledOlderThan === > EnabledOlderThan
        // LiteSpeedOlderThanTimeUnits === > OlderThanTimeUnits
        // LiteSpeedOlderThanTimeUnitType === > OlderThanTimeUnitType
        // LiteSpeedBackupTailLog === > BackupTailLog
        // LiteSpeedBackupCopyOnly === > BackupCopyOnly
        // 
        // 7.0
        // CopyOnlyBackup === > BackupCopyOnly
        #endregion

        private static readonly Dictionary<string, DynamicInfo> propCache60 = new Dictionary<string, DynamicInfo>
                                                                                  {
                                                                                      {
                                                                                          "LiteSpeedUseExpireDate",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "UseExpiration"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedExpireDays",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask
                                                                                                  ), "RetainDays"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedExpireDate",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "ExpireDate"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedExpireDateInDays",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "InDays"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedEnabledOlderThan",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "EnabledOlderThan"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedOlderThanTimeUnits",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "OlderThanTimeUnits"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedOlderThanTimeUnitType"
                                                                                          ,
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask
                                                                                                  ),
                                                                                              "OlderThanTimeUnitType"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedBackupTailLog",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "BackupTailLog"
                                                                                              )
                                                                                          },
                                                                                      {
                                                                                          "LiteSpeedBackupCopyOnly",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "BackupCopyOnly"
                                                                                              )
                                                                                          }
                                                                                  };

        /// <summary>
        /// Secret attributes kept apart from the other mappings because DTS load and save encode
        /// them according to the stored version.
        /// </summary>
        private static readonly Dictionary<string, DynamicInfo> passwordCache = new Dictionary<string, DynamicInfo>
                                                                                    {
                                                                                        {
                                                                                            "LiteSpeedPassword",
                                                                                            ProxyLibrary.PropInfo(
                                                                                                typeof(
                                                                                                    LiteSpeedBackupTask),
                                                                                                "Password"
                                                                                                )
                                                                                            },
                                                                                        {
                                                                                            "TSMClientOwnerPassword",
                                                                                            ProxyLibrary.PropInfo(
                                                                                                typeof(
                                                                                                    LiteSpeedBackupTask),
                                                                                                "TSMClientOwnerPassword"
                                                                                                )
                                                                                            }
                                                                                    };

        /// <summary>
        /// The only DTS mapping used in native mode: on load for ServerVersion 11 and above, on
        /// save for every native task.
        /// </summary>
        private static readonly Dictionary<string, DynamicInfo> propCache70 = new Dictionary<string, DynamicInfo>
                                                                                  {
                                                                                      {
                                                                                          "CopyOnlyBackup",
                                                                                          ProxyLibrary.PropInfo(
                                                                                              typeof(LiteSpeedBackupTask),
                                                                                              "BackupCopyOnly"
                                                                                              )
                                                                                          }
                                                                                  };

        /// <summary>
        /// CoreObject.cs:
        /// Load the object from DTS XML
        /// </summary>
        /// <param name="element">subpackage xml element</param>
        protected override void OnLoadFromDtsXML( XmlElement element )
        {
            // All attributes are looked up in the sqltask namespace; each mapped property is
            // loaded in its own try block and a failure is logged, so one bad attribute does not
            // stop the others.
            base.OnLoadFromDtsXML( element );
            useGUIEdited = true;

            IPropertySetter setter = DtsObjectDataPropertySetter.Instance;
            // Native tasks read only the 7.0 mapping, on ServerVersion 11 and above, and return
            // before any extended-mode attribute is touched.
            if ( !LiteSpeedEnabled )
            {
                if ( (int)ServerVersion >= 11 )
                {
                    foreach ( KeyValuePair<string, DynamicInfo> item in propCache70 )
                    {
                        XmlNode xmlNode = element.Attributes.GetNamedItem( item.Key, "www.microsoft.com/sqlserver/dts/tasks/sqltask" );
                        try
                        {
                            setter.Get( this, item.Value, xmlNode );
                        }
                        catch ( Exception ex )
                        {
                            LogManager.Log.Error( "OnLoadFromDtsXML version 7.0.x", ex );
                        }
                    }
                }
                return;
            }

            // Files with a ReadVersion below Version610 still use the older attribute names, which
            // this table maps onto the current properties.
            if ( ScriptConsts.Version610.CompareTo( ReadVersion ) > 0 )
            {
                // порядок свойств значение не имеет
                foreach ( KeyValuePair<string, DynamicInfo> item in propCache60 )
                {
                    XmlNode xmlNode = element.Attributes.GetNamedItem( item.Key, "www.microsoft.com/sqlserver/dts/tasks/sqltask" );
                    try
                    {
                        setter.Get( this, item.Value, xmlNode );
                    }
                    catch ( Exception ex )
                    {
                        LogManager.Log.Error( "OnLoadFromDtsXML version 5.0.x-6.0.x", ex );
                    }
                }
            }


            //поддержка пароля шифрования
            bool isOldVersionPwd = ScriptConsts.Version511.CompareTo( ReadVersion ) < 0;
            // Passwords are handled only when their attribute exists: for a ReadVersion above
            // Version511 the value goes through the DTS property setter, otherwise it is assigned
            // unchanged through DynamicInfo.Set.
            foreach ( KeyValuePair<string, DynamicInfo> item in passwordCache )
            {
                XmlNode xmlNode = element.Attributes.GetNamedItem( item.Key, "www.microsoft.com/sqlserver/dts/tasks/sqltask" );
                if ( xmlNode != null )
                    try
                    {
                        if ( !isOldVersionPwd )
                        {
                            item.Value.Set( this, xmlNode.Value );
                        }
                        else
                        {
                            setter.Get( this, item.Value, xmlNode );
                        }
                    }
                    catch ( Exception ex )
                    {
                        LogManager.Log.Error( "OnLoadFromDtsXML support Crypt key", ex );
                    }
            }

            // Without TableBackupType the remaining legacy conversions are skipped and only the
            // template is filled in.
            XmlNode sqlTaskXmlNode = element.Attributes.GetNamedItem( "TableBackupType", "www.microsoft.com/sqlserver/dts/tasks/sqltask" );
            if ( sqlTaskXmlNode == null )
            {
                UpdateFileMask();
                return;
            }


            //DatabaseSelectionType
            int index = int.Parse( sqlTaskXmlNode.Value );
            //ex) enum in dts:DBScope-1001:1003:1002
            if ( index < 4 )
                index++;
            // The stored selection code is shifted by one below 4: 0 becomes 1 and 3 becomes 4,
            // while 4 and above are kept. int.Parse throws on a non-numeric value, and nothing
            // here catches it.
            DatabaseSelectionType = (DatabaseSelectionType)index;

            // For non-partial actions a missing or false BackupEntireDatabase together with a
            // non-empty FileGroupsFiles means a files backup; every other combination is a full
            // backup. bool.Parse throws on text other than true or false.
            if ( BackupAction != ActionTypeBackup.partialDB )
            {
                sqlTaskXmlNode = element.Attributes.GetNamedItem( "BackupEntireDatabase", "www.microsoft.com/sqlserver/dts/tasks/sqltask" );
                if ( ( sqlTaskXmlNode == null || !bool.Parse( sqlTaskXmlNode.Value ) ) && !string.IsNullOrEmpty( FileGroupsFiles ) )
                    BackupAction = ActionTypeBackup.partialFiles;
                else
                    BackupAction = ActionTypeBackup.fullDB;
            }
            else
            {
                BackupIsIncremental = false; //partial backup not incremental
            }

            // A manual list without a semicolon is split at commas, brackets are stripped, and
            // each path is stored as type code, comma, path, with the tape code for tape media and
            // the file code otherwise: [D:\a.bak],[D:\b.bak] gives two entries. A list containing
            // a semicolon leaves DestinationManualList unchanged.
            sqlTaskXmlNode = element.Attributes.GetNamedItem( "BackupDestinationManualList",
                "www.microsoft.com/sqlserver/dts/tasks/sqltask" );
            string manualList = ( sqlTaskXmlNode != null ) ? sqlTaskXmlNode.Value : string.Empty;
            if ( !string.IsNullOrEmpty( manualList ) )
            {
                string[] value = manualList.Split( ';' );
                if ( value.Length == 1 )
                {
                    ArrayList list = new ArrayList();
                    foreach ( string destination in manualList.Split( ',' ) )
                    {
                        string path = destination.Replace( "[", string.Empty ).Replace( "]", string.Empty );
                        BackupPhisycalDestinationDeviceList type = BackupPhisycalDestinationDeviceList.EngineFile;
                        if ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTape )
                            type = BackupPhisycalDestinationDeviceList.EngineTape;
                        list.Add( string.Format( "{0},{1}", ( (int)type ), path ) );
                    }
                    DestinationManualList = list;
                }
            }

            Exclude = ExcludeMode.None; //TableBackupType 5,6  as # 1,2 

            // Runs last, so the template derivation sees the loaded suffix.
            UpdateFileMask();
        }

        /// <summary>
        /// Acts only when the template is empty and the engine is at least Version650: a non-empty
        /// TimestampSuffix is converted through CustomSuffix.ConvertToTemplate, otherwise the
        /// template becomes BackupFileFormatTemplate. A non-empty template is never replaced.
        /// </summary>
        private void UpdateFileMask()
        {
            if ( string.IsNullOrEmpty( BackupFileTemplate ) && GreaterThanEquals( ScriptConsts.Version650 ) )
                BackupFileTemplate = ( !string.IsNullOrEmpty( TimestampSuffix ) )
                                     ? CustomSuffix.ConvertToTemplate( TimestampSuffix ) : BackupFileTemplate =
                                                                                           BackupFileFormatTemplate;
        }

        /// <summary>
        /// CoreObject.cs:
        /// Save the object to Legacy DTS XML
        /// </summary>
        /// <param name="doc">XMLDocument to save to</param>
        protected override void OnSaveToDtsXML( XmlDocument doc )
        {
            // Mirrors OnLoadFromDtsXML but takes its version from CreateVersion instead of
            // ReadVersion; properties are written one at a time and failures are logged rather
            // than thrown.
            base.OnSaveToDtsXML( doc );

            XmlElement element = doc.DocumentElement;
            if ( element == null )
                return;

            IPropertySetter setter = DtsObjectDataPropertySetter.Instance;

            if ( !LiteSpeedEnabled )
            {
                // порядок свойств значение не имеет
                foreach ( KeyValuePair<string, DynamicInfo> item in propCache70 )
                {
                    try
                    {
                        SetXmlAttribute( setter, element, item.Key, item.Value );
                    }
                    catch ( Exception ex )
                    {
                        LogManager.Log.Error( "OnSaveToDtsXML version 7.0.x", ex );
                    }
                }
                return;
            }


            // The Version constructor parses CreateVersion and throws on a malformed string,
            // outside any try block.
            Version ver = new Version( CreateVersion );

            if ( ScriptConsts.Version610.CompareTo( ver ) > 0 )
            {
                // порядок свойств значение не имеет
                foreach ( KeyValuePair<string, DynamicInfo> item in propCache60 )
                {
                    try
                    {
                        SetXmlAttribute( setter, element, item.Key, item.Value );
                    }
                    catch ( Exception ex )
                    {
                        LogManager.Log.Error( "OnSaveToDtsXML version 5.0.x-6.0.x", ex );
                    }
                }
            }
            //поддержка пароля шифрпования
            bool oldVersionPwd = ( ScriptConsts.Version511.CompareTo( ver ) < 0 );
            // Passwords are written for every extended-mode task: for versions above Version511
            // encrypted with Crypt.EncryptKey, otherwise as plain text, matching the two load
            // branches.
            foreach ( KeyValuePair<string, DynamicInfo> item in passwordCache )
            {
                try
                {
                    string pwd = item.Value.Get( this ).ToString();
                    string XMLValue = ( !oldVersionPwd ) ? pwd : Crypt.EncryptKey( pwd );
                    element.SetAttribute( item.Key, "www.microsoft.com/sqlserver/dts/tasks/sqltask", XMLValue );
                }
                catch ( Exception ex )
                {
                    LogManager.Log.Error( "OnLoadFromDtsXML support Crypt key", ex );
                }
            }

            //version 5.x support
            if ( ver.CompareTo( ScriptConsts.Version500 ) < 0 )
            {
                // Versions older than Version500 also get the legacy attributes. Each manual entry
                // is type code, comma, path, and only the part after the first comma is kept, so
                // two entries for D:\a.bak and D:\b.bak become D:\a.bak,D:\b.bak with the trailing
                // comma removed.
                StringBuilder dstList = new StringBuilder();
                foreach ( string path in DestinationManualList )
                {
                    dstList.AppendFormat( "{0},", path.Split( ',' )[1] );
                }
                if ( dstList.Length > 0 )
                    dstList.Length--;
                element.SetAttribute( "BackupDestinationManualList", "www.microsoft.com/sqlserver/dts/tasks/sqltask", dstList.ToString() );


                // Inverse of the load shift: selection 1 is saved as 0 and 4 as 3, while selection
                // 0 gives -1 and is saved as 4.
                int index = (int)DatabaseSelectionType - 1;
                if ( index < 0 )
                    index = 4;

                element.SetAttribute( "TableBackupType", "www.microsoft.com/sqlserver/dts/tasks/sqltask", index.ToString() );
                // BackupEntireDatabase is true for every action except partialFiles, and
                // BackupAction receives the PlanBackupType number.
                element.SetAttribute( "BackupEntireDatabase", "www.microsoft.com/sqlserver/dts/tasks/sqltask", ( BackupAction != ActionTypeBackup.partialFiles ).ToString() );
                element.SetAttribute( "BackupAction", "www.microsoft.com/sqlserver/dts/tasks/sqltask", ( (int)PlanBackupType ).ToString() );
            }
        }

        /// <summary>
        /// Update phisycal destination
        /// </summary>
        protected internal override string UpdatePhisycalDestination()
        {
            // Uses csExtEXE when double-click output is both allowed and requested, otherwise the
            // base extension. For disk media with at least one device only the first device is
            // replaced, by a file device whose path carries the new extension: with an extension
            // of exe, D:\b\x.bak becomes D:\b\x.exe. A null location becomes an empty path.
            string destinationExt = ( CanChangeDlbClick && dblClick ) ? csExtEXE : base.UpdatePhisycalDestination();
            //update file extension for disk backup backup
            if ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationDisk && DestinationBackupList.Count > 0 )
            {
                ReadWriteBackupDevice device = (ReadWriteBackupDevice)DestinationBackupList[ 0 ];
                string fileName = Path.ChangeExtension( ( device.ReadWritePhysicalLocation != null ) ? device.ReadWritePhysicalLocation : string.Empty, destinationExt );
                DestinationBackupList[ 0 ] = new ReadWriteBackupDevice( fileName, fileName, LiteSpeedBackupDeviceType.BACKUP_TO_FILE );
            }
            return destinationExt;
        }

        #region UI support
        #region UI support: UI only - for EditForm,  not for DTS XML
        // password for backup engine and confirm password for our UI
        private string confirmPassword = string.Empty;

        /// <summary>
        /// Confirm Password
        /// </summary>
        [Bindable( true )]
        [Browsable( false )]
        [PasswordPropertyText( true )]
        public string ConfirmPassword
        {
            // Used by the editor and GetValidate only; the setter always notifies, even for an
            // unchanged value, and accepts null.
            get { return confirmPassword; }
            set
            {
                confirmPassword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Init default value
        /// </summary>
        protected override void LoadDefaultValues()
        {
            // Without a connection nothing is loaded, not even the base defaults. Otherwise base
            // defaults, the server's extended defaults, the per-user template and the per-server
            // TSM and SmartDisk defaults are applied in that order inside one init bracket.
            Quest.MaintenancePlan.PL.MaintenanceHead.CoreConnection connection = TaskConnection;
            if ( connection == null )
                return;

            BeginInit();
            try
            {
                base.LoadDefaultValues();

                Quest.MaintenancePlan.PL.Utils.Objects.LiteSpeedDefaults liteSpeedDefaults = connection.ServerInfo.LiteSpeedDefaults;
                // Compression, encryption and the existing-backups action come from the server
                // defaults for every engine; the level is clamped by the setter against the bound
                // in effect at this point.
                CompressionLevel = liteSpeedDefaults.CompressionLevel;
                EncryptionLevel = liteSpeedDefaults.EncryptionLevel;
                ExistingBackupsAction = liteSpeedDefaults.ExistingBackupsAction;
                // The remaining tuning values are taken from the server only for engines older
                // than Version610.
                if ( LessThan( ScriptConsts.Version610 ) )
                {
                    Affinity = liteSpeedDefaults.Affinity;
                    BufferCount = liteSpeedDefaults.BufferCount;
                    MaxTransferSize = liteSpeedDefaults.MaxTransferSize;
                    Throttle = liteSpeedDefaults.Throttle;
                    Priority = liteSpeedDefaults.Priority;
                    BackupThreads = liteSpeedDefaults.BackupThreads;
                    Comment = liteSpeedDefaults.Comment;
                }

                // The template comes from the current user's registry; a missing or empty value
                // falls back to BackupFileFormatTemplate, and when the key cannot be opened the
                // template stays as it is.
                using ( RegistryHelper reg = new RegistryHelper( RootKey.CurrentUser, 0x20019u ) )
                {
                    if ( reg.OpenKey( "Software\\Velrotia\\SqlLiteSpeed\\SQLLiteSpeed" ) )
                    {
                        try
                        {
                            string template = reg.GetString( "defaultBackupFileTemplate" );
                            BackupFileTemplate = ( !string.IsNullOrEmpty( template ) ) ? template : BackupFileFormatTemplate;
                        }
                        finally
                        {
                            reg.CloseKey();
                        }
                    }
                }
                LoadTSMDefaults();
                LoadSmartDiskDefaults();
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// Reads per-server settings from a current-user registry key named after the connection's
        /// server; the owner password is stored encrypted and decrypted with Crypt.DecryptPassword.
        /// Any exception is logged and swallowed, so missing or broken defaults never stop
        /// LoadDefaultValues.
        /// </summary>
        private void LoadTSMDefaults()
        {
            try
            {
                CoreConnection connection = TaskConnection;
                if ( connection != null )
                    using ( RegistryHelper reg = new RegistryHelper( RootKey.CurrentUser,
                            0x20019u ) )
                    {
                        if ( reg.OpenKey( string.Format( "Software\\Velrotia\\SqlLiteSpeed\\TSMDefaults\\{0}",
                            connection.ServerName ) ) )
                        {
                            tsmStorage.BeginInit();
                            try
                            {
                                tsmStorage.ClientNode = reg.GetString( "ClientNode" );
                                string password = reg.GetString( "ClientOwnerPwd" );
                                if ( !string.IsNullOrEmpty( password ) )
                                    tsmStorage.ClientOwnerPassword = Crypt.DecryptPassword( password );
                                tsmStorage.ConfigurationFile = reg.GetString( "ConfigFile" );
                                tsmStorage.UsePasswordAccessGenerate = reg.GetBoolean( "PasswordAccessGen" );
                                tsmStorage.DeviceTimeoutMinutes = reg.GetInteger( "DeviceTimeoutMinutes" );
                            }
                            finally
                            {
                                tsmStorage.EndInit();
                            }
                        }
                    }
            }
            catch ( Exception ex )
            {
                LogManager.Log.Error( "LoadTSMDefaults()", ex );
            }
        }

        /// <summary>
        /// Same pattern for SmartDisk: the user name is stored under the value Client and the
        /// encrypted password under ClientPwd, both below a key per server name.
        /// </summary>
        private void LoadSmartDiskDefaults()
        {
            try
            {
                CoreConnection connection = TaskConnection;
                if ( connection != null )
                    using ( RegistryHelper reg = new RegistryHelper( RootKey.CurrentUser,
                            0x20019u ) )
                    {
                        if ( reg.OpenKey( string.Format( "Software\\Velrotia\\SqlLiteSpeed\\SmartDisk\\{0}", connection.ServerName ) ) )
                        {
                            smartDisk.BeginInit();
                            try
                            {
                                smartDisk.Host = reg.GetString( "Host" );
                                smartDisk.Port = reg.GetInteger( "Port" );
                                smartDisk.Username = reg.GetString( "Client" );
                                string password = reg.GetString( "ClientPwd" );
                                if ( !string.IsNullOrEmpty( password ) )
                                    smartDisk.Password = Crypt.DecryptPassword( password );
                            }
                            finally
                            {
                                smartDisk.EndInit();
                            }
                        }
                    }
            }
            catch ( Exception ex )
            {
                LogManager.Log.Error( "LoadTSMDefaults()", ex );
            }
        }

        /// <summary>
        /// Writes the keys that LoadDefaultValues and the two loaders read: the template always,
        /// then TSM settings for TSM media or SmartDisk settings for SmartDisk media, each under a
        /// key per server name. Passwords are encrypted with Crypt.EncryptPassword, a null one as
        /// empty text, and an exception ends the save without being reported.
        /// </summary>
        public void SaveDefaultValues()
        {
            try
            {
                using ( RegistryHelper reg = new RegistryHelper( RootKey.CurrentUser, 0x20006u ) )
                {
                    if ( reg.OpenKey( "Software\\Velrotia\\SqlLiteSpeed\\SQLLiteSpeed", true ) )
                    {
                        try
                        {
                            reg.SetString( "defaultBackupFileTemplate", BackupFileTemplate ?? String.Empty);
                        }
                        finally
                        {
                            reg.CloseKey();
                        }
                    }

                    if ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTSM ||
                         BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTSMArchive )
                    {
                        CoreConnection connection = TaskConnection;
                        if ( connection != null )
                        {
                            string serverName = connection.ServerName;
                            if ( reg.OpenKey( string.Format( "Software\\Velrotia\\SqlLiteSpeed\\TSMDefaults\\{0}", serverName ),
                                true ) )
                            {
                                try
                                {
                                    reg.SetString( "ClientNode", tsmStorage.ClientNode );
                                    reg.SetString( "ClientOwnerPwd",
                                        Crypt.EncryptPassword( ( tsmStorage.ClientOwnerPassword != null )
                                                                   ? tsmStorage.ClientOwnerPassword : string.Empty ) );
                                    reg.SetString( "ConfigFile", tsmStorage.ConfigurationFile );
                                    reg.SetBoolean( "PasswordAccessGen", tsmStorage.UsePasswordAccessGenerate );
                                    reg.SetInteger( "DeviceTimeoutMinutes", tsmStorage.DeviceTimeoutMinutes );
                                }
                                finally
                                {
                                    reg.CloseKey();
                                }
                            }
                        }
                    }
                    else if ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationSmartDisk )
                    {
                        CoreConnection connection = TaskConnection;
                        if ( connection != null )
                        {
                            string serverName = connection.ServerName;
                            if ( reg.OpenKey( string.Format( "Software\\Velrotia\\SqlLiteSpeed\\SmartDisk\\{0}", serverName ),
                                true ) )
                            {
                                try
                                {
                                    reg.SetString( "Host", smartDisk.Host );
                                    reg.SetInteger( "Port", smartDisk.Port );
                                    reg.SetString( "Client", smartDisk.Username );
                                    reg.SetString( "ClientPwd",
                                        Crypt.EncryptPassword( ( smartDisk.Password != null )
                                                                   ? smartDisk.Password : string.Empty ) );
                                }
                                finally
                                {
                                    reg.CloseKey();
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception )
            {
            }
        }

        public void AdvancedOptionsEditUI()
        {
            // Opens the advanced options editor bound to this task in editable mode.
            LiteSpeedAdvOptEdit advOptEdit = new LiteSpeedAdvOptEdit { Task = this };
            advOptEdit.EditGUI( EditModeUI.AllowEdit );
        }

        [Browsable( false ), Bindable( true )]
        public bool EncryptionSupport
        {
            get
            {
                // False without a connection; otherwise the encryption support reported in the
                // server information.
                CoreConnection connection = TaskConnection;
                bool isSupport = ( connection != null );
                if ( isSupport )
                {
                    isSupport = connection.ServerInfo.LiteSpeedDescription.EncryptionSupport;
                }
                return isSupport;
            }
        }

        [Browsable( false ), Bindable( true )]
        public bool EncryptionNotSupported
        {
            get
            {
                return !EncryptionSupport;
            }
        }

        [Browsable( false ), Bindable( true )]
        public bool CanChangeSecureBackup
        {
            get
            {
                // Secure backup needs ExtendEngine, LiteSpeedEnabled and encryption support;
                // CanChangeEncryptionValue below adds the condition that SecureBackup is on.
                return ExtendEngine && LiteSpeedEnabled && EncryptionSupport;
            }
        }

        [Browsable( false ), Bindable( true )]
        public bool CanChangeEncryptionValue
        {
            get
            {
                return ExtendEngine && LiteSpeedEnabled && SecureBackup && EncryptionSupport;
            }
        }
        //ex) not support disk, only support file
        public bool IsBackupToDisk
        {
            get
            {
                // True for disk devices and for every auto-created destination, since the native
                // auto path always writes DISK = targets.
                return BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationDisk ||
                       DestinationCreationType == DestinationCreationType.Auto;
            }
        }


        [Browsable( false ), Bindable( true )]
        public bool CanChangeDlbClick
        {
            get
            {
                // Needs ExtendEngine and LiteSpeedEnabled, then either auto creation or disk
                // media; for disk media below Version600 the existing backups must also be
                // overwritten, so an appending disk destination on an older engine cannot use
                // double-click output.
                bool greaterThanEnginge = GreaterThanEquals( ScriptConsts.Version600 );
                return ( ExtendEngine &&
                        LiteSpeedEnabled &&
                        ( ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationDisk &&
                          ( greaterThanEnginge ||
                          ( !greaterThanEnginge &&
                          ExistingBackupsAction == FileWriteMode.Overwrite ) ) ||
                        DestinationCreationType == DestinationCreationType.Auto ) ) );
            }
        }

        public bool CanChangeDblClickStubloader
        {
            // Stubloader-only output needs an effective DblClick and an engine at Version700 or
            // later.
            get { return DblClick && GreaterThanEquals( ScriptConsts.Version700 ); }
        }

        [Browsable( false ), Bindable( true )]
        public virtual bool CanChangeOLRSpeed
        {
            get
            {
                // Requires extended mode, disk media or auto creation, and any action other than
                // partialDB; GetScript checks it before writing the OLR switch.
                return ExtendEngine &&
                        LiteSpeedEnabled &&
                        ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationDisk ||
                        DestinationCreationType == DestinationCreationType.Auto ) && 
                        BackupAction != ActionTypeBackup.partialDB;
            }
        }

        [Browsable( false ), Bindable( true )]
        public bool CanChangeTimeStamp
        {
            get
            {
                // Requires extended mode, enabled auto creation and disk or tape media.
                return LiteSpeedEnabled
                       && AutoCreationTypeEnabled
                       &&
                    ( ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationDisk ) ||
                      ( BackupPhisycalDestinationType == EnumBackupDeviceType.DestinationTape ) );
            }
        }

        [Browsable( false ), Bindable( true )]
        public bool CanChangeShrinkLogFile
        {
            get
            {
                // Only full backups of whole databases in extended mode offer log shrinking.
                return LiteSpeedEnabled && PlanBackupType == PlanBackupType.FullBackup && BackupAction == ActionTypeBackup.fullDB;
            }
        }
        #endregion

        #region UI : support StackPropertiveGrid only
        [Browsable( false )]
        public bool PasswordIncorrect
        {
            get
            {
                // Reports a mismatch only while SecureBackup is on, using the same case-sensitive
                // comparison as GetValidate.
                return SecureBackup && String.Compare( Password, ConfirmPassword ) != 0;
            }
        }

        [Browsable( false )]
        public Color PasswordIndicator
        {
            get
            {
                // Grey text whenever the two entries differ, whether SecureBackup is on or not.
                return String.Compare( Password, ConfirmPassword ) != 0
                           ? SystemColors.GrayText
                           : SystemColors.WindowText;
            }
        }
        #endregion

        #region UI:UITypeDescriptor.cs GetPropertyValue(ITypeDescriptorContext c) support

        #region IEnumerable
        ///////////////////////////////////////////////////////////////////////////////

        //priority
        [Browsable( false )]
        public NamedDescription[] PriorityList
        {
            get { return priorityList; }
        }

        /// <summary>
        /// Static, so the resource strings are resolved once when the type is initialised; InValid
        /// is not among the three choices.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] priorityList =
             {
                 new NamedDescription( ResMng.GetString( "PriorityNormal" ), PriorityType.Normal ),
                 new NamedDescription( ResMng.GetString( "PriorityAboveNormal" ), PriorityType.AboveNormal ),
                 new NamedDescription( ResMng.GetString( "PriorityHigh" ), PriorityType.High )
             };

        //encryption
        [Browsable( false )]
        public NamedDescription[] EncryptionLevelList
        {
            get { return cryptLevel; }
        }

        /// <summary>
        /// The nine encryption choices offered by EncryptionLevelList, in this order; like the
        /// other lists, resolved once per type initialisation.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] cryptLevel =
             {
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel40bitRC2" ), EncryptionLevelType.BitsRC2_40 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel56bitRC2" ), EncryptionLevelType.BitsRC2_56 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel112bitRC2" ), EncryptionLevelType.BitsRC2_112 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel128bitRC2" ), EncryptionLevelType.BitsRC2_128 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel128bitRC4" ), EncryptionLevelType.BitsRC4_128 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel168bit3DES" ), EncryptionLevelType.Bits3DES_168 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel128bitAES" ), EncryptionLevelType.BitsAES_128 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel192bitAES" ), EncryptionLevelType.BitsAES_192 ),
                 new NamedDescription( ResMng.GetString(
                    "CryptLevel256bitAES" ), EncryptionLevelType.BitsAES_256 )
             };

        //logging
        [NonSerialized]
        [NotPersistent]
        internal static readonly NamedDescription[] LoggingTypeEngineList = new NamedDescription[]
            {
                new NamedDescription( ResMng.GetString( "LoggingTypeNone" ), LoggingType.None ),
                new NamedDescription( ResMng.GetString( "LoggingTypeVerbose" ), LoggingType.Verbose ),
                new NamedDescription( ResMng.GetString( "LoggingTypeCrashDump" ), LoggingType.CrashDump )
            };

        /// <summary>
        /// Four entries, including ErrorsOnly and VerboseOnFailure, against three in
        /// LoggingTypeEngineList.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] loggingTypeList511 = new NamedDescription[]
            {
                new NamedDescription( ResMng.GetString( "LoggingTypeNone" ), LoggingType.None ),
                new NamedDescription( ResMng.GetString( "LoggingTypeErrorsOnly" ), LoggingType.ErrorsOnly ),
                new NamedDescription( ResMng.GetString( "LoggingTypeVerbose" ), LoggingType.Verbose ),
                new NamedDescription( ResMng.GetString( "LoggingTypeVerboseOnFailure" ), LoggingType.VerboseOnFailure )
            };

        [Browsable( false )]
        public NamedDescription[] LoggingTypeList
        {
            
            get
            {
                return !GreaterThanEquals( ScriptConsts.Version511 ) ? loggingTypeList511 : LoggingTypeEngineList;
            }
            
        }
        #endregion




        [Browsable( false )]
        public IList TSMManagementClassList
        {
            get
            {
                Quest.MaintenancePlan.PL.MaintenanceHead.CoreConnection connection = TaskConnection;
                string[] classList;
                // Queries the server on every read, and only when there is a connection and a
                // configuration file; otherwise it returns an empty binding list.
                if ( connection != null && !string.IsNullOrEmpty( tsmStorage.ConfigurationFile ) )
                {
                    classList = connection.QueryHelper.GetTSMManagementClasses( tsmStorage );
                }
                else
                {
                    classList = new string[] { };
                }
                return ( new NamedKeyValueList( classList ) ).ToBindingList();
            }
        }

        /// <summary>
        /// Helper for TSM
        /// </summary>
        [Browsable( false )]
        public TSMSelectObject SelectTSMPath
        {
            // A new helper bound to this task is created on every read.
            get { return new TSMSelectObject( this ); }
        }

        [Browsable( false )]
        public bool IsDefaultBackupThreads
        {
            // Only 0 counts as default; the initial -1 does not.
            get { return BackupThreads == 0; }
        }

        [Bindable( true ), Browsable( false )]
        public int MaxCompressionValue
        {
            get
            {
                // Engines older than Version600 always get 11, so a stored bound of 8 is raised to
                // 11; newer engines use the stored bound unchanged.
                int maxvalue = maxCompressionValue;
                if ( maxvalue < MaxOldCompressionLevel && LessThan( ScriptConsts.Version600 ) )
                {
                    maxvalue = MaxOldCompressionLevel;
                }
                return maxvalue;
            }
        }

        [Bindable( true ), Browsable( false )]
        public bool CanSelectBackupComponent
        {
            get
            {
                // Files and filegroups can be chosen only for exactly one selected database, a
                // non-partial action, SystemDb not set in Exclude, and either ExtendEngine or not
                // CreateOldStyle.
                return BackupAction != ActionTypeBackup.partialDB &&
                       SelectedDatabases.Count == 1 &&
                       ( Exclude & ExcludeMode.SystemDb ) != ExcludeMode.SystemDb &&
                       ( ExtendEngine || !CreateOldStyle );
            }
        }

        [Bindable( true ), Browsable( false )]
        public List<DatabaseFilegroup> FileGroupList
        {
            get
            {
                CoreConnection connection = TaskConnection;
                // Asks the server for the filegroups of that single database; empty when selection
                // is not allowed or there is no connection.
                return ( connection != null && CanSelectBackupComponent )
                           ? connection.QueryHelper.GetFilegroups( SelectedDatabases[0].ToString() )
                           : new List<DatabaseFilegroup>();
            }
        }

        [Browsable( false ), Bindable( true )]
        public bool CanChangeMirrorList
        {
            get
            {
                // Requires extended mode and one of overwrite, auto creation or an exact
                // SmartDiffTask, and is never true for TSM media.
                return ( ExtendEngine &&
                         LiteSpeedEnabled &&
                         ( ExistingBackupsAction == FileWriteMode.Overwrite ||
                           DestinationCreationType == DestinationCreationType.Auto ||
                           GetType() == typeof( SmartDiffTask ) ) && !IsMediaTSM() );
            }
        }

        #region IEnumerable
        ///////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// BackupFileFormat
        /// </summary>
        [Browsable( false )]
        [Bindable( true )]
        public string BackupFileFormat
        {
            get
            {
                int index ;
                // Both TSM destination kinds get the pattern without a placeholder; every other
                // type gets the first one.
                switch ( BackupPhisycalDestinationType )
                {
                    case EnumBackupDeviceType.DestinationTSM:
                    case EnumBackupDeviceType.DestinationTSMArchive:
                        index = 1;
                        break;
                    default:
                        index = 0;
                        break;
                }
                return backupFormat[ index ];
            }
        }

        #endregion
        #endregion

        #region Reliability

        private bool GetFlag( Reliability flag )
        {
            // Reads the raw field and so ignores IsReliability; the public flag getters add that
            // check themselves.
            return ( reliability & flag ) != Reliability.None;
        }

        /// <summary>
        /// Setting ORs the flag in; clearing ANDs with Reliability.All XOR the flag, so clearing
        /// Checksum from Checksum plus ContinueAfterInvalid leaves ContinueAfterInvalid. The OR
        /// reads through the Reliability getter, which yields None while IsReliability is false.
        /// </summary>
        private void SetFlag( Reliability flag, bool bBool )
        {
            // NB: assigning values is wrong - only means that you want to enable flag.
            if ( bBool )
                Reliability |= flag;
            else
                Reliability = reliability & ( Reliability.All ^ flag );
        }

        /// <summary>
        /// Perform Checksum operations on every data page  as it is read from and written to media.
        /// </summary>
        [Bindable( true ), Browsable( false )]
        public bool Checksum
        {
            // True only when the flag is stored and IsReliability holds; ContinueAfterError works
            // the same way for ContinueAfterInvalid.
            get { return GetFlag( Reliability.Checksum ) && IsReliability; }
            set { SetFlag( Reliability.Checksum, value ); }
        }

        /// <summary>
        /// Continue operating in the presence of database errors.
        /// </summary>
        [Bindable( true ), Browsable( false )]
        public bool ContinueAfterError
        {
            get { return GetFlag( Reliability.ContinueAfterInvalid ) && IsReliability; }
            set { SetFlag( Reliability.ContinueAfterInvalid, value ); }
        }

        /// <summary>
        /// Possible use LiteSpeed Backup Resilence 
        /// </summary>
        [Bindable( true ), Browsable( false )]
        public bool IsReliability
        {
            get
            { 
                // Needs a connection, an engine above Version610, a server major version above 8
                // and extended mode.
                CoreConnection connection = TaskConnection;
                return ( !ReferenceEquals( connection, null ) &&
                         GreaterThan( ScriptConsts.Version610 ) &&
                                      connection.ServerMajorVersion > 8 &&
                                         LiteSpeedEnabled );
            }
        }
        #endregion

        #region UI support: Backup Fileformat - BackupFileTemplate & BackupFileExtension
        /// <summary>
        /// Use backup file template mechanism
        /// </summary>
        public bool UseBackupFileFormat
        {
            // Templates apply from Version650 onward, the same threshold UpdateFileMask checks.
            get { return GreaterThanEquals( ScriptConsts.Version650 ); }
        }

        /// <summary>
        /// Predefined backup file name template
        /// </summary>
        public string BackupFileFormatTemplate
        {
            get
            {
                // TSM media get the short pattern with only %D and %T; other media get the
                // timestamped pattern with extension.
                return ( IsMediaTSM() ) ? "%D_%T" : "%D_%T_%Y-%m-%d-%H%M%S.%EXT%";
            }
        }

        #endregion
        #region UI support: Compression type and compression engine
        //Compression type
        
        [Browsable( false )]
        public NamedDescription[] AdaptiveCompressionTypeList
        {
            get
            {
                // The first entry, the adaptive choice, is disabled when the connection's engine
                // is below Version650 or its license is not Enterprise.
                List<NamedDescription> result = new List<NamedDescription>( adaptiveCompressionTypeList );
                if (
                    ScriptConsts.Version650.CompareTo( TaskConnection.Engine ) > 0 ||
                    TaskConnection.ServerInfo.LiteSpeedDescription.License !=
                    LiteSpeedLicense.Enterprise
                    )
                {
                    result[ 0 ].Enabled = false;
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// The entries carry true for the adaptive choice and false for a plain numeric level.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] adaptiveCompressionTypeList =
            {
                new NamedDescription( ResMng.GetString( "actAdaptive" ), true ),
                new NamedDescription( ResMng.GetString( "actCopression" ), false )
            };

        /// <summary>
        /// Type compression list
        /// </summary>
        [Browsable( false )]

        public NamedDescription[] AdaptiveCompressionValueList
        {
            get { return adaptiveCompressionValueList; }
        }

        /// <summary>
        /// The two adaptive goals, speed first and size second.
        /// </summary>
        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] adaptiveCompressionValueList =
                    {
                        new NamedDescription(
                            ResMng.GetString( "acOptimizeSpeed" ),
                            AdaptiveCompression.WithFasterCompression
                            ),
                        new NamedDescription(
                            ResMng.GetString( "acOptimizeSize" ),
                            AdaptiveCompression.WithBetterCompression
                            )
                             
                    };



        /// <summary>
        /// Выбран ли тип сжатия
        /// </summary>
        [Browsable( false )]
        public bool CompressionType
        {
            // Adaptive compression counts as chosen when it is anything but None. Setting true
            // always selects WithFasterCompression, so it also replaces WithBetterCompression;
            // false turns adaptive compression off.
            get { return AdaptiveCompression != AdaptiveCompression.None; }
            set
            {
                AdaptiveCompression = value
                                ? AdaptiveCompression.WithFasterCompression
                                : AdaptiveCompression.None;
            }
        }

        /// <summary>
        /// Can change compression type
        /// </summary>
        [Browsable( false )]
        public bool CanChangeAdaptiveCompression
        {
            get
            {
                // With LiteSpeedEnabled this and CanChangeCompression below exclude each other,
                // exactly one being true depending on whether AdaptiveCompression is None.
                return LiteSpeedEnabled && AdaptiveCompression != AdaptiveCompression.None;
            }
        }

        [Browsable( false )]
        public bool CanChangeCompression
        {
            get
            {
                return LiteSpeedEnabled && AdaptiveCompression == AdaptiveCompression.None;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
