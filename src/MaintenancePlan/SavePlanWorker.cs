/*
 * Saves one maintenance plan and reports the outcome as a posted completion notice rather than
 * letting an exception escape.
 */
using System;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.Interfaces.Edit;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.ResManager;

namespace Quest.MaintenancePlan.PL.MaintenancePlan
{
    [ClassDescriptionRes("SavingMPDesc")]
    public class SavePlanWorker : Utils.NotifyWorker
    {
        [NonSerialized]
        [NotPersistent]
        private readonly CoreMaintenancePlan plan;

        public CoreMaintenancePlan Plan
        {
            get { return plan; }
        }

        public SavePlanWorker(CoreMaintenancePlan plan)
        {
            this.plan = plan;
        }

        protected override string GetCaption()
        {
            // The base caption is used as a format string, and its first placeholder receives the
            // plan name.
            return string.Format(base.GetCaption(), plan.Name);
        }

        protected override void DoExecute()
        {
            NotifyWorkCompleteArgs ev;
            // Any exception from the save is caught, so exactly one notice is posted either way:
            // Ok, or Failure carrying the exception.
            try
            {
                ((IPlanEdit)plan).Save();
                ev = new NotifyWorkCompleteArgs(GetCaption(), WorkCompleteResult.Ok, ResMng.GetString("SubplanRunSuccess"), null);
            }
            catch (Exception ex)
            {
                ev = new NotifyWorkCompleteArgs(GetCaption(), WorkCompleteResult.Failure, ResMng.GetString("SubplanRunFaiure"), ex);
            }
            Post(ev);
        }
    }
}
