namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;

    /// <summary>
    /// Date helpers shared by the schedule and its parts.
    /// </summary>
    public static class ScheduleUtil
    {
        /// <summary>
        /// The last date SQL Agent accepts (active_end_date 99991231); as an end date it means
        /// "no end date".
        /// </summary>
        public static readonly DateTime ActiveEndLastDate = new DateTime(9999, 12, 31);

        /// <summary>
        /// Drops the time of day, leaving midnight of the same date.
        /// </summary>
        public static DateTime RoundDate(DateTime date)
        {
            return date.Date;
        }
    }
}
