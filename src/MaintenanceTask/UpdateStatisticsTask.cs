/*
 * Configures an update-statistics task with a sample size, a scan type and a target kind. These
 * round-trip through the "-UpdOptiStats", "-UpdStatsTarget" and "-UpdStatsScan" script arguments
 * and become one UPDATE STATISTICS batch per table. Scan type and target are read from or written
 * to the script only when CanChangeStatisticsScan holds, meaning the task is not old-style or
 * ExtendEngine is on. The sample value's upper bound depends on the scan type, so the scan-type
 * setter re-applies the sample value and SetScript reads the sample last. Static lists supply
 * localized labels for UI bindings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	using Core;
	using MaintenanceHead;
	using Enumerations;
	using ResManager;
	using Utils;
	using Utils.Objects;
	using Attributes;
	using Interfaces.Utils;
	

    [Serializable]
	[BitmapRes("UpdateStatisticsTaskImg", true)]
	[BitmapRes("UpdateStatisticsTaskIco", false)]
	[VersionTask]
	[ScriptTask("-UpdOptiStats")]
	[ClassDescriptionRes("UpdateStatisticsTaskDesc")]
	[DatabaseMaintenanceClass (SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceUpdateStatisticsTask")]
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedUpdateStatisticsTask")]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.UpdateStatisticsEditUI")]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.UpdateStatisticsCtrl")]
	public class UpdateStatisticsTask : ExtendedLiteSpeedTask
	{
		/// <summary>
		/// Parses script tokens. The keys are the upper-case enum names, which match because
		/// SetScript upper-cases its input before lookup.
		/// </summary>
		[NotPersistent]
		static private readonly NamedKeyValueList<TypeStatisticsScan> statsScan = new NamedKeyValueList<TypeStatisticsScan>()
			{
				new KeyValue<string, TypeStatisticsScan>(TypeStatisticsScan.FullScan.ToString().ToUpper(), TypeStatisticsScan.FullScan),
				new KeyValue<string, TypeStatisticsScan>(TypeStatisticsScan.Rows.ToString().ToUpper(), TypeStatisticsScan.Rows),
				new KeyValue<string, TypeStatisticsScan>(TypeStatisticsScan.Percent.ToString().ToUpper(), TypeStatisticsScan.Percent),
			};

		/// <summary>
		/// The key for Column is "COLUMNS" because GetScript appends "s" to that name.
		/// </summary>
		[NotPersistent]
		static private readonly NamedKeyValueList<StatisticsTargetType> statsTarget = new NamedKeyValueList<StatisticsTargetType>()
			{
				new KeyValue<string, StatisticsTargetType>(StatisticsTargetType.All.ToString().ToUpper(), StatisticsTargetType.All),
				new KeyValue<string, StatisticsTargetType>((StatisticsTargetType.Column.ToString() + "s").ToUpper(), StatisticsTargetType.Column),
				new KeyValue<string, StatisticsTargetType>(StatisticsTargetType.Index.ToString().ToUpper(), StatisticsTargetType.Index),
			};

		[NotPersistent]
		static private readonly NamedKeyValueList updateTargetTypeList = new NamedKeyValueList()
		{
			{ResMng.GetString("csAllExistingStatistics"), StatisticsTargetType.All},
			{ResMng.GetString("csColumnStatisticsOnly"), StatisticsTargetType.Column},
			{ResMng.GetString("csIndexStatisticsOnly"), StatisticsTargetType.Index}
		};

		[NotPersistent]
		static private readonly NamedKeyValueList updateStat = new NamedKeyValueList()
		{
			{ResMng.GetString("updateStatFullScan"), true}, {ResMng.GetString("updateStatSampleBy"), false}
		};

		private int updateSampleValue = 50;
		private TypeStatisticsScan updateScanType = TypeStatisticsScan.Percent;
		private StatisticsTargetType updateType;

		#region System overrided methods
		internal override void SetScript(string key, ScriptParser parser)
		{
			this.BeginInit();
			try
			{
				base.SetScript(key, parser);

				// Old-style tasks without ExtendEngine ignore these arguments and keep their
				// current scan type and target.
				if (this.CanChangeStatisticsScan)
				{
					string value_ = (parser.ReadString("-UpdStatsScan") ?? string.Empty).Trim().ToUpper();
					// An empty or absent argument leaves the current value unchanged; otherwise
					// the token is trimmed and upper-cased before lookup, so " rows " becomes
					// "ROWS" and maps to Rows.
					if (!string.IsNullOrEmpty(value_)) this.UpdateScanType = statsScan.Value(value_);
					value_ = (parser.ReadString("-UpdStatsTarget") ?? string.Empty).Trim().ToUpper();
					if (!string.IsNullOrEmpty(value_)) this.UpdateType = statsTarget.Value(value_);
				}

				// Read after the scan type so the setter clamps against the final type. For
				// example, a sample of 500 becomes 99 under Percent but stays 500 under Rows.
				this.UpdateSampleValue = parser.ReadInteger(key);
			}
			finally
			{
				this.EndInit();
			}
		}

		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			sb.AppendFormat("{0} {1} ", "-UpdOptiStats", this.UpdateSampleValue);

			if (this.CanChangeStatisticsScan)
			{
				string value_ = this.UpdateType.ToString();
				// Pluralized to "Columns" so the written token matches the statsTarget keys when
				// read back.
				if (this.UpdateType == StatisticsTargetType.Column) value_ += "s";
				sb.AppendFormat("{0} {1} ", "-UpdStatsTarget", value_);
				sb.AppendFormat("{0} {1} ", "-UpdStatsScan", this.UpdateScanType);
			}
		}

		protected override void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
		{
			base.GenerateStepBatchCommands(sql, step, database, table);

			StringBuilder additionalSql = new StringBuilder();

			// For example, a sample of 50 with Percent gives "SAMPLE 50 PERCENT". Any type other
			// than Percent in this clause produces ROWS.
			string updateScanTypeString = string.Format("SAMPLE {0} {1}", this.UpdateSampleValue,
				this.UpdateScanType == TypeStatisticsScan.Percent ? "PERCENT" : "ROWS");
			// FullScan replaces the sample clause entirely. For example, the full statement
			// becomes the quoted owner and table followed by "WITH SAMPLE 50 PERCENT, ALL" and
			// then GO.
			additionalSql.AppendFormat("UPDATE STATISTICS {0}.{1} WITH {2}",
				ScriptConsts.QuoteName(table.Owner),
				ScriptConsts.QuoteName(table.Name),
				this.UpdateScanType == TypeStatisticsScan.FullScan ? "FULLSCAN" : updateScanTypeString);

			// The target suffix and the GO terminator are appended only inside these three cases.
			switch (this.UpdateType)
			{
				case StatisticsTargetType.All:
					additionalSql.Append(", ALL\nGO\n");
					break;
				case StatisticsTargetType.Column:
					additionalSql.Append(", COLUMNS\nGO\n");
					break;
				case StatisticsTargetType.Index:
					additionalSql.Append(", INDEX\nGO\n");
					break;
			}
			sql.Append(additionalSql.ToString());
		}
		#endregion

		#region IXmlObjectData Members

		[DescriptionTask("SampleByDesc", true)]
		[OrderXmlAttribute(102)]
		[DtsObjectData(520, "UpdateSampleValue")]
		[DefaultValue(50)]
		[Bindable(true)]
		public int UpdateSampleValue
		{
			get { return this.updateSampleValue; }
			set
			{
				// The lower bound of 1 always applies; the upper bound of 99 applies only to
				// Percent, and other types are otherwise unbounded.
				if (value < 1) value = 1;
				if (this.UpdateScanType == TypeStatisticsScan.Percent && value > 99) value = 99;
				if (this.updateSampleValue != value)
				{
					this.updateSampleValue = value;
					this.OnPropertyChanged();
				}
			}
		}

		[DescriptionTask("ScanTypeDesc")]
		[OrderXmlAttribute(101)]
		[DtsObjectData(510, "UpdateScanType")]
		[DefaultValue(TypeStatisticsScan.Percent)]
		[Bindable(true)]
		public TypeStatisticsScan UpdateScanType
		{
			get { return updateScanType; }
			set
			{
				// Default and Resample are never stored; they are replaced by Rows.
				if (value == TypeStatisticsScan.Default || value == TypeStatisticsScan.Resample)
					value = TypeStatisticsScan.Rows;

				if (this.updateScanType != value)
				{
					this.updateScanType = value;
					this.OnPropertyChanged();
					// Re-assigns the current sample through its setter so the bound for the new
					// type applies. For example, switching from Rows with 500 to Percent leaves
					// 99.
					this.UpdateSampleValue = updateSampleValue;
				}
			}
		}

		[DescriptionTask(10, "UpdateDesc")]
		[OrderXmlAttribute(100)]
		[DtsObjectData(500, "UpdateStatisticsType")]
		[DefaultValue(StatisticsTargetType.All)]
		[Bindable(true)]
		public StatisticsTargetType UpdateType
		{
			get { return updateType; }
			set
			{
				if (this.updateType != value)
				{
					this.updateType = value;
					this.OnPropertyChanged();
				}
			}
		}
		#endregion

		#region Lists

		[XmlIgnore]
		[Browsable(false)]
		public int MaxUpdateSampleValue
		{
			// Mirrors the clamp in the UpdateSampleValue setter so the UI can offer the same
			// limit.
			get { return UpdateScanType != TypeStatisticsScan.Percent ? Int32.MaxValue : 99; }
		}

		[XmlIgnore]
		[Browsable(false)]
		public bool IsFullStatisticsScan
		{
			get { return this.UpdateScanType == TypeStatisticsScan.FullScan; }
			// Clearing full scan selects Percent, not whichever sample type was used before.
			set { this.UpdateScanType = (value ? TypeStatisticsScan.FullScan : TypeStatisticsScan.Percent); }
		}

		[XmlIgnore]
		[Browsable(false)]
		public bool IsSampleBy
		{
			get { return !(this.UpdateScanType == TypeStatisticsScan.FullScan); }
		}

		[XmlIgnore]
		[Browsable(false)]
		public IList UpdateScanList
		{
			get
			{
				// Percent is always offered, and Rows only when the scan can be changed. FullScan
				// is not listed; it is chosen through IsFullStatisticsScan.
				NamedKeyValueList updateScanList = new NamedKeyValueList();
				if (this.CanChangeStatisticsScan)
				{
					updateScanList.Add(ResMng.GetString("Rows"), TypeStatisticsScan.Rows);
				}
				updateScanList.Add(ResMng.GetString("Percent"), TypeStatisticsScan.Percent);
				return updateScanList.ToBindingList();
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public IList UpdateTargetTypeList
		{
			get { return updateTargetTypeList.ToBindingList(); }
		}

		[XmlIgnore]
		[Browsable(false)]
		public IList UpdateStatsList
		{
			get { return updateStat.ToBindingList(); }
		}

		[XmlIgnore]
		[Browsable(false)]
		public bool CanChangeTargetType
		{
			get { return !CreateOldStyle || this.ExtendEngine; }
		}

		[XmlIgnore]
		[Browsable(false)]
		public bool CanChangeStatisticsScan
		{
			// Uses the same condition as CanChangeTargetType.
			get { return this.CanChangeTargetType; }
		}

		#endregion
	}
}
