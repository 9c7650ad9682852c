/*
 * Holds the within-day timing of a schedule as a change-notifying Element and turns it into a
 * localized sentence. OnceAt chooses between two groups of fields: the single time in
 * ActiveStartTimeOnceAt, or the repeating window made of RecursEvery, FreqSubDayTypes,
 * ActiveStartTimeOfDay and ActiveEndTimeOfDay. The group that is not chosen keeps its values, but
 * ToString ignores it. Each setter stores the value and calls OnPropertyChanged only when the
 * value differs from the current one, so assigning the same value twice sends one notification.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;

    using Quest.MaintenancePlan.Interfaces.Enumerations;
    using Quest.MaintenancePlan.PL.Core;
    using Quest.MaintenancePlan.PL.ResManager;

    /// <summary>
    /// When a recurring schedule runs within its day: once at ActiveStartTimeOnceAt, or every
    /// RecursEvery units (freq_subday_type, freq_subday_interval) between ActiveStartTimeOfDay and
    /// ActiveEndTimeOfDay. Only the time of day of these values is used.
    /// </summary>
    [Serializable]
    public class DailyFrequency : Element
    {
        /// <summary>
        /// True by default, so a new instance describes a single run rather than a repeating
        /// window.
        /// </summary>
        private bool onceAt = true;
        private DateTime activeStartTimeOnceAt = ScheduleUtil.RoundDate(DateTime.Now);
        private DateTime activeStartTimeOfDay = ScheduleUtil.RoundDate(DateTime.Now);
        /// <summary>
        /// Both ends of the window start from the same rounded current time, and the end adds 23
        /// hours 59 minutes 59 seconds to it; when the rounded time is midnight, the window spans
        /// the whole day.
        /// </summary>
        private DateTime activeEndTimeOfDay = ScheduleUtil.RoundDate(DateTime.Now).Add(new TimeSpan(23, 59, 59));
        /// <summary>
        /// Interval count for the repeating window; with the default Hour unit, 1 means every hour.
        /// Nothing here limits the range, so zero or negative values are stored as given.
        /// </summary>
        private int recursEvery = 1;
        private FreqSubDayTypes freqSubDayTypes = FreqSubDayTypes.Hour;

        public bool OnceAt
        {
            get { return this.onceAt; }
            set
            {
                // The equality check stops repeated assignments from raising change notifications;
                // every setter in this class uses the same pattern.
                if (value != this.onceAt)
                {
                    this.onceAt = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public DateTime ActiveStartTimeOnceAt
        {
            get { return this.activeStartTimeOnceAt; }
            set
            {
                if (value != this.activeStartTimeOnceAt)
                {
                    this.activeStartTimeOnceAt = value;
                    this.OnPropertyChanged();
                }
            }
        }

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

        public DateTime ActiveEndTimeOfDay
        {
            get { return this.activeEndTimeOfDay; }
            set
            {
                if (value != this.activeEndTimeOfDay)
                {
                    this.activeEndTimeOfDay = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public int RecursEvery
        {
            get { return this.recursEvery; }
            set
            {
                if (value != this.recursEvery)
                {
                    this.recursEvery = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public FreqSubDayTypes FreqSubDayTypes
        {
            get { return this.freqSubDayTypes; }
            set
            {
                if (value != this.freqSubDayTypes)
                {
                    this.freqSubDayTypes = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// DailyFrequencyDesc: {0} the time; DailyFrequencyDescEvery: {0} the interval, {1} the unit
        /// (FreqSubDayTypesListHours or FreqSubDayTypesListMinutes), {2} the start time, {3} the end
        /// time.
        /// </summary>
        public override string ToString()
        {
            if (this.onceAt)
            {
                return string.Format(ResMng.GetString("DailyFrequencyDesc"), this.activeStartTimeOnceAt.ToLongTimeString());
            }

            // Any unit other than Hour gets the minutes word; for example, RecursEvery 15 with a
            // minute unit fills {0} with 15 and {1} with the minutes label.
            string unit = this.freqSubDayTypes == FreqSubDayTypes.Hour ?
                ResMng.GetString("FreqSubDayTypesListHours") :
                ResMng.GetString("FreqSubDayTypesListMinutes");

            return string.Format(
                ResMng.GetString("DailyFrequencyDescEvery"),
                this.recursEvery,
                unit,
                this.activeStartTimeOfDay.ToLongTimeString(),
                this.activeEndTimeOfDay.ToLongTimeString());
        }
    }
}
