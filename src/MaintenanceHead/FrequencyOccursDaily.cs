namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;

    using Quest.MaintenancePlan.PL.Core;
    using Quest.MaintenancePlan.PL.ResManager;

    /// <summary>
    /// A schedule that recurs every so many days (freq_interval).
    /// </summary>
    [Serializable]
    public class FrequencyOccursDaily : Element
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
        /// FrequencyOccursDailyDesc: {0} the number of days.
        /// </summary>
        public override string ToString()
        {
            return string.Format(ResMng.GetString("FrequencyOccursDailyDesc"), this.recursEvery);
        }
    }
}
