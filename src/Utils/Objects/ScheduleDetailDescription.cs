/*
 * Serializable property bag for one schedule: identity, enabled flag, frequency settings, active
 * window, next run and job count, as plain auto-properties with no logic or checks. Every date and
 * time except Date_created is held as an int, so any conversion to DateTime happens outside this
 * class.
 */
using System;

using Quest.MaintenancePlan.PL.Utils;

namespace Quest.MaintenancePlan.PL.Utils.Objects {
    [Serializable]
    public class ScheduleDetailDescription {
        public int Schedule_id { get; set; }
        public string Schedule_name { get; set; }
        public bool Enabled { get; set; }
        public int Freq_type { get; set; }
        public int Freq_interval { get; set; }
        public int Freq_subday_type { get; set; }
        public int Freq_subday_interval { get; set; }
        public int Freq_relative_interval { get; set; }
        public int Freq_recurrence_factor { get; set; }
        public int Active_start_date { get; set; }
        public int Active_end_date { get; set; }
        public int Active_start_time { get; set; }
        public int Active_end_time { get; set; }
        public DateTime Date_created { get; set; }
        public string Schedule_description { get; set; }
        public int Next_run_date { get; set; }
        public int Next_run_time { get; set; }
        public Guid Schedule_uid { get; set; }
        public int Job_count { get; set; }
    }
}
