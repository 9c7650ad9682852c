/*
 * Two maintenance plan tasks: one removes old history and one notifies operators. Each keeps its
 * settings as properties. SetScript reads them from a command-style script and GetScript writes
 * them back in the same keyword form. GenerateStepBatchCommands turns them into SQL. With
 * LiteSpeed off, both emit msdb system procedure calls. With LiteSpeed on, the cleanup task passes
 * its own script text to xp_slssqlmaint, and the notify task sends sp_send_dbmail messages. Many
 * option getters combine the stored flag with LiteSpeed availability, version checks or other
 * flags, so a stored true can still read false.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	using System;
	using Quest.MaintenancePlan.PL.Attributes;
	using Quest.MaintenancePlan.PL.ResManager;
	using Quest.MaintenancePlan.PL.Core;
	using Quest.MaintenancePlan.PL.Enumerations;
	using Quest.MaintenancePlan.PL.Utils;
	using Quest.MaintenancePlan.PL.Utils.Objects;
	using Quest.MaintenancePlan.PL.Interfaces;
	using Quest.MaintenancePlan.Interfaces.Utils;
	using System.Text;
	using System.ComponentModel;

	/// <summary>
	/// Класс задачи очистки истории.
	/// </summary>
	[ScriptTask("-CleanHis"), ClassDescriptionRes("HistoryCleanupTaskDesc"), BitmapRes("HistoryCleanupTaskIco", false), BitmapRes("HistoryCleanupTaskImg", true),
	 ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.HistoryCleanupTaskEditUI"),
	 ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.HistoryCleanupCtrl"),
	 DatabaseMaintenanceClass(SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceHistoryCleanupTask"),
	 DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedHistoryClaenUpTask"),
	 VersionTask(new[] {9, 10, 11}, "5.1.0.0")]
	[Serializable]
	public class HistoryCleanupTask : ExtendedLiteSpeedTask, IOlderThanTimeUnits
	{
		// The age child object is not created here but in OnAfterConstruction; the age properties
		// and SetScript dereference it.
		public HistoryCleanupTask() {}

		// Every flag starts true, matching its DefaultValue(true); the fields keep the user's
		// choice, while the getters may mask it.
		private bool removeBackupRestorHistory = true;
		private bool removeDbMaintHistory = true;
		private bool removeSqlAgentHistory = true;
		private bool removeActivity = true;
		private bool removeCentralActivity = true;
		private bool purgeInfoDeleted = true;
		private bool removeStatus = true;
		private bool removeLogshipping = true;
		private bool shrinkLog = true;
		// Holds the age threshold; OlderThanTimeUnits and OlderThanTimeUnitType read and write
		// through this object.
		private OlderThanTimeUnit olderThanTimeUnit;

		/// <summary>
		/// Флаг для чистки бекапов локальной машины, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(500, "RemoveBackupRestoreHistory"), DescriptionTask(10, "BackupDesc")]
		public bool RemoveBackupRestorHistory
		{
			get { return removeBackupRestorHistory; }
			set
			{
				if (removeBackupRestorHistory != value)
				{
					removeBackupRestorHistory = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для чистки истории поддержки базы данных, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(520, "RemoveDbMaintHistory"), DescriptionTask(12, "MaintenancePlanDesc")]
		public bool RemoveDbMaintHistory
		{
			get { return removeDbMaintHistory; }
			set
			{
				if (removeDbMaintHistory != value)
				{
					removeDbMaintHistory = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для чистки истории агента SQL, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(510, "RemoveAgentHistory"), DescriptionTask(11, "JobDesc")]
		public bool RemoveSqlAgentHistory
		{
			get { return removeSqlAgentHistory; }
			set
			{
				if (removeSqlAgentHistory != value)
				{
					removeSqlAgentHistory = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для очистки таблицы Acvitity, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(530, "RemoveActivity", SpecificCreate.LiteSpeed), DescriptionTask(13, "rmLiteSpeedActivity")]
		public bool RemoveActivity
		{
			// Reads false whenever LiteSpeed is off, even if the stored flag is true; the setter
			// compares against the stored field, not this masked value.
			get { return removeActivity && LiteSpeedEnabled; }
			set
			{
				if (removeActivity != value)
				{
					removeActivity = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для очистки таблицы CentralActivity, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(540, "RemoveCentralActivity", SpecificCreate.LiteSpeed), DescriptionTask(14, "rmLiteSpeedCentalActivity")]
		public bool RemoveCentralActivity
		{
			// Same masking as RemoveActivity: the stored value only counts when LiteSpeed is
			// enabled.
			get { return removeCentralActivity && LiteSpeedEnabled; }
			set
			{
				if (removeCentralActivity != value)
				{
					removeCentralActivity = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для очистки таблицы ActivityInfo, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(550, "PurgeActivityInfo", SpecificCreate.LiteSpeed), DescriptionTask(15, "rmPurgeInfoDeleted")]
		public bool PurgeInfoDeleted
		{
			// Depends on CanModifyAdditionalOption, which needs LiteSpeed, the extended-flags
			// check and at least one of the Activity flags; clearing both Activity flags makes
			// this read false while the field stays true.
			get { return purgeInfoDeleted && CanModifyAdditionalOption; }
			set
			{
				if (purgeInfoDeleted != value)
				{
					purgeInfoDeleted = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для очистки LogShipping таблиц, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(560, "RemoveLogshipping", SpecificCreate.LiteSpeed), DescriptionTask(16, "rmRemoveLogshipping")]
		public bool RemoveLogshipping
		{
			// Gated exactly like PurgeInfoDeleted.
			get { return removeLogshipping && CanModifyAdditionalOption; }
			set
			{
				if (removeLogshipping != value)
				{
					removeLogshipping = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для очистки таблицы Status, равно 1 удаляет, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(570, "RemoveStatus", SpecificCreate.LiteSpeed), DescriptionTask(17, "rmRemoveStatus")]
		public bool RemoveStatus
		{
			// Also requires RemoveSqlAgentHistory through CanModifyRemoveStatus, so turning off
			// agent history hides this option.
			get { return removeStatus && CanModifyRemoveStatus; }
			set
			{
				if (removeStatus != value)
				{
					removeStatus = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Флаг для сжатия лога, равно 1 сжимает, 0 нет
		/// </summary>
		[DefaultValue(true), Bindable(true), OrderXmlAttribute, DtsObjectData(580, "ShrinkLog", SpecificCreate.LiteSpeed)]
		public bool ShrinkLog
		{
			// Requires the additional-option gate plus a version of at least
			// ScriptConsts.Version700.
			get { return shrinkLog && CanModifyShrinkLog; }
			set
			{
				if (shrinkLog != value)
				{
					shrinkLog = value;
					OnPropertyChanged();
				}
			}
		}

		/// <inheritdoc/>
		protected override bool OnAppendChild(Element child)
		{
			Type childType = child.GetType();
			// The age child is accepted directly; every other child type is decided by the base
			// class.
			if (childType == typeof (OlderThanTimeUnit))
				return true;
			return base.OnAppendChild(child);
		}

		/// <inheritdoc/>
		protected override bool GetValidate()
		{
			// Valid only if at least one cleanup kind is chosen; PurgeInfo, Logshipping, Status
			// and ShrinkLog alone do not make the task valid, and the Activity flags count only
			// with LiteSpeed.
			return base.GetValidate() && (RemoveBackupRestorHistory || RemoveDbMaintHistory || RemoveSqlAgentHistory
				|| (LiteSpeedEnabled && (RemoveActivity || RemoveCentralActivity)));
		}

		internal override void SetScript(string key, ScriptParser parser)
		{
			// BeginInit/EndInit bracket the bulk property updates; EndInit sits in finally so it
			// runs even when parsing throws.
			BeginInit();
			try
			{
				base.SetScript(key, parser);
				// The first parameter must be the age token; an empty parameter array throws at
				// pars[0].
				string[] pars = parser.Params(key);

				// вытаскиваем время из параметра
				int period;
				TypeTimeUnit type;
				// The parsed values go straight into the child object, bypassing the
				// OnPropertyChanged wrappers of the age properties.
				ScriptParser.ReadTypeAndPeriod(pars[0], out type, out period);
				olderThanTimeUnit.OlderThanTimeUnits = period;
				olderThanTimeUnit.OlderThanTimeUnitType = type;

				// A lone age parameter means every option is on, which matches GetScript writing
				// no keywords when all getters are true.
				if (pars.Length == 1)
				{
					RemoveBackupRestorHistory = true;
					RemoveDbMaintHistory = true;
					RemoveSqlAgentHistory = true;
					RemoveActivity = true;
					RemoveCentralActivity = true;
					PurgeInfoDeleted = true;
					RemoveLogshipping = true;
					RemoveStatus = true;
					ShrinkLog = true;
				}
				else
				{
					// Each flag is set by whether its keyword appears; the setters store the value
					// even when a gate later masks it in the getter.
					RemoveBackupRestorHistory = ScriptParser.ValueContains(pars, "BKUP");
					RemoveDbMaintHistory = ScriptParser.ValueContains(pars, "MAINTPLN");
					RemoveSqlAgentHistory = ScriptParser.ValueContains(pars, "JBS");
					RemoveActivity = ScriptParser.ValueContains(pars, "Activity");
					RemoveCentralActivity = ScriptParser.ValueContains(pars, "CentralActivity");
					PurgeInfoDeleted = ScriptParser.ValueContains(pars, "PurgeInfo");
					RemoveLogshipping = ScriptParser.ValueContains(pars, "Logshipping");
					RemoveStatus = ScriptParser.ValueContains(pars, "Status");
					ShrinkLog = ScriptParser.ValueContains(pars, "ShrinkLog");
				}
			}
			finally
			{
				EndInit();
			}
			
		}
		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			// Always writes the switch and age first, so the keyword list that follows is
			// optional.
			sb.AppendFormat("{0} {1} ", "-CleanHis", ScriptParser.WriteTypeAndPeriod(OlderThanTimeUnitType, OlderThanTimeUnits));
			// When every getter is true, no keywords are written and SetScript reads the bare age
			// back as all-on. Example: only backup history on gives "-CleanHis <age> BKUP ".
			if (RemoveBackupRestorHistory && RemoveDbMaintHistory && RemoveSqlAgentHistory && RemoveActivity && RemoveCentralActivity && PurgeInfoDeleted && RemoveStatus && RemoveLogshipping && ShrinkLog)
				return;
			if (RemoveBackupRestorHistory)
				sb.AppendFormat("{0} ", "BKUP");
			if (RemoveDbMaintHistory)
				sb.AppendFormat("{0} ", "MAINTPLN");
			if (RemoveSqlAgentHistory)
				sb.AppendFormat("{0} ", "JBS");
			// Activity keywords also require CanModifyActivity, so they are left out for older
			// created versions or when LiteSpeed is off.
			if (RemoveActivity && CanModifyActivity)
				sb.AppendFormat("{0} ", "Activity");
			if (RemoveCentralActivity && CanModifyActivity)
				sb.AppendFormat("{0} ", "CentralActivity");
			if (PurgeInfoDeleted && CanModifyAdditionalOption)
				sb.AppendFormat("{0} ", "PurgeInfo");
			if (RemoveLogshipping && CanModifyAdditionalOption)
				sb.AppendFormat("{0} ", "Logshipping");
			if (RemoveStatus && CanModifyAdditionalOption)
				sb.AppendFormat("{0} ", "Status");
			if (ShrinkLog)
				sb.AppendFormat("{0} ", "ShrinkLog");
		}

		protected override void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
		{
			// Native path: base commands first, then one msdb procedure per chosen history kind;
			// the LiteSpeed-only options are not used here.
			if (!LiteSpeedEnabled)
			{
				base.GenerateStepBatchCommands(sql, step, database, table);
				// The cutoff is computed from DateTime.Now when the SQL is generated, so the date
				// is fixed into the produced script.
				var olderDate = OlderDateString(DateTime.Now, olderThanTimeUnit.OlderThanTimeUnitType, olderThanTimeUnit.OlderThanTimeUnits);

				if (RemoveBackupRestorHistory)
				{
					// Backup history takes the date through a datetime variable; each call is
					// followed by GO, so it runs as a separate batch.
					sql.AppendFormat(
									  "\r\ndeclare @dt datetime\r\nselect @dt = cast(N'{0}' as datetime)\r\nexec msdb.dbo.sp_delete_backuphistory @dt\r\nGO\r\n",
									  olderDate);
				}

				if (RemoveSqlAgentHistory)
					sql.AppendFormat("exec msdb.dbo.sp_purge_jobhistory @oldest_date='{0}'\nGO\n", olderDate);

				if (RemoveDbMaintHistory)
					sql.AppendFormat("exec msdb..sp_maintplan_delete_log null, null, '{0}'\nGO\n", olderDate);
				// The return keeps the native path from also emitting the LiteSpeed call; the
				// LiteSpeed path below does not call the base generator.
				return;
			}

			var parameters = new StringBuilder();
			// The LiteSpeed call reuses the full GetScript output, including the base prefix, as
			// one N-prefixed single-quoted argument to xp_slssqlmaint.
			GetScript(parameters);
			sql.Append(ScriptConsts.Format("execute master.dbo.{0} N{1}", "xp_slssqlmaint", ScriptConsts.SingleQuotedStr(parameters.ToString())));
		}

		protected override void OnAfterConstruction()
		{
			// History cleanup is not tied to a database or table, so both selections are turned
			// off.
			TaskAllowesDatbaseSelection = false;
			TaskAllowesTableSelection = false;

			// The child is created and parented before base.OnAfterConstruction runs, with an age
			// of 90.
			olderThanTimeUnit = new OlderThanTimeUnit
				                 {
					                 Parent = this,
					                 OlderThanTimeUnits = 90
				                 };

			base.OnAfterConstruction();
		}

		#region IOlderThanTimeUnits members

		// Age-based cleanup is always on for this task; the setter ignores any value.
		[DtsObjectData(580, "AgeBased", SpecificCreate.LiteSpeed)]
		bool IOlderThanTimeUnits.EnabledOlderThan
		{
			get { return true; }
			set{}
		}

		[DefaultValue(90), Bindable(true), OrderXmlAttribute, DtsObjectData(590, "RemoveOlderThan")]
		public int OlderThanTimeUnits
		{
			// Delegates to the child object and raises a change event only on a real change.
			get { return olderThanTimeUnit.OlderThanTimeUnits; }
			set
			{
				if (olderThanTimeUnit.OlderThanTimeUnits != value)
				{
					olderThanTimeUnit.OlderThanTimeUnits = value;
					OnPropertyChanged();
				}
			}
		}

		[DescriptionTask("Age: Older than {0}", true), Bindable(true), DefaultValue(TypeTimeUnit.Day), OrderXmlAttribute, DtsObjectData(600, "TimeUnitsType")]
		public TypeTimeUnit OlderThanTimeUnitType
		{
			get { return olderThanTimeUnit.OlderThanTimeUnitType; }
			set
			{
				if (olderThanTimeUnit.OlderThanTimeUnitType != value)
				{
					olderThanTimeUnit.OlderThanTimeUnitType = value;
					OnPropertyChanged();
				}
			}
		}

		// Exposes the child's list of values unchanged.
		System.Collections.IList IOlderThanTimeUnits.ValueTimeUnit
		{
			get { return olderThanTimeUnit.ValueTimeUnit; }
		}

		#endregion

		/// <summary>
		/// Определяет можно ли выгружать Activity таблицу
		/// </summary>
		public bool CanModifyActivity
		{
			// Base gate for every LiteSpeed-only option: LiteSpeed must be on and the
			// extended-flags check must pass.
			get { return LiteSpeedEnabled && CanUseExtendSelectedFlags(); }
		}
		/// <summary>
		/// Определяет можно ли выгружать Activity, CentralActivity, PurgeInfoDeleted, RemoveLogshipping таблицу
		/// </summary>
		public bool CanModifyAdditionalOption
		{
			// Extra LiteSpeed tables can only be purged when the Activity table itself is being
			// cleaned or the CentralActivity table is.
			get { return CanModifyActivity && (RemoveActivity || RemoveCentralActivity); }
		}
		/// <summary>
		/// Определяет можно ли выгружать Status таблицу
		/// </summary>
		public bool CanModifyRemoveStatus
		{
			// Status cleanup is also tied to agent job history being cleaned.
			get { return CanModifyAdditionalOption && RemoveSqlAgentHistory;}
		}
		/// <summary>
		/// Определяет можно ли сжимать лог
		/// </summary>
		public bool CanModifyShrinkLog
		{
			// Log shrinking adds a minimum version check to the additional-option gate.
			get { return CanModifyAdditionalOption && GreaterThanEquals(ScriptConsts.Version700); }
		}
	}

	/// <summary>
	/// Класс задачи уведомления оператора.
	/// </summary>
	[ScriptTask("-OpNotify"), ClassDescriptionRes("NotifyOperatorTaskDesc"), BitmapRes("NotifyOperatorTaskIco", false), BitmapRes("NotifyOperatorTaskImg", true),
	 ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.NotifyOperatorEditUI"),
	 ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.NotifyOperatorCtrl"),
	 DatabaseMaintenanceClass(SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceNotifyOperatorTask"),
	 DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedNotifyOperatorTask"),
	 VersionTask(new[] {9, 10, 11}, "5.1.0.0")]
	[Serializable]
	public class NotifyOperatorTask : ExtendedLiteSpeedTask
	{
		// Minimum created version at which the profile and subject options apply; it is static and
		// is not persisted.
		[NonSerialized, NotPersistent]
		private static readonly Version notifyOperatorProfile = new Version("5.3.0");
		
		[NonSerialized, NotPersistent]
		private Utils.DBMail.DbMailProfileAccountHelper profileAccountHelper;
		private string message = string.Empty;
		private string profile = string.Empty;
		private string subject = string.Empty;
		// The list instance never changes; the OperatorNotify setter copies items into it.
		private readonly System.Collections.ArrayList operatorNotify = new System.Collections.ArrayList();

		/// <summary>
		/// Тект уведомления
		/// </summary>
		[DefaultValue(""), Bindable(true), OrderXmlAttribute, DtsObjectData(500, "Message")]
		public string Message
		{
			get { return message; }
			set
			{
				// Null becomes empty, and the comparison ignores letter case, so a value that
				// differs only in case is not stored and raises no event.
				value = value ?? string.Empty;
				if (string.Compare(message, value, true) != 0)
				{
					message = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Тема письма для рассылки
		/// </summary>
		[DefaultValue(""), Bindable(true), OrderXmlAttribute, DtsObjectData(520, "Subject", SQLVersion.SQLServer2008)]
		public string Subject
		{
			get { return subject; }
			set
			{
				value = value ?? string.Empty;
				// Same null handling and case-insensitive comparison as Message.
				if (string.Compare(subject, value, true) != 0)
				{
					subject = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Операторы для уведомления. По умолчанию пустой массив
		/// </summary>
		[Bindable(true), OrderXmlAttribute, DescriptionTask("OperatorDesc"), DtsObjectArray(500, "OperatorNotify", "OperatorNotifyList")]
		public System.Collections.ArrayList OperatorNotify
		{
			get { return operatorNotify; }
			set
			{
				// Assigning the same instance does nothing; any other list replaces the contents,
				// and null just clears them.
				if (!ReferenceEquals(operatorNotify, value))
				{
					operatorNotify.Clear();
					if (value != null)
						operatorNotify.AddRange(value);
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Профиль для отправки почты
		/// </summary>
		[Bindable(true), OrderXmlAttribute, DefaultValue(""), DtsObjectData(510, "Profile")]
		public string Profile
		{
			// An empty stored profile reads back as "DefaultProfile", which GetScript and SQL
			// generation treat as no explicit profile.
			get { return !string.IsNullOrEmpty(profile) ? profile : "DefaultProfile"; }
			set
			{
				value = value ?? string.Empty;
				if (string.Compare(profile, value, true) != 0)
				{
					profile = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Активно ли поле Subject для редактирвоания
		/// </summary>
		public bool SubjectEnabled
		{
			// Subject is editable on a server with major version above 9, or when the profile
			// option is available.
			get { return TaskConnection.ServerMajorVersion > 9 || ProfileEnabled; }
		}
		/// <summary>
		/// Активно ли поде профайл для редактирования
		/// </summary>
		public bool ProfileEnabled
		{
			// Profile options need LiteSpeed plus the version check overridden at the end of this
			// class.
			get { return LiteSpeedEnabled && CanUseExtendSelectedFlags(); }
		}
		/// <summary>
		/// Список профилей для заполнения combobox на форме
		/// </summary>
		[Bindable(true), Browsable(false)]
		public Utils.DBMail.DbMailProfile[] ProfileList
		{
			get
			{
				var conn = TaskConnection;
				if (conn != null)
				{
					// Each read queries the server again and replaces the cache that OperatorList
					// uses.
					profileAccountHelper = conn.QueryHelper.FillDbMailProfile();
					return profileAccountHelper.DbMailProfile;
				}
				return new Utils.DBMail.DbMailProfile[0];
			}
		}
		/// <summary>
		/// Список операторов отсортированный по профайлу для заполнения listbox на форме
		/// </summary>
		[Bindable(true), Browsable(false)]
		public Utils.DBMail.DbMailAccount[] OperatorList
		{
			// Returns the accounts of the current profile, or an empty array until the cache has
			// been filled.
			get { return profileAccountHelper != null ? profileAccountHelper[Profile] : new Utils.DBMail.DbMailAccount[0]; }
		}

		/// <inheritdoc />
		protected override bool GetValidate()
		{
			// Valid only with at least one operator and a non-empty message.
			return base.GetValidate() && OperatorNotify.Count > 0 && !string.IsNullOrEmpty(Message);
		}

		/// <inheritdoc />
		internal override void SetScript(string key, ScriptParser parser)
		{
			BeginInit();
			try
			{
				base.SetScript(key, parser);
				Subject = parser.ReadString("-OpSubject");
				Profile = parser.ReadString("-OpProfile");
				// Each -OpMessage value becomes one line, so the rebuilt message ends with a
				// newline that GetScript trims off.
				var message = new StringBuilder();
				foreach (var msg in parser.Params("-OpMessage"))
				{
					message.AppendLine(msg);
				}
				Message = message.ToString();
				OperatorNotify = new System.Collections.ArrayList(parser.Params("-OpNotify"));
			}
			finally
			{
				EndInit();
			}
		}

		/// <inheritdoc />
		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			// With no operators nothing is written, not even the message, subject or profile.
			if (OperatorNotify.Count > 0)
			{
				sb.AppendFormat("{0} ", "-OpNotify");
				foreach (var item in OperatorNotify)
					sb.AppendFormat("{0} ", ScriptConsts.DoubleQuotedStr(item.ToString())); // Исправлено, на дабл кавычках все вроде пашет в Czech DBMail
				string msg = Message.TrimEnd();
				if (!string.IsNullOrEmpty(msg))
					sb.AppendFormat("{0} {1} ", "-OpMessage", ScriptConsts.DoubleQuotedStr(msg)); // DoubleQuotedStr от "всех" работает
				// Subject and profile are written only when ProfileEnabled, so older created
				// versions drop them from the script.
				if (ProfileEnabled)
				{
					if (!string.IsNullOrEmpty(Subject))
						sb.AppendFormat("{0} {1} ", "-OpSubject", ScriptConsts.DoubleQuotedStr(Subject)); // Тоже самое
					if (!Profile.Equals("DefaultProfile"))
						sb.AppendFormat("{0} {1} ", "-OpProfile", ScriptConsts.DoubleQuotedStr(Profile));
				}
			}
		}

		/// <inheritdoc />
		protected override void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
		{
			base.GenerateStepBatchCommands(sql, step, database, table);
			if (!LiteSpeedEnabled)
			{
				// Servers with major version 9 or lower get no @subject argument; the empty string
				// fills the {2} slot.
				var subject = TaskConnection.ServerMajorVersion <= 9
									? string.Empty
									: ScriptConsts.Format("@subject=N{0},", ScriptConsts.SingleQuotedStr(Subject));

				foreach (var op in OperatorNotify)
				{
					// One sp_notify_operator call per operator; each item is cast to string.
					ScriptConsts.AppendFormat(sql, "exec msdb.dbo.sp_notify_operator @name=N{0},{2}@body=N{1}\n", ScriptConsts.SingleQuotedStr((string) op), ScriptConsts.SingleQuotedStr(Message), subject);
				}
			}
			else
			{
				// The default profile adds no @profile_name, leaving the choice to Database Mail.
				string profile = "DefaultProfile".Equals(Profile)
									? string.Empty
									: ScriptConsts.Format(",@profile_name=N'{0}'", ScriptConsts.EscapeString(Profile));

				// In LiteSpeed mode mail goes only to operators that match an account by name and
				// have an e-mail; the accounts are read here when the profile list has not been.
				if (profileAccountHelper == null)
					profileAccountHelper = TaskConnection.QueryHelper.FillDbMailProfile();
				// One sp_send_dbmail per pair of matching account and operator, with a
				// case-sensitive name comparison.
				foreach (var account in OperatorList)
				{
					foreach (string op in OperatorNotify)
					{
						// если аккаунт соответствует оператору и у аккаунта заполнен email
						if (account.Name.Equals(op) && !string.IsNullOrEmpty(account.Email))
						{
							ScriptConsts.AppendFormat(sql,
												"execute msdb..sp_send_dbmail @recipients = N'{0}',@subject = N'{1}',@body = N'{2}'{3}\n",
												ScriptConsts.EscapeString(account.Email),
												ScriptConsts.EscapeString(Subject),
												ScriptConsts.EscapeString(Message),
												profile);
						}
					}
				}
			}
		}

		/// <inheritdoc />
		protected override bool CanUseExtendSelectedFlags()
		{
			return new Version(CreateVersion).CompareTo(notifyOperatorProfile) >= 0;
		}

		/// <inheritdoc />
		protected override void OnAfterConstruction()
		{
			// Operator notification is not tied to a database or table, so both selections are
			// turned off before base construction.
			TaskAllowesDatbaseSelection = false;
			TaskAllowesTableSelection = false;

			base.OnAfterConstruction();
		}
	}
}
