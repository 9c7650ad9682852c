/*
 * Named value record that is compared, matched and hashed by name, with case sensitivity chosen
 * through a StringComparison. The read subclass maps Name to a "name" column, and List passes its
 * query parameters through a connection's query helper.
 */
using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class CoreNamedDescription : IComparable
	{
		#region Constructor

		public CoreNamedDescription()
			: this(string.Empty)
		{
		}

		public CoreNamedDescription(string name)
		{
			// A null name is stored as empty, and comparison defaults to current culture, ignoring
			// case.
			Name = name ?? string.Empty;
			Comparison = StringComparison.CurrentCultureIgnoreCase;
		}

		#endregion

		#region Properties

		public virtual string Name { get; set; }
		protected StringComparison Comparison { get; set;}
		/// <summary>
		/// True for any of the three ignore-case comparisons. Setting it always picks a
		/// current-culture comparison.
		/// </summary>
		protected bool IgnoreCase
		{
			get
			{
				return Comparison == StringComparison.CurrentCultureIgnoreCase ||
					Comparison == StringComparison.InvariantCultureIgnoreCase ||
					Comparison == StringComparison.OrdinalIgnoreCase;
			}
			set
			{
				Comparison = value ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
			}
		}

		#endregion

		#region Methods

		public static IList<T> List<T>(CoreConnection connection, params object[] param)
		{
			return connection.QueryHelper.ExecuteList<T>(param);
		}

		#endregion

		#region Overriden Members

		public override string ToString()
		{
			return Name;
		}
		/// <summary>
		/// Hashes with the current-culture comparer that matches IgnoreCase.
		/// </summary>
		public override int GetHashCode()
		{
			return (IgnoreCase ? StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture).GetHashCode(Name);
		}

		public override bool Equals(object obj)
		{
			return CompareTo(obj) == 0;
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Any null or non-CoreNamedDescription object compares as 1, so Equals is false for it.
		/// Under the default comparison, "Backup" and "BACKUP" are equal.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			var other = obj as CoreNamedDescription;
			return other != null ? string.Compare(Name, other.Name, Comparison) : 1;
		}

		#endregion
	}

	#region CoreNamedReadDescription class

	/// <summary>
	/// Contain <see cref="DataFieldAttribute"/> critical info
	/// </summary>
	[Serializable]
	public class CoreNamedReadDescription : CoreNamedDescription
	{
		#region Constructors

		public CoreNamedReadDescription()
			: this(string.Empty)
		{
		}

		public CoreNamedReadDescription(string name) : base(name)
		{
		}

		#endregion

		/// <summary>
		/// Overridden only to map Name to the "name" column.
		/// </summary>
		[DataField("name")]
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

	}
	#endregion
}
