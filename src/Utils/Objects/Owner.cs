/*
 * Lists server logins that can own a maintenance plan. The query for the connected server's
 * version returns SQL and Windows logins, leaving out system and internal accounts, and binds its
 * columns to the properties below. List runs that query, adds the current login and the plan's
 * owner when they are not already present, and returns the result wrapped read-only for data
 * binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Wizard;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	/// <summary>
	/// LoginType codes come from the CASE expression: 0 Windows user, 1 Windows group, 2 SQL login;
	/// the 2000 query reports every login as enabled.
	/// </summary>
	[DataReadQuery(Enumerations.SQLVersion.SQLServer2005, @"
select
  log.name as [Name],
  log.name as [Value],
  log.create_date as [CreateDate],
  case when N'U' = log.type then 0 when N'G' = log.type then 1 when N'S' = log.type then 2 when N'C' = log.type then 3 when N'K' = log.type then 4 end as [LoginType],
  log.is_disabled as [IsDisabled]
from master.sys.server_principals as log
where (log.type in ('U', 'S') 
  and log.principal_id not between 101 and 255 
  and log.name <> N'##MS_AgentSigningCertificate##')
order by [Name] asc
")]
	[DataReadQuery(Enumerations.SQLVersion.SQLServer2000, @"
select
  log.loginname as [Name],
  log.name as [Value],
  log.createdate as [CreateDate],
  case when 0 <> log.isntuser then 0 when 0 <> log.isntgroup then 1 else 2 end as [LoginType],
  0 as [IsDisabled]
from master.dbo.syslogins as log
where log.isntgroup <> 1
  and log.name <> N'##MS_AgentSigningCertificate##'
  and not log.name like N'##MS_SQL%'
order by [Name] asc
")]
	public class Owner : NamedDescription
	{
		[DataField("Name")]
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

		[DataField("Value")]
		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		[DataField( "CreateDate" )]
		public DateTime CreateDate { get; internal set; }

		[DataField( "LoginType" )]
		public int LoginType { get; internal set; }

		/// <summary>
		/// Inverse view of Enabled, so the IsDisabled column can be bound directly.
		/// </summary>
		[DataField( "IsDisabled" )]
		internal bool Disabled
		{
			get
			{
				return !Enabled;
			}
			set
			{
				Enabled = !value;
			}
		}

		public static IList List( CoreConnection connection, string planOwner )
		{
			Owner loginInfo;
			// The cast requires ExecuteList to return a List<Owner>.
			List<Owner> info = ( List<Owner> ) connection.QueryHelper.ExecuteList<Owner>();
			string stInfo = connection.ServerInfo.LoginName;

			loginInfo = new Owner {Name = stInfo, Value = stInfo};
			// Contains uses Owner's equality, so whether a login already in the list counts as
			// present depends on how that equality is defined.
			if( !info.Contains( loginInfo ) )
			{
				info.Add( loginInfo );
			}
			loginInfo = new Owner {Name = planOwner, Value = planOwner};
			if( !info.Contains( loginInfo ) )
			{
				info.Add( loginInfo );
			}

			// The read-only wrapper makes adding or removing entries through the returned list
			// throw NotSupportedException.
			return new BindingList<Owner>( new ReadOnlyCollection<Owner>( info ) );
		}
	}
}
