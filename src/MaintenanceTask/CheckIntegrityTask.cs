/*
 * Builds a database integrity-check step that emits one DBCC CHECKDB command per database, either
 * with index checks or with NOINDEX. IncludeIndexes is the only state. SetScript sets it from the
 * script key being parsed, GetScript writes it back as a key, and GenerateStepBatchCommands turns
 * it into the matching T-SQL after the base class has added its own text. Table selection is
 * turned off because the command names only the database.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	using System;
	using System.ComponentModel;
	using System.Text;
	using Quest.MaintenancePlan.Interfaces.Utils;
	using Quest.MaintenancePlan.PL.Attributes;
	using Quest.MaintenancePlan.PL.MaintenanceHead;
	using Quest.MaintenancePlan.PL.ResManager;
	using Quest.MaintenancePlan.PL.Utils;
	using Quest.MaintenancePlan.PL.Utils.Objects;
	[Serializable]
	[ClassDescriptionRes("CheckIntegrityTaskDesc")]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.IntegrityCtrl")]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.IntegrityEditUI")]
	[BitmapRes("CheckIntegrityTaskIco", false)]
	[BitmapRes("CheckIntegrityTaskImg", true)]
	[ScriptTask("-CkDB")]
	[ScriptTask("-CkDBRepair")]
	[ScriptTask("-CkDBNoIdx")]
	[VersionTask]
	[DatabaseMaintenanceClass(SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceCheckIntegrityTask")]
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedCheckIntegrityTask")]
	public class CheckIntegrityTask : ExtendedLiteSpeedTask
	{
		/// <summary>
		/// Defaults to true, which agrees with the DefaultValue attribute on IncludeIndexes.
		/// </summary>
		private bool includeIndexes = true;
		protected override void OnAfterConstruction()
		{
			base.OnAfterConstruction();
			// Set after the base setup, so this value replaces whatever the base assigned.
			TaskAllowesTableSelection = false;
		}
		internal override void SetScript(string key, ScriptParser parser)
		{
			// The finally block makes sure EndInit runs even when base parsing throws.
			BeginInit();
			try
			{
				base.SetScript(key, parser);
				
				// The comparison ignores case. "-ckdb" and "-CkDBRepair" give true, and
				// "-CkDBNoIdx" or any other key gives false. GetScript writes "-CkDBRepair" back
				// out as "-CkDB".
				IncludeIndexes =
				String.Compare(key, "-CkDB", true) == 0 ||
				String.Compare(key, "-CkDBRepair", true) == 0;
			}
			finally
			{
				EndInit();
			}
		}
		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			
			// The trailing space separates this key from whatever is appended next.
			sb.AppendFormat("{0} ", IncludeIndexes ? "-CkDB" : "-CkDBNoIdx");
		}
		protected override void GenerateStepBatchCommands(StringBuilder sql, int step,
			DatabaseDescription database, TableViewProperty table)
		{
			base.GenerateStepBatchCommands(sql, step, database, table);
			// For a database named Sales, the first branch emits CHECKDB on the quoted name with
			// NO_INFOMSGS, then GO. The NOINDEX form does not add NO_INFOMSGS.
			if (IncludeIndexes)
				ScriptConsts.AppendFormat(sql, "DBCC CHECKDB(N{0}) WITH NO_INFOMSGS\nGO\n", new object[] { ScriptConsts.SingleQuotedStr(database.Name) });
			else
				ScriptConsts.AppendFormat(sql, "DBCC CHECKDB(N{0}, NOINDEX)\nGO\n", new object[] { ScriptConsts.SingleQuotedStr(database.Name) });
		}
		#region Public Properties

		[DtsObjectData(500, "IncludeIndexes")]
		[OrderXmlAttribute(100)]
		[DefaultValue(true)]
		[DescriptionTask("IncludeIndexesDesc")]
		[Bindable(true)]
		public bool IncludeIndexes
		{
			get
			{
				return includeIndexes;
			}
			set
			{
				// Notification fires only on a real change, so assigning the current value raises
				// nothing.
				if (includeIndexes != value)
				{
					includeIndexes = value;
					OnPropertyChanged();
				}
			}
		}
		#endregion
	}
}
