/*
 * Adds a value and an enabled flag to a named entry. The parameterless constructor gives an empty
 * name, a null value and enabled set to true.
 */
using System;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class NamedDescription : CoreNamedDescription
	{
		public NamedDescription()
			: this(string.Empty, null, true)
		{
		}
		public NamedDescription(string name, object value)
			: this(name, value, true)
		{
		}
		public NamedDescription(string name, object value, bool enabled)
			: base(name)
		{
			Value = value;
			Enabled = enabled;
		}

		public bool Enabled
		{
			get;
			set;
		}

		public virtual object Value
		{
			get;
			set;
		}

		/// <summary>
		/// Implementation IComparable
		/// </summary>
		public override int CompareTo(object obj)
		{
			// Orders by the base comparison first and breaks ties by Value when it is comparable.
			// Casting obj throws InvalidCastException if it is not a NamedDescription.
			int result = base.CompareTo(obj);

			if (result == 0 && Value is IComparable)
				result = ((IComparable)Value).CompareTo(((NamedDescription)(obj)).Value);

			return result;
		}
	}
}
