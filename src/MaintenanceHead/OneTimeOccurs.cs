namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;

    using Quest.MaintenancePlan.PL.Core;
    using Quest.MaintenancePlan.PL.ResManager;

    /// <summary>
    /// The date and time of a schedule that runs once.
    /// </summary>
    [Serializable]
    public class OneTimeOccurs : Element
    {
        private DateTime activeStartDate = ScheduleUtil.RoundDate(DateTime.Now);
        private DateTime activeStartTimeOfDay = ScheduleUtil.RoundDate(DateTime.Now);

        /// <summary>
        /// Only the date part is used.
        /// </summary>
        public DateTime ActiveStartDate
        {
            get { return this.activeStartDate; }
            set
            {
                if (value != this.activeStartDate)
                {
                    this.activeStartDate = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only the time of day is used.
        /// </summary>
        public DateTime ActiveStartTimeOfDay
        {
            get { return this.activeStartTimeOfDay; }
            set
            {
                if (value != this.activeStartTimeOfDay)
                {
                    this.activeStartTimeOfDay = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// OneTimeOccursDesc: {0} the date, {1} the time.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                ResMng.GetString("OneTimeOccursDesc"),
                this.activeStartDate.ToShortDateString(),
                this.activeStartTimeOfDay.ToLongTimeString());
        }
    }
}
