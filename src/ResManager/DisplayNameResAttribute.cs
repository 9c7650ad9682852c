/*
 * Display-name counterpart of DescriptionResAttribute. The name is a resource key translated
 * through ResMng on first read and kept as is when no translation is found. Instances sort by
 * order, then by translated name.
 */
using System;
using System.ComponentModel;
namespace Quest.MaintenancePlan.PL.ResManager
{
	using Attributes;
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	internal class DisplayNameResAttribute : DisplayNameAttribute, IOrder, IComparable
	{
		private readonly int order = Int32.MaxValue;
		public DisplayNameResAttribute(string displayName) : this(Int32.MaxValue, displayName)
		{
		}

		public DisplayNameResAttribute(int order, string displayName)
			: base(displayName ?? string.Empty)
		{
			this.order = order;
		}

		private bool chenged = false;
		public override string DisplayName
		{
			get
			{
				// The first read swaps in the translation once, and later reads return the stored
				// value.
				if (!chenged)
				{
					chenged = true;
					string ret = ResMng.GetString(base.DisplayName);
					if (ret != null) this.DisplayNameValue = ret;
				}
				return base.DisplayName;
			}
		}

		#region IOrder Members
		public int Order { get { return this.order; } }
		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			DisplayNameResAttribute second = obj as DisplayNameResAttribute;
			// Null, or any object that is not a DisplayNameResAttribute, compares as smaller than
			// this instance.
			if (second == null) return 1;

			int ret = this.order.CompareTo(second.order);
			if (ret == 0) ret = string.Compare(this.DisplayName, second.DisplayName);

			return ret;
		}
		#endregion
	}
}
