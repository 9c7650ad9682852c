/*
 * Describes the user views of one database, read by a catalog query chosen by server version, one
 * each for SQL Server 7, 2000 and 2005, with the database name put in place of {0} in the use
 * statement. All three queries return the same column aliases, one row per view, so a row maps
 * onto the same properties whatever the version. Views shipped by Microsoft, system tables and, on
 * 2005, objects tagged with the microsoft_database_tools_support extended property are dropped by
 * repeating the IsSystemObject expression in the where clause, so IsSystemObject is 0 in every row
 * returned.
 */
using System;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Enumerations;


namespace Quest.MaintenancePlan.PL.Utils.Objects
{
  // The 7 and 2000 queries read sysobjects joined to sysusers, so Owner and Schema are both the
  // owner's user name, IsSchemaOwned is 0, and rows sort by owner and then view name. The 7 query
  // returns constant 0 for after and instead-of triggers and for indexes. It takes the insert,
  // update and delete trigger flags from trigger rows whose parent is the view, with 0 when there
  // are none. The 2005 query uses left joins, so a view with no matching principal still appears
  // with an empty Owner, and IsSchemaOwned is 1 when the view has no principal_id of its own.
  [Serializable()]
  [DataReadQuery( SQLVersion.SQLServer2000 , @"
use {0}
select
  1 as [type],
  v.name as [Name],
  v.id as [ID],
  v.crdate as [CreateDate],
  sv.name as [Owner],
  cast(0 as bit) as [IsSchemaOwned],
  sv.name as [Schema],
  cast(
    case
      when (objectproperty(v.id, N'IsMSShipped')=1) then 1 
      when 1 = objectproperty(v.id, N'IsSystemTable') then 1 
    else 0 
    end as bit) as [IsSystemObject],
  cast(objectproperty(v.id,N'ExecIsAnsiNullsOn') as bit) as [AnsiNullsStatus],
  cast(objectproperty(v.id,N'ExecIsQuotedIdentOn') as bit) as [QuotedIdentifierStatus],
  cast(objectproperty(v.id, N'IsSchemaBound') as bit) as [IsSchemaBound],
  cast((SELECT TOP 1 encrypted from dbo.syscomments p where v.id = p.id and p.colid=1 and p.number < 2) as bit) as [IsEncrypted],
  cast(objectproperty(v.id, N'HasAfterTrigger') as bit) as [HasAfterTrigger],
  cast(objectproperty(v.id, N'HasInsertTrigger') as bit) as [HasInsertTrigger],
  cast(objectproperty(v.id, N'HasDeleteTrigger') as bit) as [HasDeleteTrigger],
  cast(objectproperty(v.id, N'HasInsteadOfTrigger') as bit) as [HasInsteadOfTrigger],
  cast(objectproperty(v.id, N'HasUpdateTrigger') as bit) as [HasUpdateTrigger],
  cast(objectproperty(v.id, N'IsIndexed') as bit) as [HasIndex],
  cast(objectproperty(v.id, N'IsIndexable') as bit) as [IsIndexable]
from dbo.sysobjects as v
  INNER JOIN sysusers as sv on sv.uid = v.uid
where (v.type = 'V')
      and (cast(
            case 
              when (objectproperty(v.id, N'IsMSShipped')=1) then 1 
              when 1 = objectproperty(v.id, N'IsSystemTable') then 1 
            else 0 
            end as bit)=0)
order by sv.name, v.name
")]
  [DataReadQuery(SQLVersion.SQLServer2005,@"
use {0}
select
  1 as [type],
  v.name as [Name],
  v.object_id as [ID],
  v.create_date as [CreateDate],
  isnull(sv.name, N'') as [Owner],
  cast(case when v.principal_id is null then 1 else 0 end as bit) as [IsSchemaOwned],
  SCHEMA_NAME(v.schema_id) as [Schema],
  cast(
    case 
      when v.is_ms_shipped = 1 then 1
      when (
        select 
            major_id 
        from 
            sys.extended_properties 
        where 
            major_id = v.object_id and 
            minor_id = 0 and 
            class = 1 and 
            name = N'microsoft_database_tools_support') 
        is not null then 1
      else 0
    end as bit) as [IsSystemObject],
  cast(objectpropertyEX(v.object_id,N'ExecIsAnsiNullsOn') as bit) as [AnsiNullsStatus],
  cast(objectpropertyEX(v.object_id,N'ExecIsQuotedIdentOn') as bit) as [QuotedIdentifierStatus],
  cast(objectpropertyEX(v.object_id, N'IsSchemaBound') as bit) as [IsSchemaBound],
  cast(case when isnull(smv.definition, ssmv.definition) IS NULL then 1 else 0 end as bit) as [IsEncrypted],
  cast(objectproperty(v.object_id, N'HasAfterTrigger') as bit) as [HasAfterTrigger],
  cast(objectproperty(v.object_id, N'HasInsertTrigger') as bit) as [HasInsertTrigger],
  cast(objectproperty(v.object_id, N'HasDeleteTrigger') as bit) as [HasDeleteTrigger],
  cast(objectproperty(v.object_id, N'HasInsteadOfTrigger') as bit) as [HasInsteadOfTrigger],
  cast(objectproperty(v.object_id, N'HasUpdateTrigger') as bit) as [HasUpdateTrigger],
  cast(objectproperty(v.object_id, N'IsIndexed') as bit) as [HasIndex],
  cast(objectproperty(v.object_id, N'IsIndexable') as bit) as [IsIndexable]
from sys.all_views as v
  left outer join sys.database_principals as sv on sv.principal_id = isnull(v.principal_id, (objectproperty(v.object_id, 'OwnerId')))
  left outer join sys.sql_modules as smv on smv.object_id = v.object_id
  left outer join sys.system_sql_modules as ssmv on ssmv.object_id = v.object_id
where (v.type = 'V') 
  and(cast(
    case 
      when v.is_ms_shipped = 1 then 1
      when (
        select 
            major_id 
        from 
            sys.extended_properties 
        where 
            major_id = v.object_id and 
            minor_id = 0 and 
            class = 1 and 
            name = N'microsoft_database_tools_support') 
        is not null then 1
      else 0
    end as bit)=0)
order by [Schema], [Name]
")]
  [DataReadQuery(SQLVersion.SQLServer7,@"
use {0}
select 
  1 as [type],
  v.name as [Name],
  v.id as [ID],
  v.crdate as [CreateDate],
  sv.name as [Owner],
  cast(0 as bit) as [IsSchemaOwned],
  sv.name as [Schema],
  cast(
    case
      when (objectproperty(v.id, N'IsMSShipped')=1) then 1 
      when 1 = objectproperty(v.id, N'IsSystemTable') then 1 
    else 0 
    end as bit) as [IsSystemObject],
  cast(objectproperty(v.id,N'ExecIsAnsiNullsOn') as bit) as [AnsiNullsStatus],
  cast(objectproperty(v.id,N'ExecIsQuotedIdentOn') as bit) as [QuotedIdentifierStatus],
  0 as [IsSchemaBound],
  cast((SELECT TOP 1 encrypted from dbo.syscomments p where v.id = p.id and p.colid=1 and p.number < 2) as bit) as [IsEncrypted],
  cast(0 as bit) as [HasAfterTrigger],
  cast(isnull((select objectproperty(strg.id, N'ExecIsInsertTrigger') from sysobjects as strg where strg.parent_obj = v.id and strg.xtype = 'TR'), 0) as bit)  as [HasInsertTrigger],
  cast(isnull((select objectproperty(strg.id, N'ExecIsDeleteTrigger') from sysobjects as strg where strg.parent_obj = v.id and strg.xtype = 'TR'), 0) as bit) as [HasDeleteTrigger],
  cast(0 as bit) as [HasInsteadOfTrigger],
  cast(isnull((select objectproperty(strg.id, N'ExecIsUpdateTrigger') from sysobjects as strg where strg.parent_obj = v.id and strg.xtype = 'TR'), 0) as bit) as [HasUpdateTrigger],
  cast(0 as bit) as [HasIndex],
  cast(0 as bit) as [IsIndexable]
from dbo.sysobjects as v
  INNER JOIN sysusers as sv on sv.uid = v.uid
where (v.type = 'V')
      and (cast(
            case 
              when (objectproperty(v.id, N'IsMSShipped')=1) then 1 
              when 1 = objectproperty(v.id, N'IsSystemTable') then 1 
            else 0 
            end as bit)=0)
order by sv.name, v.name
")]


  public class ViewProperty : TableViewProperty
  {
    // On 7 and 2000 this is the encrypted flag of the view's first syscomments text row. On 2005
    // it is true when neither sys.sql_modules nor sys.system_sql_modules yields a definition,
    // which also happens when the definition is not visible to the caller.
    [DataField( "IsEncrypted" )]
    public bool IsEncrypted { get; internal set; }

    // Read with objectproperty IsSchemaBound on 2000 and 2005; the 7 query returns a constant 0.
    [DataField( "IsSchemaBound" )]
    public bool IsSchemaBound { get; internal set; }
  }
}
