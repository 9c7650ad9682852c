/*
 * Builds an index-reorganize step that emits, for each selected database and table, one reorganize
 * command per allowed index, each ending in GO. Database and table selection are both enabled.
 * CompactLargeObjects is passed to every index's Reorganize call. Its getter gives false whenever
 * CanChangeLargeObjects is false: old-style creation is on, there is no connection, or the server
 * major version is 8 or lower. In scripts the task appears only as the "-ReorgIDX" key, and
 * SetScript parses nothing beyond what the base reads.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Queries;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
#endregion
namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	[Serializable]
	[ClassDescriptionRes("DefragmentIndexTaskDesc")]
	[ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ReorganizeIndexCtrl")]
	[ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.ReorganizeIndexEditUI")]
	[BitmapRes("DefragmentIndexTaskIco", false)]
	[BitmapRes("DefragmentIndexTaskImg", true)]
	[ScriptTask("-ReorgIDX")]
	[VersionTask(new[] { 9, 10, 11 }, "5.1.0.0")]
	[DatabaseMaintenanceClass(SpecificCreate.Native, "Microsoft.SqlServer.Management.DatabaseMaintenance.DbMaintenanceDefragmentIndexTask")]
	[DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, "Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedDefragmentIndexTask")]
	public class DefragmentIndexTask : ExtendedLiteSpeedTask
	{
		// Stores the user's choice; the value actually used is gated by CanChangeLargeObjects.
		private bool compactLargeObjects = true;
		internal override void SetScript(string key, ScriptParser parser)
		{
			BeginInit();
			try
			{
				base.SetScript(key, parser);
			}
			finally
			{
				EndInit();
			}
		}
		internal override void GetScript(StringBuilder sb)
		{
			base.GetScript(sb);
			
			sb.AppendFormat("{0} ", "-ReorgIDX");
		}
		protected override void GenerateStepBatchCommands(StringBuilder sql, int step,
			DatabaseDescription database, TableViewProperty table)
		{
			CoreConnection conn = TaskConnection;
			// With no connection this step emits nothing at all, not even the base text.
			if (conn == null)
				return;
			System.Collections.Generic.IList<Element> items = table.AllowedItems;
			// The foreach casts each Element to IndexProperty, so an element of another type
			// throws InvalidCastException. With no allowed items, nothing is emitted.
			foreach (IndexProperty item in items)
			{
				// The base text is repeated before every index. Two indexes give: base, reorganize
				// 1, GO, base, reorganize 2, GO.
				base.GenerateStepBatchCommands(sql, step, database, table);
				item.Reorganize(sql, CompactLargeObjects, false);
				sql.Append("\nGO\n");
			}
			
		}
		protected override void OnAfterConstruction()
		{
			// Both flags are set before the base setup runs, so that setup sees them already in
			// place.
			TaskAllowesDatbaseSelection = true;
			TaskAllowesTableSelection = true;
			base.OnAfterConstruction();
		}
		#region Public Properties

		[Attributes.OrderXmlAttribute]
		[DtsObjectData(500, "CompactLargeObjects")]
		[DefaultValue(true)]
		[DescriptionTask("CompactLargeObjectsDesc")]
		[Bindable(true)]
		public bool CompactLargeObjects
		{
			get
			{
				// Example: the stored value is true, but the server major version is 8, so the
				// getter gives false.
				return CanChangeLargeObjects && compactLargeObjects;
			}
			set
			{
				// Compares the stored field rather than the gated getter, so a change made while
				// gated is still stored and still notifies.
				if (compactLargeObjects != value)
				{
					compactLargeObjects = value;
					OnPropertyChanged();
				}
			}
		}
		[DefaultValue(true)]
		[Bindable(false)]
		[Browsable(false)]
		public bool CanChangeLargeObjects
		{
			get
			{
				// With no connection (TaskConnection is null), this gives false.
				CoreConnection conn = TaskConnection;
				// Example: a connection to major version 9, with CreateOldStyle false, gives true.
				return !CreateOldStyle && conn != null && conn.ServerMajorVersion > 8;
			}
		}
		#endregion
	}
}
