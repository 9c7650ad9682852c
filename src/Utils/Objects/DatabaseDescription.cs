/*
 * Describes one database on a connected server, filled from one row of a version-specific catalog
 * query, and turns its status columns into readable text. Each DataReadQuery attribute yields the
 * same named columns, so the DataField properties bind the same way for every server version.
 * State builds a comma-separated status string from resource strings through AppendState, and
 * ToString appends that string to the name. Under a CoreConnection parent, GetChildElementList
 * lists the database's tables and then its views through that connection. Tables and Views split
 * AllowedItems by object type, and moving the description to another parent clears its children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    // Four queries, one per SQLVersion tag, return the same named columns ordered by name, skip
    // tempdb and mark master, model and msdb as system databases. The two oldest read
    // DATABASEPROPERTY flags from sysdatabases: SQLServer7 reports RecoveryModel as a fixed 1,
    // while SQLServer2000 maps SIMPLE to 3, FULL to 1 and anything else to 2. The newer two derive
    // the flags from the state and user_access codes in sys.databases, and they drop rows that
    // have a source_database_id or mirroring_role 2. Only SQLServer2012 fills the replica columns,
    // by left-joining a temporary table of the local replica's group, role and synchronization
    // state on database name.
    [Serializable]
    [DataReadQuery(SQLVersion.SQLServer7,
@"
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
select
	[name],
	ISNULL(DATABASEPROPERTY([name], N'IsDetached'), 0) AS IsDetached,
	ISNULL(DATABASEPROPERTY([name], N'IsShutdown'), 0) AS IsShutdown,
	ISNULL(DATABASEPROPERTY([name], N'IsSuspect'), 0) AS IsSuspect,	
	ISNULL(DATABASEPROPERTY([name], N'IsOffline'), 0) AS IsOffline,
	ISNULL(DATABASEPROPERTY([name], N'IsInLoad'), 0) AS IsInLoad,
	ISNULL(DATABASEPROPERTY([name], N'IsInRecovery'), 0) AS IsInRecovery,
	ISNULL(DATABASEPROPERTY([name], N'IsNotRecovered'), 0) AS IsNotRecovered,
	ISNULL(DATABASEPROPERTY([name], N'IsEmergencyMode'), 0) AS IsEmergencyMode,
	ISNULL(DATABASEPROPERTY([name], N'IsInStandBy'), 0) AS IsInStandBy,
	ISNULL(DATABASEPROPERTY([name], N'IsReadOnly'), 0) AS IsReadOnly,
	ISNULL(DATABASEPROPERTY([name], N'IsSingleUser'), 0) AS IsSingleUser,
	ISNULL(DATABASEPROPERTY([name], N'IsDboOnly'), 0) AS IsDboOnly,
  0 as [ReplicaRole],
  '' as [ReplicaGroup],
  -1 as [ReplicaState],
	case when [name] in (N'master', N'model', N'msdb') then 1 else 0 end AS IsSystem,
	1 AS RecoveryModel,
	cmptlevel AS [CompatibilityLevel]
from master.dbo.sysdatabases
where [name] <> N'tempdb'
order by [name]
")]
    [DataReadQuery(SQLVersion.SQLServer2000,
@"
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
select
	[name],
	ISNULL(DATABASEPROPERTY([name], N'IsDetached'), 0) AS IsDetached,
	ISNULL(DATABASEPROPERTY([name], N'IsShutdown'), 0) AS IsShutdown,
	ISNULL(DATABASEPROPERTY([name], N'IsSuspect'), 0) AS IsSuspect,	
	ISNULL(DATABASEPROPERTY([name], N'IsOffline'), 0) AS IsOffline,
	ISNULL(DATABASEPROPERTY([name], N'IsInLoad'), 0) AS IsInLoad,
	ISNULL(DATABASEPROPERTY([name], N'IsInRecovery'), 0) AS IsInRecovery,
	ISNULL(DATABASEPROPERTY([name], N'IsNotRecovered'), 0) AS IsNotRecovered,
	ISNULL(DATABASEPROPERTY([name], N'IsEmergencyMode'), 0) AS IsEmergencyMode,
	ISNULL(DATABASEPROPERTY([name], N'IsInStandBy'), 0) AS IsInStandBy,
	ISNULL(DATABASEPROPERTY([name], N'IsReadOnly'), 0) AS IsReadOnly,
	ISNULL(DATABASEPROPERTY([name], N'IsSingleUser'), 0) AS IsSingleUser,
	ISNULL(DATABASEPROPERTY([name], N'IsDboOnly'), 0) AS IsDboOnly,
  0 as [ReplicaRole],
  '' as [ReplicaGroup],
  -1 as [ReplicaState],
	case when [name] in (N'master', N'model', N'msdb') then 1 else 0 end AS IsSystem,
  case DATABASEPROPERTYEX([name], N'RECOVERY')
		when N'SIMPLE' then 3
		when N'FULL' then 1
		else 2
	end AS RecoveryModel,
  cmptlevel AS [CompatibilityLevel]
from master.dbo.sysdatabases
where [name] <> N'tempdb'
order by [name]
")]
    [DataReadQuery(SQLVersion.SQLServer2005,
@"
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
select
	[name],
	0 as [IsDetached],
	0 as [IsShutdown],
  case state when 4 then 1 else 0 end  as [IsSuspect],
  case state when 6 then 1 else 0 end  as [IsOffline],
  case state when 1 then 1 else 0 end  as [IsInLoad],
  case state when 2 then 1 else 0 end  as [IsInRecovery],
  case state when 3 then 1 else 0 end  as [IsNotRecovered],
  case state when 5 then 1 else 0 end  as [IsEmergencyMode],
  is_in_standby as [IsInStandBy],
	is_read_only as [IsReadOnly],
  case user_access when 1 then 1 else 0 end  as [IsSingleUser],
  case user_access when 2 then 1 else 0 end  as [IsDboOnly],
  0 as [ReplicaRole],
  '' as [ReplicaGroup],
  -1 as [ReplicaState],
	case when [name] in (N'master', N'model', N'msdb') then 1 else 0 end as IsSystem,
	recovery_model as [RecoveryModel],
	compatibility_level as [CompatibilityLevel]
from master.sys.databases
where [name] <> N'tempdb' and cast(isnull(source_database_id, 0) as bit) <> 1 and database_id not in
(
  select database_id from msdb.sys.database_mirroring where mirroring_role=2
)
order by [name]
")]
    [DataReadQuery(SQLVersion.SQLServer2012,
@"
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
if object_id('tempdb..[#_41B818A3B324453A969CCB5406EEBA16]') is not null 
  drop table [#_41B818A3B324453A969CCB5406EEBA16]
create table #_41B818A3B324453A969CCB5406EEBA16 (replica sysname, ag sysname, role int, syncState int)
insert into #_41B818A3B324453A969CCB5406EEBA16
select db.name, ag.name, ars.role, drs.synchronization_state
from master.sys.availability_groups ag 
	inner join master.sys.availability_replicas ar on 
		ag.group_id = ar.group_id and ar.replica_server_name = SERVERPROPERTY('ServerName')
	inner join master.sys.dm_hadr_availability_replica_states ars on ar.replica_id = ars.replica_id
	inner join master.sys.databases db on ars.replica_id = db.replica_id
	inner join master.sys.dm_hadr_database_replica_states drs on db.group_database_id = drs.group_database_id and drs.is_local = 1

select
  db.[name],
  0 as [IsDetached],
  0 as [IsShutdown],
  case db.state when 4 then 1 else 0 end  as [IsSuspect],
  case db.state when 6 then 1 else 0 end  as [IsOffline],
  case db.state when 1 then 1 else 0 end  as [IsInLoad],
  case db.state when 2 then 1 else 0 end  as [IsInRecovery],
  case db.state when 3 then 1 else 0 end  as [IsNotRecovered],
  case db.state when 5 then 1 else 0 end  as [IsEmergencyMode],
  db.is_in_standby as [IsInStandBy],
  db.is_read_only as [IsReadOnly],
  case db.user_access when 1 then 1 else 0 end  as [IsSingleUser],
  case db.user_access when 2 then 1 else 0 end  as [IsDboOnly],
  isnull(tmp.role, 0) as [ReplicaRole],
  isnull(tmp.ag, '') as [ReplicaGroup],
  isnull(tmp.syncState, -1) as [ReplicaState],
  case when db.[name] in (N'master', N'model', N'msdb') then 1 else 0 end as IsSystem,
  db.recovery_model as [RecoveryModel],
  db.compatibility_level as [CompatibilityLevel]
from master.sys.databases db
left outer join #_41B818A3B324453A969CCB5406EEBA16 tmp on tmp.replica = db.name
where db.[name] <> N'tempdb' and cast(isnull(db.source_database_id, 0) as bit) <> 1 and db.database_id not in
(
  select database_id from msdb.sys.database_mirroring where mirroring_role=2
)
order by [name]
if object_id('tempdb..[#_41B818A3B324453A969CCB5406EEBA16]') is not null 
  drop table [#_41B818A3B324453A969CCB5406EEBA16]
")]
    public class DatabaseDescription : SqlElementCollection
    {
        // Methods

        static void AppendState(StringBuilder sb, string state, string arg = "")
        {
            // Looks up the text by resource key and formats it with arg only when arg is
            // non-empty, so dbPrimaryReplica with an empty ReplicaGroup is appended unformatted.
            // Every entry after the first is preceded by a comma and a space. For example, with
            // IsReadOnly and IsSingleUser set, the result is the dbReadonly text, then ", ", then
            // the dbSingleUser text.
            string name = ResMng.GetString(state);
            if (!string.IsNullOrEmpty(arg))
            {
                name = string.Format(name, arg);
            }
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            sb.Append(name);
        }

        // The table and view children were read through the old parent's connection, so they are
        // cleared and packed before the base class handles the new owner.
        protected override void OnChangeParent(Element owner)
        {
            Clear();
            Pack();
            base.OnChangeParent(owner);
        }

        // Both shorter constructors fall back to compatibility level 70 and the SIMPLE recovery
        // model, and the no-argument one also uses an empty name.
        public DatabaseDescription()
            : this(string.Empty, 70, RecoveryModel.SIMPLE)
        {
        }

        public DatabaseDescription(string name)
            : this(name, 70, RecoveryModel.SIMPLE)
        {
        }

        // Passes TableViewProperty to the base collection. The children built in
        // GetChildElementList are TableProperty and ViewProperty items, which Tables and Views
        // read back as TableViewProperty.
        public DatabaseDescription(string name, int compatibilityLevel, RecoveryModel recoveryModel)
            : base((typeof(TableViewProperty)))
        {
            Name = name;
            CompatibilityLevel = compatibilityLevel;
            RecoveryModel = recoveryModel;
        }

        // Properties

        [DataField("name")]
        public override string Name { get { return base.Name; } set { base.Name = value; } }

        // Database properties.


        [DataField("CompatibilityLevel")]
        public int CompatibilityLevel { get; internal set; }

        // Comes from the query's integer RecoveryModel column, and the SQLServer7 query always
        // supplies 1.
        [DataField("RecoveryModel")]
        public RecoveryModel RecoveryModel { get; internal set; }

        [DataField("IsSystem")]
        public bool IsSystem { get; internal set; }

        [DataField("IsDetached")]
        public bool IsDetached { get; internal set; }

        [DataField("IsShutdown")]
        public bool IsShutdown { get; internal set; }

        [DataField("IsSuspect")]
        public bool IsSuspect { get; internal set; }

        [DataField("IsOffline")]
        public bool IsOffline { get; internal set; }

        [DataField("IsInLoad")]
        public bool IsInLoad { get; internal set; }

        [DataField("IsInRecovery")]
        public bool IsInRecovery { get; internal set; }

        [DataField("IsNotRecovered")]
        public bool IsNotRecovered { get; internal set; }

        [DataField("IsEmergencyMode")]
        public bool IsEmergencyMode { get; internal set; }

        [DataField("IsInStandBy")]
        public bool IsInStandBy { get; internal set; }

        [DataField("IsReadOnly")]
        public bool IsReadOnly { get; internal set; }

        [DataField("IsSingleUser")]
        public bool IsSingleUser { get; internal set; }

        [DataField("IsDboOnly")]
        public bool IsDboOnly { get; internal set; }

        // The replica columns are filled only for databases in an availability group on this
        // server's replica. Other rows carry 0 for the role, -1 for the state and an empty group
        // name.
        [DataField("ReplicaRole")]
        public ReplicaRole ReplicaRole { get; internal set; }

        [DataField("ReplicaState")]
        public ReplicaState ReplicaState { get; internal set; }

        [DataField("ReplicaGroup")]
        public string ReplicaGroup { get; internal set; }

        // True when any of these nine flags is set. IsReadOnly, IsSingleUser and IsDboOnly do not
        // count, and neither does the replica state.
        public bool IsStateOffLine
        {
            get
            {
                return IsDetached | IsShutdown | IsSuspect | IsOffline | IsInLoad | IsInRecovery | IsNotRecovered | IsEmergencyMode | IsInStandBy;
            }
        }

        public string State
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // When ReplicaState is NONE, every raised flag is listed in the fixed order below.
                // Any other replica state hides the plain flags and shows only the synchronization
                // state followed by the role. For example, a database that is both offline and
                // read-only gives the dbOffline text, a comma, then the dbReadonly text.
                if (ReplicaState == ReplicaState.NONE)
                {
                    if (IsDetached)
                    {
                        AppendState(sb, "dbDetached");
                    }
                    if (IsShutdown)
                    {
                        AppendState(sb, "dbShutdown");
                    }
                    if (IsSuspect)
                    {
                        AppendState(sb, "dbSuspect");
                    }
                    if (IsOffline)
                    {
                        AppendState(sb, "dbOffline");
                    }
                    if (IsInLoad)
                    {
                        AppendState(sb, "dbLoading");
                    }
                    if (IsInRecovery)
                    {
                        AppendState(sb, "dbRecovering");
                    }
                    if (IsNotRecovered)
                    {
                        AppendState(sb, "dbNotRecovered");
                    }
                    if (IsEmergencyMode)
                    {
                        AppendState(sb, "dbEmergencyMode");
                    }
                    if (IsInStandBy)
                    {
                        AppendState(sb, "dbStandBy");
                    }
                    if (IsReadOnly)
                    {
                        AppendState(sb, "dbReadonly");
                    }
                    if (IsSingleUser)
                    {
                        AppendState(sb, "dbSingleUser");
                    }
                    if (IsDboOnly)
                    {
                        AppendState(sb, "dbDBOUseOnly");
                    }
                }
                else
                {
                    // A replica state not named here adds no text, and a role other than PRIMARY
                    // or SECONDARY adds none either, so State can come back empty.
                    switch (ReplicaState)
                    {
                        case ReplicaState.NOT_SYNCHRONIZING:
                            AppendState(sb, "dbReplicaNotSynchronizing");
                            break;
                        case ReplicaState.SYNCHRONIZING:
                            AppendState(sb, "dbReplicaSynchronizing");
                            break;
                        case ReplicaState.SYNCHRONIZED:
                            AppendState(sb, "dbReplicaSynchronized");
                            break;
                        case ReplicaState.REVERTING:
                            AppendState(sb, "dbReplicaReverting");
                            break;
                        case ReplicaState.INITIALIZING:
                            AppendState(sb, "dbReplicaInitializing");
                            break;
                    }
                    // The role entry is formatted with the group name and always follows the
                    // synchronization entry.
                    if (ReplicaRole == ReplicaRole.PRIMARY)
                    {
                        AppendState(sb, "dbPrimaryReplica", ReplicaGroup);
                    }
                    if (ReplicaRole == ReplicaRole.SECONDARY)
                    {
                        AppendState(sb, "dbSecondaryReplica", ReplicaGroup);
                    }
                }
                return sb.ToString();
            }
        }

        protected override bool UseElementName
        {
            get
            {
                return true;
            }
        }

        // Adds the state in parentheses only when it still has text after trimming. A database
        // with no flags prints as its bare name, and an offline one prints as its name, a space,
        // and the dbOffline text in parentheses.
        public override string ToString()
        {
            string result = Name;
            string state = State.Trim();
            if (!string.IsNullOrEmpty(state))
            {
                result += string.Format(" ({0})", state);
            }
            return result;
        }

        // Requires Parent to be a CoreConnection: any other parent type throws on the cast, and a
        // null parent fails on QueryHelper. The quoted database name is the single query argument
        // for both lists, and tables are added before views, so the returned list keeps that
        // order.
        protected override object GetChildElementList()
        {
            CoreConnection connection = (CoreConnection)Parent;

            string dbName = ScriptConsts.QuoteName(Name);
            List<Element> result = new List<Element>();

            foreach (TableProperty tp in connection.QueryHelper.ExecuteList<TableProperty>(new object[] { dbName }))
            {
                result.Add(tp);
            }

            foreach (ViewProperty vp in connection.QueryHelper.ExecuteList<ViewProperty>(new object[] { dbName }))
            {
                result.Add(vp);
            }

            return result;
        }

        // Builds a new list from AllowedItems on every read, keeping only table entries in their
        // existing order. The list is wrapped read-only, so callers cannot add to it.
        public IList<TableViewProperty> Tables
        {
            get
            {
                List<TableViewProperty> tableList = new List<TableViewProperty>();
                foreach (TableViewProperty tp in AllowedItems)
                {
                    if (tp.ObjectType == ObjectSelectionType.Table)
                    {
                        tableList.Add(tp);
                    }
                }
                return new ReadOnlyCollection<TableViewProperty>(tableList);
            }
        }

        // Applies the same filter as Tables, for view entries, so an item that is neither a table
        // nor a view appears in neither list.
        public IList<TableViewProperty> Views
        {
            get
            {
                List<TableViewProperty> viewsList = new List<TableViewProperty>();
                foreach (TableViewProperty tp in AllowedItems)
                {
                    if (tp.ObjectType == ObjectSelectionType.View)
                    {
                        viewsList.Add(tp);
                    }
                }
                return new ReadOnlyCollection<TableViewProperty>(viewsList);
            }
        }
    }


}
