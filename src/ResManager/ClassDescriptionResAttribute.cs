/*
 * Class-only, single-use variant of DescriptionResAttribute that passes its resource key straight
 * to the base.
 */
using System;
namespace Quest.MaintenancePlan.PL.ResManager
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	internal class ClassDescriptionResAttribute : DescriptionResAttribute
	{
		public ClassDescriptionResAttribute(string description) : base(description)
		{
		}
	}
}
