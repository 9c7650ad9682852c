namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;
    using System.Collections.Generic;

    using Quest.MaintenancePlan.Interfaces.Enumerations;
    using Quest.MaintenancePlan.PL.ResManager;
    using Quest.MaintenancePlan.PL.Utils;
    using Quest.MaintenancePlan.PL.Utils.Objects;

    /// <summary>
    /// A schedule that recurs every so many weeks (freq_recurrence_factor) on the selected days
    /// (freq_interval, the DaysOfWeek flags).
    /// </summary>
    [Serializable]
    public class FrequencyOccursWeekly : DaysOfWeekSelector
    {
        private int recursEvery = 1;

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

        /// <summary>
        /// FrequencyOccursWeeklyDesc: {0} the number of weeks; FrequencyOccursWeeklyDescOn: {0} the
        /// days, Monday first, joined by ", ". No day selected leaves the second part out.
        /// </summary>
        public override string ToString()
        {
            string text = string.Format(ResMng.GetString("FrequencyOccursWeeklyDesc"), this.recursEvery);

            List<string> days = new List<string>();
            foreach (NamedDescription<DaysOfWeek> day in this.KeyOfWeek)
            {
                if ((this.DaysOfWeek & day.Value) != 0)
                {
                    days.Add((string)this.DaysOfWeekHash[day.Name]);
                }
            }

            if (days.Count > 0)
            {
                text += string.Format(ResMng.GetString("FrequencyOccursWeeklyDescOn"), string.Join(", ", days.ToArray()));
            }

            return text;
        }
    }
}
