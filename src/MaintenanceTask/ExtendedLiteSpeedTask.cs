/*
 * Narrows two inherited feature switches on version grounds. LiteSpeedEnabled and ExtendEngine
 * read true only when the base value is set and CanUseExtendSelectedFlags passes its version
 * check, which subclasses can override. VisibleLiteSpeed also requires that the task was not
 * created in old style.
 */
using System;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	[Serializable()]
	public class ExtendedLiteSpeedTask : CorePlanTask
	{
		#region constant

		/// <summary>
		/// Format string that takes three version parts; the fourth part is fixed at 0.
		/// </summary>
		[NotPersistent()]
		public const string oldAssemblyCreateClass = @", Quest.SqlServer.MaintenancePlanTasks, Version={0}.{1}.{2}.0, Culture=neutral, PublicKeyToken=c862883b2ae69822";

		#endregion

		#region method

		protected override bool CanUseExtendSelectedFlags()
		{
			return GreaterThanEquals(Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.Version520);
		}

		#endregion

		#region property

		[Attributes.OrderXmlAttribute(11)]
		public override bool LiteSpeedEnabled
		{
			get { return base.LiteSpeedEnabled && CanUseExtendSelectedFlags(); }
			set { base.LiteSpeedEnabled = value; }
		}

		public override bool ExtendEngine
		{
			get { return base.ExtendEngine && CanUseExtendSelectedFlags(); }
		}

		/// <summary>
		/// 是否可以显示LITE SPEED
		/// 即非老式样创建，版本大于等于6.0.0
		/// </summary>
		public virtual bool VisibleLiteSpeed
		{
			get
			{
				return !CreateOldStyle &&
					GreaterThanEquals(Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.Version600);
			}
		}

		#endregion
	}
}
