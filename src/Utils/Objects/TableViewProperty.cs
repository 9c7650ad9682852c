/*
 * Abstract base for table and view rows read from a database catalog, mapping the shared columns
 * to bindable properties and showing each object as Schema then Name. Its children are
 * IndexProperty rows: GetChildElementList reaches the connection through the parent chain and runs
 * the index query for this object.
 */
using System;
using System.ComponentModel;

using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	/// <summary>
	/// Catching the returned parameters
	/// for each table.
	/// </summary>
	public abstract class TableViewProperty : SqlElementCollection
	{
		/// <summary>
		/// The TableProperty queries always return 0 for this column.
		/// </summary>
		[DataField("type")]
		[Bindable(true)]
		public ObjectSelectionType ObjectType
		{
			get;
			internal set;
		}

		[DataField("Name")]
		[Bindable(true)]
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

		[DataField("AnsiNullsStatus")]
		[Bindable(true)]
		public bool AnsiNullsStatus
		{
			get;
			internal set;
		}

		[DataField("CreateDate")]
		[Bindable(true)]
		public DateTime CreateDate
		{
			get;
			internal set;
		}

		[DataField("Owner")]
		[Bindable(true)]
		public string Owner
		{
			get;
			internal set;
		}

		[DataField("IsSchemaOwned")]
		[Bindable(true)]
		public bool IsSchemaOwned
		{
			get;
			internal set;
		}

		[DataField("Schema")]
		[Bindable(true)]
		public string Schema
		{
			get;
			internal set;
		}

		[DataField("IsSystemObject")]
		[Bindable(true)]
		public bool IsSystemObject
		{
			get;
			internal set;
		}

		[DataField("HasAfterTrigger")]
		[Bindable(true)]
		public bool HasAfterTrigger
		{
			get;
			internal set;
		}

		[DataField("HasDeleteTrigger")]
		[Bindable(true)]
		public bool HasDeleteTrigger
		{
			get;
			internal set;
		}

		[DataField("HasIndex")]
		[Bindable(true)]
		public bool HasIndex
		{
			get;
			internal set;
		}

		[DataField("HasInsertTrigger")]
		[Bindable(true)]
		public bool HasInsertTrigger
		{
			get;
			internal set;
		}

		[DataField("HasInsteadOfTrigger")]
		[Bindable(true)]
		public bool HasInsteadOfTrigger
		{
			get;
			internal set;
		}

		[DataField("HasUpdateTrigger")]
		[Bindable(true)]
		public bool HasUpdateTrigger
		{
			get;
			internal set;
		}

		[DataField("ID")]
		[Bindable(true)]
		public override string ID
		{
			get
			{
				return base.ID;
			}
			set
			{
				base.ID = value;
			}
		}

		[DataField("IsIndexable")]
		[Bindable(true)]
		public bool IsIndexable
		{
			get;
			internal set;
		}

		[DataField("QuotedIdentifierStatus")]
		[Bindable(true)]
		public bool QuotedIdentifierStatus
		{
			get;
			internal set;
		}

		/// <summary>
		/// Joins Schema and Name with the {0}.{1} template, so dbo and Orders give dbo.Orders.
		/// </summary>
		public override string ToString()
		{
			return Interfaces.Utils.ScriptConsts.Format("{0}.{1}", Schema, Name);
		}

		protected override object GetChildElementList()
		{
			// Requires this object to sit under a DatabaseDescription whose parent is a
			// CoreConnection; otherwise these casts throw InvalidCastException.
			DatabaseDescription des = (DatabaseDescription)this.Parent;
			CoreConnection cc = (CoreConnection)des.Parent;
			QueryHelper helper = (QueryHelper)cc.QueryHelper;

			// Passes the quoted database name and the quoted table and schema names, followed by
			// an object type code and catalog view chosen by ObjectType: View gives V and
			// sys.all_views, and every other value gives U and sys.tables.
			return helper.ExecuteList<IndexProperty>( Interfaces.Utils.ScriptConsts.QuoteName(des.Name),
				Interfaces.Utils.ScriptConsts.SingleQuotedStr(Name),
				Interfaces.Utils.ScriptConsts.SingleQuotedStr(Schema),
				ObjectType == ObjectSelectionType.View ? "V" : "U",
                ObjectType == ObjectSelectionType.View ? "sys.all_views" : "sys.tables");
		}

		/// <summary>
		/// Hands IndexProperty to the base collection, the same type GetChildElementList reads.
		/// </summary>
		protected TableViewProperty()
			: base(typeof(IndexProperty)) {
		}

		protected override bool UseElementName {
			get {
				return true;
			}
		}
	}
}
