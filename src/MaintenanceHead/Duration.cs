/*
 * Stores the start date and optional end date of a schedule as a change-notifying Element and
 * formats them into a localized sentence. NoEndDate decides whether ActiveEndDate appears in the
 * text. The end value stays stored either way, so clearing NoEndDate later brings back the last
 * end date that was set.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;

    using Quest.MaintenancePlan.PL.Core;
    using Quest.MaintenancePlan.PL.ResManager;

    /// <summary>
    /// The dates between which a recurring schedule is used.
    /// </summary>
    [Serializable]
    public class Duration : Element
    {
        private DateTime activeStartDate = ScheduleUtil.RoundDate(DateTime.Now);
        /// <summary>
        /// Defaults to the same rounded current time as the start, so turning off NoEndDate without
        /// setting an end gives a range that starts and ends on the same date.
        /// </summary>
        private DateTime activeEndDate = ScheduleUtil.RoundDate(DateTime.Now);
        private bool noEndDate = true;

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
        /// Used only when NoEndDate is false.
        /// </summary>
        public DateTime ActiveEndDate
        {
            get { return this.activeEndDate; }
            set
            {
                if (value != this.activeEndDate)
                {
                    this.activeEndDate = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool NoEndDate
        {
            get { return this.noEndDate; }
            set
            {
                if (value != this.noEndDate)
                {
                    this.noEndDate = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// DurationDescAt: {0} the start date (no end date); DurationDescEvery: {0} the start date,
        /// {1} the end date.
        /// </summary>
        public override string ToString()
        {
            // Only the date parts are formatted, so any time of day stored in these values does
            // not appear in the text.
            return this.noEndDate ?
                string.Format(ResMng.GetString("DurationDescAt"), this.activeStartDate.ToShortDateString()) :
                string.Format(ResMng.GetString("DurationDescEvery"), this.activeStartDate.ToShortDateString(), this.activeEndDate.ToShortDateString());
        }
    }
}
