/*
 * Configures an index-rebuild maintenance task. It holds the free-space percentage and the
 * online/tempdb options, round-trips them through a "-RebldIdx" script argument, and emits one
 * rebuild batch per allowed index of a table. ReindexWithOriginalAmount and ReindexPercentage are
 * coupled: while the flag is set, the percentage reads as 0, and ChangeFreeSpacePerPage is only
 * the inverse of the flag. SetScript wraps its property changes in BeginInit/EndInit and clears
 * both advanced options.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	using MaintenanceHead;
	using ResManager;
	using Utils;
	using Utils.Objects;
	using Attributes;
	

    [Serializable]
	[DatabaseMaintenanceClass (SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceReindexTask")]
	[VersionTask]
	[BitmapRes("ReindexTaskImg", true)]
	[BitmapRes("ReindexTaskIco", false)]
	[ScriptTask("-RebldIdx")]
	[ClassDescriptionRes ("ReindexTaskDesc")]
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedReindexTask")]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.RebuildIndexEditUI")]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.RebuildIndexCtrl")]
	public class ReindexTask : ExtendedLiteSpeedTask
	{
		/// <summary>
		/// Stored percentage, kept within 1–99 by the ReindexPercentage setter. The getter hides it
		/// as 0 while the original-amount flag is set.
		/// </summary>
		private int reindexPercentage = 1;
		private bool advKeepOnline;
		private bool advSortInTempdb;
		private bool reindexWithOriginalAmount;

		#region Protected methods
		/// <summary>
		/// When a custom per-page fill is chosen, a positive percentage is required on top of the
		/// base checks.
		/// </summary>
		protected override Boolean GetValidate()
		{
			Boolean valid = base.GetValidate();
			if (valid)
			{
				if (this.ChangeFreeSpacePerPage)
				{
					valid = (this.ReindexPercentage > 0);
				}
			}

			return valid;
		}
		#endregion

		#region System overrided methods
		internal override void SetScript(string key, ScriptParser parser)
		{
			this.BeginInit();
			try
			{
				base.SetScript(key, parser);

				// Stays 0 if ReadInteger throws, because the empty catch swallows the exception,
				// so a missing or unreadable argument falls into the original-amount branch below.
				int reindexingPercent = 0;
				try
				{
					reindexingPercent = parser.ReadInteger(key);
				}
				catch
				{
				}
				// Examples: 0 or 1 gives the original amount with a stored value of 1; 100 gives
				// the original amount and leaves the stored percentage as it was; 30 stores 30;
				// 150 stores 99 after the setter clamps it.
				if (reindexingPercent <= 1)
				{
					this.ReindexPercentage = 1;
					this.ReindexWithOriginalAmount = true;
				}
				else
				{
					this.ReindexWithOriginalAmount = reindexingPercent == 100;
					if (!this.ReindexWithOriginalAmount)
						this.ReindexPercentage = reindexingPercent;
				}

				// The script form carries no advanced options, so loading a script resets them to
				// false.
				this.AdvSortInTempdb = false;
				this.AdvKeepOnline = false;
			}
			finally
			{
				this.EndInit();
			}
		}

		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			// 100 is written for the original amount because the getter would yield 0, and
			// SetScript maps 100 back to the original-amount flag. For example, a task at 30
			// percent writes "-RebldIdx 30 ".
			sb.AppendFormat("{0} {1} ", "-RebldIdx", this.ReindexWithOriginalAmount ? 100 : this.ReindexPercentage);
		}

		protected override void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
		{
			// Without a task connection, no SQL is emitted for the table.
			CoreConnection conn = this.TaskConnection;
			if (conn != null)
				foreach (IndexProperty index in table.AllowedItems)
				{
					base.GenerateStepBatchCommands(sql, step, database, table);
					// Passes ReindexPercentage, which is 0 when the original amount is kept. Each
					// index's batch ends with GO.
					index.Rebuild(sql, this.ReindexPercentage, this.AdvSortInTempdb, this.AdvKeepOnline, false);
					sql.Append("\nGO\n");
				}
		}
		#endregion

		#region XML Properties
		[XmlIgnore]
		[Bindable(true)]
		[Browsable(false)]
		public bool ChangeFreeSpacePerPage
		{
			get { return !this.ReindexWithOriginalAmount; }
			set { this.ReindexWithOriginalAmount = !value; }
		}

        [XmlIgnore]
        [Bindable(true)]
        [Browsable(false)]
        public bool AboveSQL2000
        {
            // False when there is no connection or CreateOldStyle is set; otherwise true when the
            // server major version is above 8.
            get 
            {
                bool returnValue = false;
                CoreConnection conn = this.TaskConnection;
                if (conn != null)
                    returnValue = !CreateOldStyle && conn.ServerInfo.Version > 8;
                
                return returnValue; 
            }
        }
		#endregion

		#region IXmlObjectData Members
		[DescriptionTask("OfFreeSpaceDesc", 10, 0, true)]
		[OrderXmlAttribute(1001)]
		[DtsObjectData(510, "Percentage")]
		[DefaultValue(1)]
		[Bindable (true)]
		public int ReindexPercentage
		{
			get { return this.reindexWithOriginalAmount ? 0 : this.reindexPercentage; }
			set
			{
				if (value < 1) value = 1;
				if (value > 99) value = 99;
				if (this.reindexPercentage != value)
				{
					this.reindexPercentage = value;
					this.OnPropertyChanged();
				}
			}
		}

		[DescriptionTask("OriginalAmountOfFreeSpaceDesc")]
		[OrderXmlAttribute(1000)]
		[DtsObjectData(500, "UseOriginalAmount")]
		[DefaultValue(true)]
		[Bindable(false)]
		public bool ReindexWithOriginalAmount
		{
			get { return reindexWithOriginalAmount; }
			set
			{
				if (this.reindexWithOriginalAmount != value)
				{
					this.reindexWithOriginalAmount = value;
					this.OnPropertyChanged();
				}
			}
		}

		[DisplayName("KeepIndexOnlineWhileReindexingDesc")]
		[OrderXmlAttribute(1002)]
		[DtsObjectData(530, "KeepOnline")]
		[DefaultValue(false)]
		public bool AdvKeepOnline
		{
			get { return advKeepOnline; }
			set
			{
				if (this.advKeepOnline != value)
				{
					this.advKeepOnline = value;
					this.OnPropertyChanged();
				}
			}
		}

		[DisplayName("SortResultsInTempdbDesc")]
		[OrderXmlAttribute(1003)]
		[DtsObjectData(520, "Sort")]
		[DefaultValue(false)]
		[Bindable(true)]
		public bool AdvSortInTempdb
		{
			get { return advSortInTempdb; }
			set
			{
				if (this.advSortInTempdb != value)
				{
					this.advSortInTempdb = value;
					this.OnPropertyChanged();
				}
			}
		}
		#endregion
	}
}
