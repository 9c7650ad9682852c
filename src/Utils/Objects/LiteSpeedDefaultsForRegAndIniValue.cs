/*
 * Builds T-SQL batches that read the backup engine's default settings from the server: one variant
 * reads registry values, the other a configuration section. Both Query overrides walk the
 * inherited defaults pairs and emit one fragment per pair, which supplies the pair's value when
 * the server has none. Each batch ends with one result set of lowercased keys and values. It
 * creates its temp tables up front and drops them again at the end. The work runs under nocount,
 * so only the final select returns rows.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class LiteSpeedDefaultsForRegValue : LiteSpeedDefaults
	{
		/// <summary>
		/// For each key, a scratch table takes the registry read and gets the fallback row if the
		/// read returned nothing. It is then copied into the result table and truncated. The
		/// truncate must stay last, because the empty-count test for the next key relies on the
		/// scratch table starting empty. With no defaults the batch returns an empty result set.
		/// </summary>
		internal override string Query()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(@"
set nocount on
declare @proc nvarchar(1024)
set @proc = 'master.dbo.xp_regread'
if @@microsoftversion / 0x1000000 > 7
set @proc = 'master.dbo.xp_instance_regread'
if object_id('tempdb..[#_325178E6239F4df9A0A57A3D57377C93]') is not null 
  drop table [#_325178E6239F4df9A0A57A3D57377C93]
if object_id('tempdb..[#_2F3C859AC9494495921A0CC479D3EDD5]') is not null 
  drop table [#_2F3C859AC9494495921A0CC479D3EDD5]
create table #_325178E6239F4df9A0A57A3D57377C93([key] nvarchar(100), [value] nvarchar(1024))
create table #_2F3C859AC9494495921A0CC479D3EDD5([key] nvarchar(100), [value] nvarchar(1024))
");
			foreach (KeyValuePair<string, string> param in defaults)
			{
				// SingleQuotedStr's output follows an N prefix and also stands alone as a select
				// value, so it has to be a complete quoted T-SQL literal for both key and value.
				sb.AppendFormat(@"
insert into #_325178E6239F4df9A0A57A3D57377C93
exec @proc N'HKEY_LOCAL_MACHINE', N'SOFTWARE\Imceda\SQLLiteSpeed\Engine', N{0}
if (select count(*) from #_325178E6239F4df9A0A57A3D57377C93) = 0
	insert into #_325178E6239F4df9A0A57A3D57377C93 select {0}, {1}
insert into #_2F3C859AC9494495921A0CC479D3EDD5 select * from #_325178E6239F4df9A0A57A3D57377C93
truncate table #_325178E6239F4df9A0A57A3D57377C93"
, 	Interfaces.Utils.ScriptConsts.SingleQuotedStr(param.Key)
, 	Interfaces.Utils.ScriptConsts.SingleQuotedStr(param.Value)
				);
			}
			sb.Append(@"
select lower([key]) as [key], [value] from #_2F3C859AC9494495921A0CC479D3EDD5
if object_id('tempdb..[#_325178E6239F4df9A0A57A3D57377C93]') is not null 
  drop table [#_325178E6239F4df9A0A57A3D57377C93]
if object_id('tempdb..[#_2F3C859AC9494495921A0CC479D3EDD5]') is not null 
  drop table [#_2F3C859AC9494495921A0CC479D3EDD5]
set nocount off
");
			return sb.ToString();
		}
	}

	[Serializable]
	public class LiteSpeedDefaultsForIniValue : LiteSpeedDefaults
	{
		public const string DEFAULT_INI_TsmClientNode = "TsmClientNode";
		public const string DEFAULT_INI_TsmClientPassword = "TsmClientPassword";
		public const string DEFAULT_INI_TsmConfigFile = "TsmConfigFile";
		public const string DEFAULT_INI_TsmUserName = "TsmUserName";
		public const string DEFAULT_INI_TsmPassword = "TsmPassword";

		/// <summary>
		/// Configuration key names, one for each Default member listed here, supplied to the base
		/// class through DefaultsNames.
		/// </summary>
		private static readonly Dictionary<Default, string> defaultNames = new Dictionary<Default, string>
		{
			{ Default.Threads, "Threads" }
		, 	{ Default.Priority, "Priority" }
		, 	{ Default.CompLevel, "CompLevel" }
		, 	{ Default.CryptLevel, "CryptLevel" }
		,	{ Default.Affinity, "Affinity" }
		, 	{ Default.MaxTransferSize, "MaxTransferSize" }
		, 	{ Default.BufferCount, "BufferCount" }
		,	{ Default.Throttle, "Throttle" }
		, 	{ Default.Filename, "Filename" }
		, 	{ Default.Comment, "Comment" }
		, 	{ Default.Init, "Init" }
		};

		protected override Dictionary<Default, string> DefaultsNames { get { return defaultNames; } }

		/// <summary>
		/// The configuration section is read once into one table. Each default then adds a row only
		/// when no stored key, lowercased, equals the given key, so values already on the server
		/// win. Added rows leave section null.
		/// </summary>
		internal override string Query()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(@"
set nocount on
declare @instanceCfg nvarchar(1024)

set @instanceCfg = N'sqllitespeed defaults'

if object_id('tempdb..[#_6FA4DF36A2994EAE85831528AF29A198]') is not null 
  drop table [#_6FA4DF36A2994EAE85831528AF29A198]
create table #_6FA4DF36A2994EAE85831528AF29A198(
  [section] nvarchar(1024), 
  [key] nvarchar(1024), 
  [value] nvarchar(1024)
)
insert into #_6FA4DF36A2994EAE85831528AF29A198
exec master..xp_sls_ReadConfiguration @section=@instanceCfg
");
			foreach (KeyValuePair<string, string> param in defaults)
			{
				sb.AppendFormat(@"
if not exists(select * from #_6FA4DF36A2994EAE85831528AF29A198 where lower([key]) = N{0})
  insert into #_6FA4DF36A2994EAE85831528AF29A198([key], [value]) values(N{0}, N{1})"
				, Interfaces.Utils.ScriptConsts.SingleQuotedStr(param.Key)
				, Interfaces.Utils.ScriptConsts.SingleQuotedStr(param.Value)
				);
			}
			sb.Append(@"
select lower([key]) as [key], [value] from #_6FA4DF36A2994EAE85831528AF29A198
if object_id('tempdb..[#_6FA4DF36A2994EAE85831528AF29A198]') is not null 
  drop table [#_6FA4DF36A2994EAE85831528AF29A198]
set nocount off
");
			return sb.ToString();
		}
	}
}
