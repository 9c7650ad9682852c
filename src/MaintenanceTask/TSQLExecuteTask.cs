/*
 * Models a plan step that runs one command under a chosen SQL Agent subsystem. The static
 * subSytemDefined table records, for each subsystem, which basic inputs and advanced options
 * apply. OnAfterConstruction indexes that table into HashSubSystem by SubSystemType, and the
 * visibility properties look rows up there. FromDescription loads the step from a
 * TaskDetailDescription, and GenerateCommandScript and GenerateAdditionalScript turn it back into
 * SQL parameter text. Setters raise OnPropertyChanged only on a real change, and changes inside
 * advancedOption are relayed through DoPropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	/// <summary>
	/// 执行TSQLExecuteTask的抽象类
	/// </summary>
	[Serializable()]
	[ResManager.ClassDescriptionRes("TSQLExecuteTaskDesc")]
	[Attributes.ClassEditControl(0, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ExecuteStatmentGeneral")]
	[ResManager.BitmapRes("TSQLExecuteTaskImg", true)]
	[Attributes.ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.ExecuteStatmentEditUI")]
	[Attributes.ClassEditControl(1, "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ExecuteStatmentAdvanced")]
	[ResManager.BitmapRes("TSQLExecuteTaskIco", false)]
	[Attributes.DatabaseMaintenanceClass(Attributes.SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceTSQLExecuteTask")]
	[Attributes.DatabaseMaintenanceClass(Attributes.SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedTSQLTask")]
	public class TSQLExecuteTask : ExtendedLiteSpeedTask
	{
		#region inner class

		/// <summary>
		/// One row per subsystem: four flags for basic inputs (server, database, exit code, script
		/// language) and four for advanced options (output, server, database, run-as).
		/// </summary>
		class SubSytemRec
		{
			#region field

			/// <summary>
			/// 子系统类型
			/// </summary>
			private readonly SubSystemType subSystemType;

			/// <summary>
			/// 是否需要服务器名称
			/// </summary>
			private bool server;

			/// <summary>
			/// 是否需要数据库名称
			/// </summary>
			private bool database;

			/// <summary>
			/// 是否需要进程退出码
			/// </summary>
			private bool exitCode;

			/// <summary>
			/// 是否需要脚本语言
			/// </summary>
			private bool script;

			/// <summary>
			/// 高级选项中是否需要输出
			/// </summary>
			private bool advOutput;

			/// <summary>
			/// 高级选项中是否需要服务器
			/// </summary>
			private bool advServer;

			/// <summary>
			/// 高级选项中是否需要数据库
			/// </summary>
			private bool advDatabase;

			/// <summary>
			/// 高级选项中是否需要运行身份
			/// </summary>
			private bool advRunAs;

			#endregion

			#region construction

			/// <summary>
			/// This short form leaves all four advanced flags false, so AdvEmpty is true for rows
			/// built with it.
			/// </summary>
			public SubSytemRec(SubSystemType subSystemType, bool server, bool database, bool exitCode, bool script)
			{
				this.subSystemType = subSystemType;
				this.server = server;
				this.database = database;
				this.exitCode = exitCode;
				this.script = script;
			}

			public SubSytemRec(SubSystemType subSystemType, bool server, bool database, bool exitCode, bool script,
				bool advOutput, bool advServer, bool advDatabase, bool advRunAs)
				: this(subSystemType, server, database, exitCode, script)
			{
				this.advOutput = advOutput;
				this.advServer = advServer;
				this.advDatabase = advDatabase;
				this.advRunAs = advRunAs;
			}

			#endregion

			#region property

			public SubSystemType SubSystemType
			{
				get { return subSystemType; }
			}

			public bool Server
			{
				get { return server; }
			}

			public bool Database
			{
				get { return database; }
			}

			public bool ExitCode
			{
				get { return exitCode; }
			}

			public bool Script
			{
				get { return script; }
			}

			public bool AdvOutput
			{
				get { return advOutput; }
			}

			public bool AdvServer
			{
				get { return advServer; }
			}

			public bool AdvDatabase
			{
				get { return advDatabase; }
			}

			public bool AdvRunAs
			{
				get { return advRunAs; }
			}

			/// <summary>
			/// True only when none of the four advanced flags is set, as for the ActiveScripting
			/// and Snapshot rows.
			/// </summary>
			public bool AdvEmpty
			{
				get
				{
					return !(advOutput || advServer || advDatabase || advRunAs);
				}
			}

			#endregion
		}

		#endregion

		#region field

		/// <summary>
		/// Argument order is server, database, exitCode, script, then advOutput, advServer,
		/// advDatabase, advRunAs. For example, the TSQL row enables database, output and run-as,
		/// while CmdExec enables exit code and output.
		/// </summary>
		private static SubSytemRec[] subSytemDefined = new SubSytemRec[]
		{
			new SubSytemRec(
				SubSystemType.TSQL,
				false, true, false, false, 
				true, false, false, true),
			new SubSytemRec(SubSystemType.ActiveScripting, 
				false, false, false, true),
			new SubSytemRec(SubSystemType.CmdExec,
				false, false, true, false, 
				true, false, false, false),
			new SubSytemRec(SubSystemType.Snapshot,
				false, false, false, false),
			new SubSytemRec(SubSystemType.LogReader,
				false, false, false, false),
			new SubSytemRec(SubSystemType.Distribution,
				false, false, false, false),
			new SubSytemRec(SubSystemType.Merge,
				false, false, false, false),
			new SubSytemRec(SubSystemType.QueueReader, 
				false, true, false, false, 
				false, true, true, false),
			new SubSytemRec(SubSystemType.ANALYSISQUERY, 
				true, true, false, false, 
				true, false, false, false),
			new SubSytemRec(SubSystemType.ANALYSISCOMMAND, 
				true, false, false, false, 
				true, false, false, false),
			new SubSytemRec(SubSystemType.SSIS, 
				false, true, false, false, 
				true, false, false, false),
			new SubSytemRec(SubSystemType.PowerShell, 
				false, true, false, false, 
				true, false, false, false)
		};

		/// <summary>
		/// Shared by all instances and filled once, by the first OnAfterConstruction call. Each
		/// visibility property casts its lookup result, so every SubSystemType they see needs a row
		/// here, or the null lookup throws NullReferenceException.
		/// </summary>
		private static Hashtable HashSubSystem;

		/// <summary>
		/// Refilled each time AllowedSubSystem is read; IsComboEnb and isSingleSubSystem count
		/// whatever that last read left here.
		/// </summary>
		private readonly List<SqlAgentSubSystem> allowedSubSystem =
			new List<SqlAgentSubSystem>();

		private string server = string.Empty;
		private string database = string.Empty;
		private string otherLanguage = string.Empty;

		private readonly AdvancedOptionForSubSystem advancedOption =
			new AdvancedOptionForSubSystem();

		private int processExitCode;

		ActiveScriptingType scriptingType;

		#endregion

		#region method

		/// <summary>
		/// Leaves exactly one TSQL entry, which makes IsComboEnb false and hides every advanced
		/// option.
		/// </summary>
		private void SetDafaultSubSystem()
		{
			allowedSubSystem.Clear();
			allowedSubSystem.Add(new SqlAgentSubSystem(ReflectionUtils.EnumDescription( typeof(SubSystemType), SubSystemType.TSQL), SubSystemType.TSQL));
		}

		/// <summary>
		/// The server's subsystem list is queried only for servers below version 9 or for old-style
		/// tasks. Newer servers, or no connection, get the TSQL-only default.
		/// </summary>
		private void GetSubSytem()
		{
			CoreConnection connection = TaskConnection;
			if (connection != null)
			{
				if (connection.ServerInfo.Version < 9 || CreateOldStyle)
				{
					connection.QueryHelper.ExecuteList<SqlAgentSubSystem>(allowedSubSystem);

					//更新每个子系统的值
					foreach (SqlAgentSubSystem val in allowedSubSystem)
					{
						foreach (SubSytemRec rec in subSytemDefined)
						{
							// Matches the row's name against the enum name with an ordinal,
							// case-sensitive comparison; rows that match no defined subsystem keep
							// their existing Value.
							if (rec.SubSystemType.ToString().Equals(val.Subsysem))
							{
								val.Value = rec.SubSystemType;
							}
						}
					}
				}
				else
				{
					SetDafaultSubSystem();
				}
			}
			else
			{
				SetDafaultSubSystem();
			}
		}

		/// <summary>
		/// Requires CreateVersion to be strictly greater than 5.2.0, so a task created at exactly
		/// 5.2.0 gets false. A CreateVersion string that Version cannot parse throws.
		/// </summary>
		protected override bool CanUseExtendSelectedFlags()
		{
			return new Version(CreateVersion).CompareTo(
				Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.Version520) > 0;
		}

		/// <summary>
		/// Relays any property change on advancedOption to this task through
		/// OnEmptyPropertyChanged.
		/// </summary>
		private void DoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnEmptyPropertyChanged();
		}

		/// <summary>
		/// Only TSQL adds a rule of its own, a non-empty statement; other subsystems pass whenever
		/// the base check passes.
		/// </summary>
		protected override bool GetValidate()
		{
			bool baseRes = base.GetValidate();

			if (baseRes)
			{
				SubSystemType type = SubSystemType;
				//如果是TSQL类型
				if (type == SubSystemType.TSQL)
				{
					//如果脚本为空
					baseRes = !String.IsNullOrEmpty(SqlStatementSource);
				}
			}

			return baseRes;
		}

		protected override void OnAfterConstruction()
		{
			// Hashtable.Add throws on a duplicate key, so each SubSystemType may appear only once
			// in subSytemDefined.
			if (HashSubSystem == null)
			{
				HashSubSystem = new Hashtable(subSytemDefined.Length);
				foreach (SubSytemRec rec in subSytemDefined)
				{
					HashSubSystem.Add(rec.SubSystemType, rec);
				}
			}
			
			// 订阅高级选项属性更改事件
			advancedOption.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(
				DoPropertyChanged);

			
			// 系统设置
			TaskAllowesDatbaseSelection = false;
			TaskAllowesTableSelection = false;
			
			base.OnAfterConstruction();
		}

		#region XML序列化

		internal override void GetScript(System.Text.StringBuilder sb)
		{
			//什么也不执行，此script资源直接在编辑界面里实现
		}

		/// <summary>
		/// The key is ignored; the whole parsed script becomes the statement text.
		/// </summary>
		internal override void SetScript(string key, ScriptParser parser)
		{
			SqlStatementSource = parser.Script;
		}

		#endregion XML序列化

		#region SQL

		internal override void GenerateCommandScript(System.Text.StringBuilder sql)
		{
			// Emits the statement as an N-prefixed Unicode literal built by SingleQuotedStr.
			sql.AppendFormat("SET @CommandStr = N{0}\n", 
				Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(SqlStatementSource));
		}

		/// <summary>
		/// Takes the stored flag and subtracts 8 when AppendToTable is set, so OutputFlag 10 with
		/// AppendToTable becomes 2.
		/// </summary>
		int GetOutputFlagValue()
		{
			int value = advancedOption.OutputFlag;
			if (advancedOption.AppendToTable )
				value -= 8;
			return value;
		}

		internal override void GenerateAdditionalScript(System.Text.StringBuilder sql)
		{
			switch (SubSystemType)
			{
				case SubSystemType.TSQL:
					sql.AppendFormat(" @database_user_name = N{0},\n", 
						Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(advancedOption.RunAs));
					sql.AppendFormat(" @output_file_name = N{0},\n", Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(advancedOption.OutputFile));
					sql.AppendFormat(" @flags = {0},\n", GetOutputFlagValue ());
					break;
				case SubSystemType.CmdExec:
					sql.AppendFormat(" @cmdexec_success_code = {0},\n", ProcessExitCode);
					sql.AppendFormat(" @output_file_name = N{0},\n", Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(advancedOption.OutputFile));
					sql.AppendFormat(" @flags = {0},\n", GetOutputFlagValue());
					break;
				case SubSystemType.ActiveScripting:
					// The enum name is used as the language unless the type is Other, in which
					// case the free-text OtherLanguage is used.
					string language = ScriptingType.ToString();
					if (ScriptingType == ActiveScriptingType.Other)
						language = OtherLanguage;
					sql.AppendFormat(" @database_name = N{0},\n", 
						Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(language));
					// Returns early because @database_name already holds the language and must not
					// be appended a second time.
					return;
				case SubSystemType.QueueReader:
					sql.AppendFormat(" @server = N{0},\n", 
						Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(advancedOption.Server));
					// For QueueReader the advanced database value is sent as @database_user_name.
					sql.AppendFormat(" @database_user_name = N{0},\n", 
						Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(advancedOption.Database));
					break;
				case SubSystemType.ANALYSISQUERY:
				case SubSystemType.ANALYSISCOMMAND:
				case SubSystemType.SSIS:
					sql.AppendFormat(" @output_file_name = N{0},\n", 
						Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(advancedOption.OutputFile));
					sql.AppendFormat(" @flags = {0},\n", GetOutputFlagValue());
					break;
			}
			sql.AppendFormat(" @database_name = N{0},\n", 
				Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(Database));
		}
		#endregion SQL

		#region impor or export

		internal override void FromDescription(object desc)
		{
			// The base fields load first; Database is assigned next, and its setter also copies
			// the value into advancedOption.Database.
			base.FromDescription(desc);
			TaskDetailDescription des = desc as TaskDetailDescription;
			if (des != null)
			{
				Database = des.DatabaseName;
				SqlStatementSource = des.Command;
				ProcessExitCode = des.CmdexecSuccessCode;
				advancedOption.OutputFile = des.OutputFileName;
				advancedOption.OutputFlag = des.Flags;
				try
				{
					// A null or unrecognised subsystem name ends in the catch, and the step falls
					// back to TSQL.
					SubSystemType = (SubSystemType)Enum.Parse(typeof(SubSystemType),
						des.Subsystem.Trim());
				}
				catch
				{
					// 无法识别的类型设置为默认
					SubSystemType = SubSystemType.TSQL;
				}
				switch (SubSystemType)
				{
					case SubSystemType.TSQL:
						advancedOption.RunAs = des.DatabaseUserName;
						break;
					case SubSystemType.ActiveScripting:
						try
						{
							// For ActiveScripting the description keeps the language in
							// DatabaseName. ScriptingType is set before OtherLanguage because that
							// setter stores nothing unless the type is already Other.
							ScriptingType = (ActiveScriptingType)Enum.Parse(typeof(ActiveScriptingType),
								des.DatabaseName.Trim());
						}
						catch
						{
							// 无法识别的类型设置为Other
							ScriptingType = ActiveScriptingType.Other;
							OtherLanguage = des.DatabaseName;
						}
						// Clears the database that was loaded from the language field earlier.
						Database = string.Empty;
						return;
					case SubSystemType.QueueReader:
						advancedOption.Server = des.Server;
						// Database is cleared first, since its setter copies into
						// advancedOption.Database.
						Server = string.Empty;
						Database = string.Empty;
						advancedOption.Database = des.DatabaseUserName;
						return;
				}
			}
		}

		#endregion impor or export

		#endregion

		#region ui

		#region dts
		/// <summary>
		/// 设置SQL时间超时
		/// </summary>
		[Attributes.DtsObjectData(100, @"TimeOut")]
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.DefaultValue(0)]
		public override uint TimeOut
		{
			get { return base.TimeOut; }
			set
			{
				if (base.TimeOut != value)
				{
					base.TimeOut = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// 要执行的命令
		/// </summary>
		[Attributes.DtsObjectData(140, @"SqlStatementSource")]
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Bindable(true)]
		public override string SqlStatementSource
		{
			get { return base.SqlStatementSource; }
			set
			{
				// The comparison ignores case, so a change in letter case alone, such as "select"
				// to "SELECT", is not stored and raises no event.
				if (string.Compare(base.SqlStatementSource, value, true) != 0)
				{
					base.SqlStatementSource = value;
					OnPropertyChanged();
				}
			}
		}

		public override string SqlBatchCommands
		{
			get
			{
				// Batch commands are the same text as SqlStatementSource.
				return SqlStatementSource;
			}
		}

		/// <summary>
		/// 执行该命令的服务器名称
		/// </summary>
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		public string Server
		{
			get { return server; }
			set
			{
				// A case-insensitive comparison, so a server name that differs only in case is not
				// stored.
				if (string.Compare(server, value, true) != 0)
				{
					server = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// 执行该命令的数据库
		/// </summary>
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		public string Database
		{
			get { return database; }
			set
			{
				if (string.Compare(database, value, true) != 0)
				{
					database = value;

					// Keeps the advanced option's database in step with the main Database value.
					advancedOption.Database = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// 异常退出码
		/// </summary>
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		public int ProcessExitCode
		{
			get { return processExitCode; }
			set 
			{
				if (processExitCode != value)
				{
					processExitCode = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// 脚本语言类型
		/// </summary>
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		public ActiveScriptingType ScriptingType
		{
			get { return scriptingType; }
			set
			{
				if (scriptingType != value)
				{
					scriptingType = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// 其他脚本语言
		/// </summary>
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		public string OtherLanguage
		{
			get { return otherLanguage; }
			set
			{
				// Null becomes empty. A value is stored only when the type is Other, the value is
				// non-empty and it differs ignoring case, so this setter can never clear the
				// field.
				value = value ?? string.Empty;
				if (scriptingType == ActiveScriptingType.Other &&
					!String.IsNullOrEmpty(value) && 
					string.Compare(otherLanguage, value, true) != 0)
				{
					otherLanguage = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// 存储高级属性内容
		/// </summary>
		[Quest.MaintenancePlan.PL.Attributes.OrderXmlAttribute]
		public AdvancedOptionForSubSystem AdvancedOption
		{
			get { return advancedOption; }
		}
		#endregion dts

		#region ui

		#region property

		/// <summary>
		/// 可允许的子系统列表
		/// 供UI与该类数据绑定，在页面显示时才执行。
		/// </summary>
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.Browsable(false)]
		public IList AllowedSubSystem
		{
			get
			{
				// Every read re-runs GetSubSytem, which may query the server.
				GetSubSytem();
				return allowedSubSystem;
			}
		}

		/// <summary>
		/// 供UI与该类数据绑定，在页面显示时才执行。
		/// </summary>
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.Browsable(false)]
		public IList DatabaseList
		{
			get
			{
				///返回一绑定的键值对(Name, Value)列表,数据来源为该数据库在当前连接上可用的数据库列表
				NamedKeyValueList list = new NamedKeyValueList();
				// Reads TaskConnection directly, without a null check. Offline databases are
				// skipped, and each name serves as both key and value.
				ArrayList dataBases = TaskConnection.GetDatabases(false);
				foreach (DatabaseDescription dbd in dataBases)
				{
					if (!dbd.IsStateOffLine)
					{
						list.Add(dbd.Name, dbd.Name);
					}
				}
				return list.ToBindingList();
			}
		}

		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.Browsable(false)]
		public IList UserList
		{
			get
			{
				// With no database chosen, users are listed from master.
				return TaskConnection.QueryHelper.GetUser(!String.IsNullOrEmpty(Database)
					? Database
					: "master");
			}
		}

		/// <summary>
		/// 设置或获取高级选项中的RunAs属性
		/// </summary>
		public string RunAs
		{
			get { return advancedOption.RunAs; }
			set { advancedOption.RunAs = value; }
		}

		#endregion

		#region visible and enabled

		/// <summary>
		/// 是否可选择子系统
		/// </summary>
		public bool IsComboEnb
		{
			// Counts the list left by the last AllowedSubSystem read.
			get { return allowedSubSystem.Count > 1; }
		}

		/// <summary>
		/// 是否显示服务器名称
		/// </summary>
		public bool IsServerVsbl
		{
			get { return false;	}//对应新式样中的Server
		}

		/// <summary>
		/// 是否显示数据库选择
		/// </summary>
		public bool IsDatabaseVsbl
		{
			get
			{
				// Database selection appears only when the subsystem's row allows a database and
				// the task is old style.
				return ((SubSytemRec)HashSubSystem[SubSystemType]).Database && 
					CreateOldStyle;//只有旧风格的情况下允许用户选择数据库
			}
		}

		/// <summary>
		/// 是否显示成功退出码
		/// </summary>
		public bool IsExitCodeVsbl
		{
			get { return ((SubSytemRec)HashSubSystem[SubSystemType]).ExitCode; }
		}

		public bool IsLanguageVsbl
		{
			get { return ((SubSytemRec)HashSubSystem[SubSystemType]).Script; }
		}

		/// <summary>
		/// 各个子系统的配置中是否有内容需要显示
		/// 主要用于兼容option setting模版的需要。
		/// </summary>
		public bool IsAdvancedEmpty
		{
			get { return ((SubSytemRec)HashSubSystem[SubSystemType]).AdvEmpty; }
		}

		/// <summary>
		/// 是否可编辑脚本语言类型
		/// </summary>
		public bool IsLanguageEnb
		{
			// Reads the field directly, so only the Other language type can be edited.
			get { return scriptingType == ActiveScriptingType.Other; }
		}

		/// <summary>
		/// 是否只有一个可选的子系统
		/// </summary>
		private bool isSingleSubSystem()
		{
			return allowedSubSystem.Count < 2;
		}

		public bool CanModifyLogging
		{
			get
			{
				return !CreateOldStyle;
			}
		}

		public bool CanModifyAppendLogging
		{
			get
			{
				// Append logging is editable only when logging is editable and LogToTable is set.
				return CanModifyLogging &&
					advancedOption.LogToTable;
			}
		}

		/// <summary>
		/// 是否显示输出文件相关属性
		/// 注：因为这些属性在给子系统类型为ActiveScript时会出问题，故处理成有两个子系统可选才有效
		/// </summary>
		public bool IsAdvOutputVsbl
		{
			// With at most one allowed subsystem, as after SetDafaultSubSystem, every advanced
			// option stays hidden. Otherwise the row flag decides; for TSQL, output and run-as
			// show but server and database do not.
			get { return !isSingleSubSystem() && ((SubSytemRec)HashSubSystem[SubSystemType]).AdvOutput; }
		}

		/// <summary>
		/// 是否显示运行的Server属性
		/// 注：因为这些属性在给子系统类型为ActiveScript时会出问题，故处理成有两个子系统可选才有效
		/// </summary>
		public bool IsAdvServerVsbl
		{
			get { return !isSingleSubSystem() && ((SubSytemRec)HashSubSystem[SubSystemType]).AdvServer; }
		}

		public bool IsAdvDatabaseVsbl
		{
			get { return !isSingleSubSystem() && ((SubSytemRec)HashSubSystem[SubSystemType]).AdvDatabase; }
		}

		public bool IsAdvRunAsVsbl
		{
			get { return !isSingleSubSystem() && ((SubSytemRec)HashSubSystem[SubSystemType]).AdvRunAs; }
		}

		#endregion

		#endregion

		#endregion ui
	}
}
