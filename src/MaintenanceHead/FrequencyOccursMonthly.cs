/*
 * Holds a monthly recurrence as a change-notifying Element with two alternative sets of fields,
 * chosen by OfDay. One set is a fixed day number with its month interval; the other is a relative
 * position and a day kind with a separate month interval. Keeping two interval fields lets each
 * form keep its own value when the user switches between them. ToString reads only the set that
 * OfDay selects and builds a localized sentence, looking up resource keys that are built from enum
 * names.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;

    using Quest.MaintenancePlan.Interfaces.Enumerations;
    using Quest.MaintenancePlan.PL.Core;
    using Quest.MaintenancePlan.PL.ResManager;

    /// <summary>
    /// A monthly schedule: with OfDay, on day Day every RecursEvery months (freq_type Monthly);
    /// otherwise on the FreqRelativeIntervals DaysOfMonth every TheRecursEvery months (freq_type
    /// MonthlyRelative), e.g. the last weekday.
    /// </summary>
    [Serializable]
    public class FrequencyOccursMonthly : Element
    {
        /// <summary>
        /// True by default, so a new instance uses the fixed-day form with day 1 every month.
        /// </summary>
        private bool ofDay = true;
        private int day = 1;
        private int recursEvery = 1;
        /// <summary>
        /// Interval for the relative form, kept apart from recursEvery, which the fixed-day form
        /// uses.
        /// </summary>
        private int theRecursEvery = 1;
        private FreqRelativeIntervals freqRelativeIntervals = FreqRelativeIntervals.First;
        /// <summary>
        /// Together with the default First, this describes the first Sunday of the month when OfDay
        /// is turned off.
        /// </summary>
        private DaysOfMonth daysOfMonth = DaysOfMonth.Sunday;

        public bool OfDay
        {
            get { return this.ofDay; }
            set
            {
                if (value != this.ofDay)
                {
                    this.ofDay = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public int Day
        {
            get { return this.day; }
            set
            {
                if (value != this.day)
                {
                    this.day = value;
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

        public int TheRecursEvery
        {
            get { return this.theRecursEvery; }
            set
            {
                if (value != this.theRecursEvery)
                {
                    this.theRecursEvery = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public FreqRelativeIntervals FreqRelativeIntervals
        {
            get { return this.freqRelativeIntervals; }
            set
            {
                if (value != this.freqRelativeIntervals)
                {
                    this.freqRelativeIntervals = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public DaysOfMonth DaysOfMonth
        {
            get { return this.daysOfMonth; }
            set
            {
                if (value != this.daysOfMonth)
                {
                    this.daysOfMonth = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// FrequencyOccursMonthlyDay: {0} the number of months, {1} the day;
        /// FrequencyOccursMonthlyThe: {0} the number of months, {1} the relative interval
        /// (FreqRelativeIntervalsFirst ... Last), {2} the day (a week day name, DaysOfWeekDay,
        /// DaysOfWeekWeekDays or DaysOfWeekWeekEnds).
        /// </summary>
        public override string ToString()
        {
            if (this.ofDay)
            {
                return string.Format(ResMng.GetString("FrequencyOccursMonthlyDay"), this.recursEvery, this.day);
            }

            // freq_interval of a relative monthly schedule: 1..7 Sunday..Saturday, 8 day,
            // 9 weekday, 10 weekend day.
            string dayName;
            // The enum's integer value is used rather than its name, because values 1 to 7 are
            // turned into DaysOfWeek flags below.
            int value = (int)this.daysOfMonth;
            switch (value)
            {
                case 8:
                    dayName = ResMng.GetString("DaysOfWeekDay");
                    break;
                case 9:
                    dayName = ResMng.GetString("DaysOfWeekWeekDays");
                    break;
                case 10:
                    dayName = ResMng.GetString("DaysOfWeekWeekEnds");
                    break;
                default:
                    // Values 1 to 7 become single bit flags: value 3 gives 1 << 2 = 4, and the
                    // resource key is DaysOfWeek followed by the name of the DaysOfWeek member
                    // whose value is 4.
                    dayName = ResMng.GetString("DaysOfWeek" + (DaysOfWeek)(1 << (value - 1)));
                    break;
            }

            // The relative position is looked up by enum name; for example, First gives the key
            // FreqRelativeIntervalsFirst. The interval comes from theRecursEvery, not from
            // recursEvery.
            return string.Format(
                ResMng.GetString("FrequencyOccursMonthlyThe"),
                this.theRecursEvery,
                ResMng.GetString("FreqRelativeIntervals" + this.freqRelativeIntervals),
                dayName);
        }
    }
}
