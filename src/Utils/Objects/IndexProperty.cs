/*
 * Describes one index of a table or view, filled by a catalog query chosen by SQL Server version,
 * and writes rebuild or reorganize statements for it. Each result column is bound by name to a
 * DataField property. Rebuild and Reorganize walk Parent links up to the owning table or view, its
 * database and the connection, and use the server version there to choose between the older DBCC
 * commands and ALTER INDEX. Both methods append to a caller-supplied StringBuilder.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Wizard;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	// The two queries must return the same column set: the SQL Server 2000 version fills columns
	// it cannot read, such as XML and partition details, with constants. {0} is the database, {1}
	// and {2} the object and owner names, {3} the object type, and {4} in the 2005 query the
	// catalog view the object is read from.
	[Serializable]
	[DataReadQuery(SQLVersion.SQLServer2000, @"
use {0}
declare @object nvarchar(1024), @owner nvarchar(1024), @type nvarchar(1024)
select @object = N{1}, @owner = N{2}, @type = N'{3}'
select
  i.name as [Name],
  i.indid  as [ID],
  cast(objectproperty(tbl.id,N'IsMSShipped') as bit) as [IsSystemObject],
  cast(indexproperty(tbl.id,i.name,N'IsFulltextKey') as bit) as [IsFullTextKey],
  ~cast(indexproperty(tbl.id,i.name,N'IsAutoStatistics') as bit) as [NoAutomaticRecomputation],
  cast(indexproperty(tbl.id,i.name,N'IndexFillFactor') as tinyint) as [FillFactor],
  cast(indexproperty(tbl.id,i.name,N'IsClustered') as bit) as [IsClustered],
  case 
    when EXISTS(select * from dbo.syscolumns as c where i.id = c.id and (i.status & 0x800) = 0x800) then 1 
    when indexproperty(tbl.id, i.name, N'IsUnique') = 1 then 2  
    else 0 
  end as [IndexKeyType],
  cast(indexproperty(tbl.id, i.name, N'IsUnique') as bit) as [IsUnique],
  (i.status & 1) as [IgnoreDuplicateKeys],
  cast(isnull(indexproperty(tbl.id, i.name, N'IsRowLockDisallowed'), 0) as bit) as [DisallowRowLocks],
  cast(isnull(indexproperty(tbl.id, i.name, N'IsPageLockDisallowed'), 0) as bit) as [DisallowPageLocks],
  cast(indexproperty(tbl.id, i.name, N'IsPadIndex') as bit) as [PadIndex],
  cast(isnull(indexproperty(tbl.id, i.name, N'IsDisabled'),0) as bit) as [IsDisabled],
  cast(0 as bit) as [IsXmlIndex],
  0 as [SecondaryXmlIndexType],
  N'' as [ParentXmlIndex],
  cast(0 as bit) as [IsSystemNamed],
  s.groupname as [FileGroup],
  N'' as [PartitionScheme],
  cast(0 as bit) as [IsPartitioned]
  from dbo.sysobjects as tbl 
  inner join dbo.sysindexes as i on 
    i.indid > 0 
    and i.indid < 255 
    and indexproperty(i.id,i.name,N'IsStatistics') <> 1
    and indexproperty(i.id, i.name, N'IsHypothetical') <> 1 
    and i.id=tbl.id
  inner join dbo.sysfilegroups as s on i.groupid = s.groupid
  inner join dbo.sysusers as stbl on stbl.uid = tbl.uid
where tbl.type = @type and tbl.name = @object and stbl.name = @owner
order by i.name
")]
	[DataReadQuery(SQLVersion.SQLServer2005, @"
use {0}
declare @object nvarchar(1024), @owner nvarchar(1024), @type nvarchar(1024)
select @object = N{1}, @owner = N{2}, @type = N'{3}'
select
  i.name as [Name],
  cast(i.index_id as int) as [ID],
  cast(objectproperty(i.object_id,N'IsMSShipped') as bit) as [IsSystemObject],
  cast(indexproperty(i.object_id,i.name,N'IsFulltextKey') as bit) as [IsFullTextKey],
  s.no_recompute as [NoAutomaticRecomputation],
  i.fill_factor as [FillFactor],
  cast(case i.index_id when 1 then 1 else 0 end as bit) as [IsClustered],
  i.is_primary_key + 2*i.is_unique_constraint as [IndexKeyType],
  i.is_unique as [IsUnique],
  i.ignore_dup_key as [IgnoreDuplicateKeys],
  ~i.allow_row_locks as [DisallowRowLocks],
  ~i.allow_page_locks as [DisallowPageLocks],
  cast(indexproperty(i.object_id, i.name, N'IsPadIndex') as bit) as [PadIndex],
  i.is_disabled as [IsDisabled],
  cast(case when i.type=3 then 1 else 0 end as bit) as [IsXmlIndex],
  case upper(isnull(xi.secondary_type,'')) when 'P' then 1 when 'V' then 2 when 'R' then 3 else 0 end as [SecondaryXmlIndexType],
  isnull(xi2.name, N'') as [ParentXmlIndex],
  cast(isnull(k.is_system_named, 0) as bit) as [IsSystemNamed],
  case when 'FG'=dsi.type then dsi.name else N'' end as [FileGroup],
  case when 'PS'=dsi.type then dsi.name else N'' end as [PartitionScheme],
  cast(case when 'PS'=dsi.type then 1 else 0 end as bit) as [IsPartitioned]
FROM {4} as obj
  inner join sys.indexes as i on (i.index_id > 0 and i.is_hypothetical = 0) and (i.object_id=obj.object_id)
  left outer join sys.stats as s on s.stats_id = i.index_id and s.object_id = i.object_id
  left outer join sys.xml_indexes as xi on xi.object_id = i.object_id and xi.index_id = i.index_id
  left outer join sys.xml_indexes as xi2 on xi2.object_id = xi.object_id and xi2.index_id = xi.using_xml_index_id
  left outer join sys.key_constraints as k on k.parent_object_id = i.object_id and k.unique_index_id = i.index_id
  left outer join sys.data_spaces as dsi on dsi.data_space_id = i.data_space_id
where(obj.type = @type)and(obj.name=@object and SCHEMA_NAME(obj.schema_id)=@owner)
order by i.name
")]
	public class IndexProperty : ElementNamed
	{
		#region Enum IndexKeyType

		// Values match the IndexKeyType column: in the 2005 query is_primary_key +
		// 2*is_unique_constraint gives 0, 1 or 2.
		public enum IndexKeyTypeProperty
		{
			None = 0,
			DriPrimaryKey = 1,
			DriUniqueKey = 2
		}

		#endregion

		#region Properties - Override

		[DataField( "name")]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		[DataField( "ID")]
		public override string ID
		{
			get
			{
				return base.ID;
			}
			set
			{
				base.ID = value;
			}
		}

		protected override bool UseElementName
		{
			get { return true; }
		}

		#endregion

		#region Properties

		[DataField( "DisallowPageLocks")]
		public bool DisallowPageLocks { get; internal set; }

		[DataField( "DisallowRowLocks")]
		public bool DisallowRowLocks { get; internal set; }

		[DataField( "FileGroup")]
		public string FileGroup { get; internal set; }

		// Both queries return this as a tinyint, so it fits a Byte.
		[DataField( "FillFactor")]
		public Byte FillFactor { get; internal set; }

		[DataField( "IgnoreDuplicateKeys")]
		public bool IgnoreDuplicateKeys { get; internal set; }

		[DataField( "IndexKeyType")]
		public IndexKeyTypeProperty IndexKeyType { get; set; }

		[DataField( "IsClustered")]
		public bool IsClustered { get; internal set; }

		[DataField( "IsDisabled")]
		public bool IsDisabled { get; internal set; }

		[DataField( "IsFullTextKey")]
		public bool IsFullTextKey { get; internal set; }

		[DataField( "IsPartitioned")]
		public bool IsPartitioned { get; internal set; }

		[DataField( "IsSystemNamed")]
		public bool IsSystemNamed { get; internal set; }

		[DataField( "IsSystemObject")]
		public bool IsSystemObject { get; internal set; }

		[DataField( "IsUnique")]
		public bool IsUnique { get; internal set; }

		[DataField( "IsXmlIndex")]
		public bool IsXmlIndex { get; internal set; }

		// The 2000 query derives this by bitwise NOT of IsAutoStatistics; the 2005 query reads
		// no_recompute directly.
		[DataField( "NoAutomaticRecomputation")]
		public bool NoAutomaticRecomputation { get; internal set; }

		[DataField( "PadIndex")]
		public bool PadIndex { get; internal set; }

		[DataField( "ParentXmlIndex")]
		public string ParentXmlIndex { get; internal set; }

		[DataField( "PartitionScheme")]
		public string PartitionScheme { get; internal set; }

		#endregion

		#region Methods

		// Parent must be a TableViewProperty, its Parent a DatabaseDescription and that one's
		// Parent a CoreConnection; otherwise the casts throw. fillFactor is handed to the server
		// as 100 - fillFactor, and 0 or below leaves the fill factor unset.
		public void Rebuild( StringBuilder sb, int fillFactor, bool sortInTempdb, bool keepOnline, bool allIndexes )
		{
			TableViewProperty tableViewProperty = ( TableViewProperty ) Parent;
			DatabaseDescription databaseDescription = ( DatabaseDescription ) tableViewProperty.Parent;

			// && binds tighter than ||, so DBCC DBREINDEX is used when the server's major version
			// is below 9, or when the parent is a view in a database with compatibility level
			// below 9.
			if( ( ( CoreConnection ) databaseDescription.Parent ).ServerMajorVersion < 9 || tableViewProperty is ViewProperty && ( ( DatabaseDescription ) tableViewProperty.Parent ).CompatibilityLevel < 9 )
			{
				if( allIndexes )
				{
					// With allIndexes the DBCC form rebuilds every index of the object and passes
					// no fill factor, so fillFactor is ignored here.
					ScriptConsts.Append( sb, ScriptConsts.Format( "DBCC DBREINDEX(N'{0}.{1}')", ScriptConsts.QuoteName( tableViewProperty.Schema ), ScriptConsts.QuoteName( tableViewProperty.Name ) ) );
				}
				else
				{
					// fillFactor 10 is written as 90; fillFactor 0 is written as 0. The per-index
					// options used in the ALTER INDEX branch are not emitted here.
					ScriptConsts.Append(
						sb,
						ScriptConsts.Format( "DBCC DBREINDEX(N'{0}.{1}', N'{2}', {3})", ScriptConsts.QuoteName( tableViewProperty.Schema ), ScriptConsts.QuoteName( tableViewProperty.Name ), ScriptConsts.QuoteName( Name ), fillFactor > 0 ? 100 - fillFactor : 0 ) );
				}
			}
			else
			{
				ScriptConsts.Append( sb, ScriptConsts.Format( "ALTER INDEX {0} ON {1}.{2} REBUILD WITH (", allIndexes ? "ALL" : ScriptConsts.QuoteName( Name ), ScriptConsts.QuoteName( tableViewProperty.Schema ), ScriptConsts.QuoteName( tableViewProperty.Name ) ) );
				if( fillFactor > 0 )
				{
					ScriptConsts.AppendFormat( sb, "FILLFACTOR = {0}, ", 100 - fillFactor );
				}
				ScriptConsts.AppendBool( sb, "PAD_INDEX", PadIndex );
				ScriptConsts.AppendBool( sb, "STATISTICS_NORECOMPUTE", NoAutomaticRecomputation );
				// The query gives Disallow flags while ALTER INDEX takes ALLOW options, hence the
				// negation.
				ScriptConsts.AppendBool( sb, "ALLOW_ROW_LOCKS", !DisallowRowLocks );
				ScriptConsts.AppendBool( sb, "ALLOW_PAGE_LOCKS", !DisallowPageLocks );
				ScriptConsts.AppendBool( sb, "SORT_IN_TEMPDB", sortInTempdb );
				// IGNORE_DUP_KEY is written only for a unique index that backs no primary key or
				// unique constraint and is not an XML index.
				if( IsUnique && IndexKeyType == IndexKeyTypeProperty.None && !IsXmlIndex )
				{
					ScriptConsts.AppendBool( sb, "IGNORE_DUP_KEY", IgnoreDuplicateKeys );
				}

				// ONLINE is always the last option appended, so the trim below always has a
				// trailing separator to remove.
				ScriptConsts.AppendBool( sb, "ONLINE", keepOnline );
				// Drops the last two characters, the ", " that ends the last option (as the
				// FILLFACTOR format shows), before closing the list.
				sb.Length -= 2;
				sb.Append( ")" );
			}
		}

		// Same Parent chain as Rebuild. compactLargeObjects and allIndexes affect only the ALTER
		// INDEX form.
		public void Reorganize( StringBuilder sb, bool compactLargeObjects, bool allIndexes )
		{
			TableViewProperty tableViewProperty = ( TableViewProperty ) Parent;
			DatabaseDescription databaseDescription = ( DatabaseDescription ) tableViewProperty.Parent;

			// Unlike Rebuild, only the server version is checked; view compatibility level plays
			// no part.
			if( ( ( CoreConnection ) databaseDescription.Parent ).ServerMajorVersion < 9 )
			{
				// DBCC INDEXDEFRAG always names this one index, even when allIndexes is true.
				ScriptConsts.AppendFormat( sb, "DBCC INDEXDEFRAG(N'{0}', N'{1}.{2}', N'{3}')", ScriptConsts.QuoteName( databaseDescription.Name ), ScriptConsts.QuoteName( tableViewProperty.Schema ), ScriptConsts.QuoteName( tableViewProperty.Name ), ScriptConsts.QuoteName( Name ) );
			}
			else
			{
				ScriptConsts.AppendFormat( sb, "ALTER INDEX {0} ON {1}.{2} REORGANIZE  WITH (", allIndexes ? "ALL" : ScriptConsts.QuoteName( Name ), ScriptConsts.QuoteName( tableViewProperty.Schema ), ScriptConsts.QuoteName( tableViewProperty.Name ) );
				ScriptConsts.AppendBool( sb, "LOB_COMPACTION", compactLargeObjects );
				// Removes the ", " left after LOB_COMPACTION so the option list closes cleanly.
				sb.Length -= 2;
				ScriptConsts.Append( sb, ")" );
			}
		}

		#endregion
	}
}
