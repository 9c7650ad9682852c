/*
 * Same behaviour as DescriptionResAttribute, with the default order of Int32.MaxValue; it adds no
 * logic of its own.
 */
using System;
namespace Quest.MaintenancePlan.PL.ResManager
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	internal class DescriptionResUIAttribute : DescriptionResAttribute
	{
		public DescriptionResUIAttribute(string description)
			: base(description)
		{
		}
	}
}
