/*
 * Row type for the list of user tables in one database, adding storage, replication, partition and
 * row-count details to the columns TableViewProperty maps. Three version-tagged queries produce
 * the same column set, and {0} takes the database name for the leading use statement. Each table
 * is joined to its single index row with id below 2, which is its heap (0) or clustered index (1).
 * Each table therefore yields one row, and HasClusteredIndex reads 1 only for id 1.
 */
using System;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Enumerations;

namespace Quest.MaintenancePlan.PL.Utils.Objects {
	// The SQL Server 7 and 2000 queries copy the owner name into Schema and fix IsSchemaOwned to
	// 1. The SQL Server 7 query also keeps only IsTable objects, skips names starting with #, and
	// takes each trigger flag as the maximum of the matching ExecIs property over the table's TR
	// objects, or 0 when there are none. The 2005 query reads Schema from schema_id, sets
	// IsSchemaOwned when principal_id is null and then finds the owner through OwnerId. It also
	// counts a table that carries the microsoft_database_tools_support extended property as a
	// system object.
	[Serializable]
	[DataReadQuery(SQLVersion.SQLServer7,
@"
use {0}
select 
  0 as [type],
  tbl.name as [Name],
  tbl.id as [ID],
  tbl.crdate as [CreateDate],
  stbl.name as [Owner],
  stbl.name as [Schema],
  1 as [IsSchemaOwned],
  cast(case when (objectproperty(tbl.id, N'IsMSShipped')=1) then 1 when 1 = objectproperty(tbl.id, N'IsSystemTable') then 1 else 0 end as bit) as [IsSystemObject],
  cast(isnull((select max(objectproperty(strg.id, N'ExecIsAfterTrigger')) from sysobjects as strg where strg.parent_obj = tbl.id and strg.xtype = 'TR'), 0) as bit) as [HasAfterTrigger],
  cast(isnull((select max(objectproperty(strg.id, N'ExecIsInsertTrigger')) from sysobjects as strg where strg.parent_obj = tbl.id and strg.xtype = 'TR'), 0) as bit)  as [HasInsertTrigger],
  cast(isnull((select max(objectproperty(strg.id, N'ExecIsDeleteTrigger')) from sysobjects as strg where strg.parent_obj = tbl.id and strg.xtype = 'TR'), 0) as bit) as [HasDeleteTrigger],
  cast(isnull((select max(objectproperty(strg.id, N'ExecIsInsteadOfTrigger')) from sysobjects as strg where strg.parent_obj = tbl.id and strg.xtype = 'TR'), 0) as bit) as [HasInsteadOfTrigger],
  cast(isnull((select max(objectproperty(strg.id, N'ExecIsUpdateTrigger')) from sysobjects as strg where strg.parent_obj = tbl.id and strg.xtype = 'TR'), 0) as bit) as [HasUpdateTrigger],
  cast(isnull(objectproperty(tbl.id, N'IsIndexed'), 0) as bit) as [HasIndex],
  cast(isnull(objectproperty(tbl.id, N'IsIndexable'), 0) as bit) as [IsIndexable],
  cast(case idx.indid when  1 then 1 else 0 end as bit) as [HasClusteredIndex],
  cast(tbl.replinfo as bit) as [Replicated],
  cast(isnull(objectproperty(tbl.id,N'IsAnsiNullsOn'), 0) as bit) as [AnsiNullsStatus],
  cast(isnull(objectproperty(tbl.id,N'IsQuotedIdentOn'), 0) as bit) as [QuotedIdentifierStatus],
  cast(idx.rows as int) as [RowCount],
  cast(case when (objectproperty(tbl.id, N'tableisfake')=1) then 1 else 0 end as bit) as [FakeSystemTable],
  fgidx.groupname as [FileGroup],
  '' as [PartitionScheme],
  0 as [IsPartitioned]
from dbo.sysobjects as tbl
  inner join sysusers as stbl on stbl.uid = tbl.uid
  inner join dbo.sysindexes as idx on idx.id = tbl.id and idx.indid < 2
  left outer join dbo.sysfilegroups as fgidx on fgidx.groupid = idx.groupid
where objectproperty(tbl.id, N'IsTable') = 1 
	and tbl.name not like N'#%' 
	and tbl.type = 'U'
order by stbl.name, tbl.name
")]
	[DataReadQuery(SQLVersion.SQLServer2005,
@"
use {0}
select
  0 as [type],
  tbl.name as [Name],
  tbl.object_id as [ID],
  tbl.create_date as [CreateDate],
  stbl.name as [Owner],
  SCHEMA_NAME(tbl.schema_id) as [Schema],
  cast(case when tbl.principal_id is null then 1 else 0 end as bit) as [IsSchemaOwned],
  cast(case 
    when tbl.is_ms_shipped = 1 then 1
    when (
        select 
            major_id 
        from 
            sys.extended_properties 
        where 
            major_id = tbl.object_id and 
            minor_id = 0 and 
            class = 1 and 
            name = N'microsoft_database_tools_support') is not null then 1
    else 0
    end as bit) as [IsSystemObject],
  cast(objectproperty(tbl.object_id, N'HasAfterTrigger') as bit) as [HasAfterTrigger],
  cast(objectproperty(tbl.object_id, N'HasInsertTrigger') as bit) as [HasInsertTrigger],
  cast(objectproperty(tbl.object_id, N'HasDeleteTrigger') as bit) as [HasDeleteTrigger],
  cast(objectproperty(tbl.object_id, N'HasInsteadOfTrigger') as bit) as [HasInsteadOfTrigger],
  cast(objectproperty(tbl.object_id, N'HasUpdateTrigger') as bit) as [HasUpdateTrigger],
  cast(objectproperty(tbl.object_id, N'IsIndexed') as bit) as [HasIndex],
  cast(objectproperty(tbl.object_id, N'IsIndexable') as bit) as [IsIndexable],
  cast(case idx.index_id when 1 then 1 else 0 end as bit) as [HasClusteredIndex],
  tbl.is_replicated as [Replicated],
  tbl.uses_ansi_nulls as [AnsiNullsStatus],
  cast(objectproperty(tbl.object_id,N'IsQuotedIdentOn') as bit) as [QuotedIdentifierStatus],
  ISNULL( ( select sum (spart.rows) from sys.partitions spart where spart.object_id = tbl.object_id and spart.index_id < 2), 0) as [RowCount],
  cast(0 as bit) as [FakeSystemTable],
  case when 'FG'=dsidx.type then dsidx.name else N'' end as [FileGroup],
  case when 'PS'=dsidx.type then dsidx.name else N'' end as [PartitionScheme],
  cast(case when 'PS'=dsidx.type then 1 else 0 end as bit) as [IsPartitioned]
from sys.tables as tbl
  inner join sys.database_principals as stbl on stbl.principal_id = ISNULL(tbl.principal_id, (objectproperty(tbl.object_id, 'OwnerId')))
  inner join sys.indexes as idx on idx.object_id = tbl.object_id and idx.index_id < 2
  left outer join sys.data_spaces as dstext  on tbl.lob_data_space_id = dstext.data_space_id
  left outer join sys.data_spaces as dsidx on dsidx.data_space_id = idx.data_space_id
order by [Schema], tbl.name
")]
	[DataReadQuery(SQLVersion.SQLServer2000,
@"
use {0}
select
  0 as [type],
  tbl.name as [Name],
  tbl.id as [ID],
  tbl.crdate as [CreateDate],
  stbl.name as [Owner],
  stbl.name as [Schema],
  1 as [IsSchemaOwned],
  cast(case when (objectproperty(tbl.id, N'IsMSShipped')=1) then 1 when 1 = objectproperty(tbl.id, N'IsSystemTable') then 1 else 0 end as bit) as [IsSystemObject],
  cast(objectproperty(tbl.id, N'HasAfterTrigger') as bit) as [HasAfterTrigger],
  cast(objectproperty(tbl.id, N'HasInsertTrigger') as bit) as [HasInsertTrigger],
  cast(objectproperty(tbl.id, N'HasDeleteTrigger') as bit) as [HasDeleteTrigger],
  cast(objectproperty(tbl.id, N'HasInsteadOfTrigger') as bit) as [HasInsteadOfTrigger],
  cast(objectproperty(tbl.id, N'HasUpdateTrigger') as bit) as [HasUpdateTrigger],
  cast(objectproperty(tbl.id, N'IsIndexed') as bit) as [HasIndex],
  cast(objectproperty(tbl.id, N'IsIndexable') as bit) as [IsIndexable],
  cast(case idx.indid when  1 then 1 else 0 end as bit) as [HasClusteredIndex],
  cast(tbl.replinfo as bit) as [Replicated],
  cast(objectproperty(tbl.id,N'IsAnsiNullsOn') as bit) as [AnsiNullsStatus],
  cast(objectproperty(tbl.id,N'IsQuotedIdentOn') as bit) as [QuotedIdentifierStatus],
  cast(idx.rowcnt as bigint) as [RowCount],
  cast(case when (objectproperty(tbl.id, N'tableisfake')=1) then 1 else 0 end as bit) as [FakeSystemTable],
  fgidx.groupname as [FileGroup],
  '' as [PartitionScheme],
  0 as [IsPartitioned]
from dbo.sysobjects as tbl
  inner join sysusers as stbl on stbl.uid = tbl.uid
  inner join dbo.sysindexes as idx on idx.id = tbl.id and idx.indid < 2
  left outer join dbo.sysfilegroups as fgidx on fgidx.groupid = idx.groupid
where tbl.type='U'
order by stbl.name, tbl.name
")]
	public class TableProperty : TableViewProperty {
		// Comes from the tableisfake object property in the SQL Server 7 and 2000 queries; the
		// 2005 query always returns false.
		[DataField("FakeSystemTable")]
		public bool FakeSystemTable {
			get;
			internal set;
		}

		// In the 2005 query the index data space type picks the column: 'FG' fills FileGroup,
		// while 'PS' fills PartitionScheme and sets IsPartitioned, and the other column gets an
		// empty string. In the older queries FileGroup is the sysfilegroups name reached through
		// an outer join.
		[DataField("FileGroup")]
		public string FileGroup {
			get;
			internal set;
		}

		// Read from the index id the join picks, so a heap reads false.
		[DataField("HasClusteredIndex")]
		public bool HasClusteredIndex {
			get;
			internal set;
		}

		[DataField("IsPartitioned")]
		public bool IsPartitioned {
			get;
			internal set;
		}

		[DataField("PartitionScheme")]
		public string PartitionScheme {
			get;
			internal set;
		}

		// Comes from replinfo cast to bit in the older queries and from is_replicated in the 2005
		// query.
		[DataField("Replicated")]
		public bool Replicated {
			get;
			internal set;
		}

		// The 2005 query sums rows over the table's partitions for index id 0 or 1, so partitions
		// holding 100 and 250 rows give 350, and ISNULL turns no partitions into 0. The older
		// queries read a single sysindexes count cast to int or bigint, and long holds either.
		[DataField("RowCount")]
		public long RowCount {
			get;
			internal set;
		}
	}
}
