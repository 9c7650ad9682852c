/*
 * Description attribute whose text is a resource key, translated through ResMng on first read,
 * plus an order used for sorting. Comparison goes by order, then by translated description, and
 * Equals relies on that comparison.
 */
using System;
using System.ComponentModel;
namespace Quest.MaintenancePlan.PL.ResManager
{
	using Attributes;
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	internal class DescriptionResAttribute : DescriptionAttribute, IOrder, IComparable
	{
		private readonly int order = Int32.MaxValue;
		public DescriptionResAttribute(string description) : this(Int32.MaxValue, description)
		{
		}

		public DescriptionResAttribute(int order, string description)
			: base(description ?? string.Empty)
		{
			this.order = order;
		}

		private bool chenged = false;
		public override string Description
		{
			get
			{
				// Translation runs only once. If ResMng returns null, the key itself remains as
				// the description.
				if (!chenged)
				{
					chenged = true;
					string ret = ResMng.GetString(base.Description);
					if (ret != null) this.DescriptionValue = ret;
				}
				return base.Description;
			}
		}

		#region IOrder Members
		public int Order { get { return this.order; } }
		#endregion

		#region IComparable Members

		public virtual int CompareTo(object obj)
		{
			DescriptionResAttribute second = obj as DescriptionResAttribute;
			// Null, or any object that is not a DescriptionResAttribute, compares as smaller than
			// this instance.
			if (second == null) return 1;

			int ret = this.order.CompareTo(second.order);
			if (ret == 0) ret = string.Compare(this.Description, second.Description);

			return ret;
		}
		#endregion

		public override bool Equals(object obj)
		{
			// Two instances are equal when both their order and their translated description
			// match.
			return this.CompareTo(obj) == 0;
		}
	}
}
