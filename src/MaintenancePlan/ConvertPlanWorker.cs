using System;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.MaintenancePlan
{
	/// <summary>
	/// Конвертер плана в LiteSpeed
	/// </summary>
	[ClassDescriptionRes("ConvertPlanDesc")]
	public class ConvertPlanWorker : NotifyWorker
	{
		/// <summary>
		/// План для конвертации
		/// </summary>
		[NonSerialized()]
		[NotPersistent()]
		private readonly CoreMaintenancePlan plan;

		/// <summary>
		/// Конструктор с планом для конвертации
		/// </summary>
		/// <param name="plan">план для конвертации</param>
		public ConvertPlanWorker(CoreMaintenancePlan plan)
		{
			this.plan = plan;
		}

		/// <summary>
		/// Возвращает конвертируемый план
		/// </summary>
		public CoreMaintenancePlan Plan
		{
			get { return plan; }
		}

		/// <summary>
		/// Формирование сообщния
		/// </summary>
		/// <returns>Сообщение</returns>
		protected override string GetCaption()
		{
			return string.Format(base.GetCaption(), plan.Name);
		}
		protected override void DoExecute()
		{
			NotifyWorkCompleteArgs res;
			try
			{
				// Any exception from the conversion is reported as a failure result instead of
				// escaping the worker.
				plan.ConvertToLiteSpeed(true);
				res = new NotifyWorkCompleteArgs(GetCaption(), WorkCompleteResult.Success,
					ResMng.GetString("SubplanRunSuccess"), null);
			}
			catch (Exception e)
			{
				res = new NotifyWorkCompleteArgs(GetCaption(), WorkCompleteResult.Failure,
					ResMng.GetString("SubplanRunFaiure"), e);
			}
			// Exactly one result is posted per run, success or failure.
			Post(res);
		}
	}
}
