/*
 * Configures a database-shrink task with a size limit, a target free-space percentage and a choice
 * of whether freed space is returned. These round-trip through a "-RmUnusedSpace" script argument
 * and become one DBCC SHRINKDATABASE batch per database. Table selection is switched off at
 * construction. The optional "NoTrunc" token is written only when ExtendEngine is on, and reading
 * a script without it sets ReturnFreedSpace back to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Quest.MaintenancePlan.Interfaces.Utils;
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	using Core;
	using MaintenanceHead;
	using ResManager;
	using Utils;
	using Utils.Objects;
	using Attributes;
	

    [Serializable]
	[ClassDescriptionRes("ShrinkTaskDesc")]
	[BitmapRes("ShrinkTaskIco", false)]
	[ScriptTask("-RmUnusedSpace")]
	[DatabaseMaintenanceClass (SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceShrinkTask")]
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedShrinkTask")]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.ShrinkDatabaseEditUI")]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ShrinkDatabaseCtrl")]
	[BitmapRes("ShrinkTaskImg", true)]
	[VersionTask]
	public class ShrinkTask : ExtendedLiteSpeedTask
	{
		/// <summary>
		/// Script token that marks ReturnFreedSpace as false; it is matched case-insensitively.
		/// </summary>
		private const string csNoTrunc = "NoTrunc";
		private int databaseSizeLimit  = 50;

		private int percentLimit = 10;
		private bool returnFreedSpace = true;
		/// <summary>
		/// Shared label-to-bool list backing the ReturnFreedSpaceType binding. Its labels are
		/// fetched from ResMng when the type is initialized.
		/// </summary>
		[NonSerialized]
		[NotPersistent]
		static private NamedKeyValueList returnType = new NamedKeyValueList()
		{
			{ResMng.GetString("shrinkReturnToDB"), true}, {ResMng.GetString("shrinkReturntToSys"), false}
		};

		#region System overrided methods
		internal override void SetScript(string key, ScriptParser parser)
		{
			this.BeginInit();
			try
			{
				base.SetScript(key, parser);

				// Expects at least two numeric parameters. If int.Parse fails or an index is
				// missing, the exception propagates, and EndInit still runs in the finally block.
				string[] param = parser.Params(key);
				this.DatabaseSizeLimit = int.Parse(param[0]);
				this.PercentLimit = int.Parse(param[1]);
				// With only two parameters, or a third one other than "NoTrunc", freed space is
				// returned; "notrunc" in any letter case turns it off.
				this.ReturnFreedSpace = param.Length <= 2 || string.Compare(param[2], csNoTrunc, true) != 0;
			}
			finally
			{
				this.EndInit();
			}
		}

		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			// With the defaults this produces "-RmUnusedSpace 50 10 ".
			sb.AppendFormat("{0} {1} {2} ", "-RmUnusedSpace", this.DatabaseSizeLimit, percentLimit);

			if (this.ExtendEngine && !this.ReturnFreedSpace)
				sb.AppendFormat("{0} ", csNoTrunc);
		}

		protected override void OnAfterConstruction()
		{
			// Set before the base runs its own construction step.
			this.TaskAllowesTableSelection = false;
			base.OnAfterConstruction();
		}

		protected override void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
		{
			base.GenerateStepBatchCommands(sql, step, database, table);

			// With ReturnFreedSpace false the statement uses NOTRUNCATE, otherwise TRUNCATEONLY.
			// The database name is emitted as an N-prefixed single-quoted literal, and each
			// database gets its own GO-terminated batch.
			if (!this.ReturnFreedSpace)
				sql.AppendFormat("DBCC SHRINKDATABASE(N{0}, {1}, NOTRUNCATE)\nGO\n", ScriptConsts.SingleQuotedStr(database.Name), this.PercentLimit);
			else
				sql.AppendFormat("DBCC SHRINKDATABASE(N{0}, {1}, TRUNCATEONLY)\nGO\n", ScriptConsts.SingleQuotedStr(database.Name), this.PercentLimit);
		}
		#endregion

		#region XML Properties
		[DescriptionTask("LimitMBDesc", true)]
		[OrderXmlAttribute]
		[DtsObjectData(500, "DatabaseSizeLimit")]
		[DefaultValue(50)]
		[Bindable(true)]
		public int DatabaseSizeLimit
		{
			get { return databaseSizeLimit; }
			set
			{
				// Clamped to 1..999999999 before the change check, so input that clamps to the
				// current value raises no change notification.
				if (value < 1) value = 1;
				if (value > 999999999) value = 999999999;
				if (this.databaseSizeLimit != value)
				{
					this.databaseSizeLimit = value;
					this.OnPropertyChanged();
				}
			}
		}

		[DescriptionTask("FreeSpaceDesc", true)]
		[OrderXmlAttribute]
		[DtsObjectData(510, "DatabasePercentLimit")]
		[DefaultValue(10)]
		[Bindable(true)]
		public int PercentLimit
		{
			get { return percentLimit; }
			set
			{
				// Same pattern with a 1–99 range; for example, 0 becomes 1 and 150 becomes 99.
				if (value < 1) value = 1;
				if (value > 99) value = 99;
				if (this.percentLimit != value)
				{
					this.percentLimit = value;
					this.OnPropertyChanged();
				}
			}
		}

		[OrderXmlAttribute]
		[DtsObjectData(520, "DatabaseReturnFreeSpace")]
		[DefaultValue(true)]
		[Bindable(true)]
		public bool ReturnFreedSpace
		{
			get { return returnFreedSpace; }
			set
			{
				if (returnFreedSpace != value)
				{
					returnFreedSpace = value;
					this.OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[XmlIgnore]
		[Browsable(false)]
		public bool CanModifyReturnFreedSpace
		{
			// Reduces to !CreateOldStyle || ExtendEngine.
			get { return !this.CreateOldStyle || (this.CreateOldStyle && this.ExtendEngine); }
		}

		[Bindable(true)]
		[XmlIgnore]
		[Browsable(false)]
		public IList ReturnFreedSpaceType
		{
			get { return returnType.ToBindingList(); }
		}
		#endregion
	}
}
