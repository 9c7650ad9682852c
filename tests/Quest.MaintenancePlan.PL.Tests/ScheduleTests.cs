/*
 * Tests how CoreSchedule turns its frequency settings into English text, and whether those
 * settings reach the server script on save and come back on load. The private Set helper fills
 * every schedule field the same way for each case. Its start date is always Start, and only the
 * end date varies. Expected times are built with T, so they use the same culture formatting as the
 * code under test. The second test saves a plan, reads the server log from a mark taken just
 * before Save, then loads the plan again and checks the schedule's parts.
 */
using System;
using Quest.MaintenancePlan.Interfaces.Edit;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    /// <summary>
    /// The xUnit collection shares one StandIn fixture with ServerTests, so both classes use the
    /// same server and log.
    /// </summary>
    [Collection("StandIn")]
    public class ScheduleTests
    {
        /// <summary>
        /// Start and End are fixed so that the expected text and the script dates never depend on
        /// today's date.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 1, 1);
        private static readonly DateTime End = new DateTime(2024, 12, 31);
        private readonly StandIn standIn;

        public ScheduleTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Sets a schedule in the Agent's terms, as the template builder does.
        /// </summary>
        private static void Set(CoreSchedule schedule, FreqTypes type, int interval, int factor, FreqSubDayTypes subDayType, int subDayInterval,
            FreqRelativeIntervals relative, TimeSpan startTime, TimeSpan endTime, DateTime endDate)
        {
            schedule.FrequencyTypes = type;
            schedule.FrequencySubDayTypes = subDayType;
            schedule.FrequencyRelativeIntervals = relative;
            schedule.FrequencyRecurrenceFactor = factor;
            schedule.FrequencyInterval = interval;
            schedule.FrequencySubDayInterval = subDayInterval;
            schedule.ActiveStartDate = Start;
            schedule.ActiveEndDate = endDate;
            schedule.ActiveStartTimeOfDay = startTime;
            schedule.ActiveEndTimeOfDay = endTime;
            schedule.IsEnabled = true;
        }

        /// <summary>
        /// The date part is ignored, and only the current culture's long time text of hours:minutes
        /// is used.
        /// </summary>
        private static string T(int hours, int minutes = 0)
        {
            return new DateTime(2024, 1, 1, hours, minutes, 0).ToLongTimeString();
        }

        [Fact]
        public void DescribesSchedulesInWords()
        {
            var schedule = new CoreSchedule();
            // End time 23:59:59 goes with At or one-time cases, where the text names only the
            // start time.
            var day = new TimeSpan(23, 59, 59);
            Assert.Equal("Not scheduled", schedule.ToString());

            // A one-time schedule with ScheduleUtil.ActiveEndLastDate gives no "Schedule will be
            // used" clause, while the daily case below with the same end date gives "starting on".
            Set(schedule, FreqTypes.OneTime, 0, 0, 0, 0, 0, new TimeSpan(1, 30, 0), day, ScheduleUtil.ActiveEndLastDate);
            Assert.Equal("Occurs on " + Start.ToShortDateString() + " at " + T(1, 30) + ".", schedule.ToString());

            Set(schedule, FreqTypes.Daily, 2, 0, FreqSubDayTypes.At, 0, 0, new TimeSpan(1, 30, 0), day, ScheduleUtil.ActiveEndLastDate);
            Assert.Equal("Occurs every 2 day(s) at " + T(1, 30) + ". Schedule will be used starting on " + Start.ToShortDateString() + ".",
                schedule.ToString());

            // The interval carries the days as flags, and the text lists Monday before Friday
            // however the flags are ORed. A real end date (End) switches the tail to "between …
            // and …".
            Set(schedule, FreqTypes.Weekly, (int)(DaysOfWeek.Friday | DaysOfWeek.Monday), 2, FreqSubDayTypes.Minute, 30, 0,
                new TimeSpan(8, 0, 0), new TimeSpan(18, 0, 0), End);
            Assert.Equal("Occurs every 2 week(s) on Monday, Friday every 30 minute(s) between " + T(8) + " and " + T(18) +
                ". Schedule will be used between " + Start.ToShortDateString() + " and " + End.ToShortDateString() + ".", schedule.ToString());

            Set(schedule, FreqTypes.Monthly, 15, 3, FreqSubDayTypes.At, 0, 0, new TimeSpan(22, 0, 0), day, ScheduleUtil.ActiveEndLastDate);
            // Only the prefix is asserted for monthly cases, so the trailing active-date clause is
            // not pinned here.
            Assert.StartsWith("Occurs every 3 month(s) on day 15 of that month at " + T(22) + ".", schedule.ToString());

            Set(schedule, FreqTypes.MonthlyRelative, (int)DaysOfMonth.Weekday, 2, FreqSubDayTypes.Hour, 4, FreqRelativeIntervals.Last,
                new TimeSpan(1, 0, 0), new TimeSpan(21, 0, 0), End);
            Assert.StartsWith("Occurs every 2 month(s) on the last weekday of that month every 4 hour(s) between " + T(1) + " and " + T(21) + ".",
                schedule.ToString());

            // Setting Monthly again right after MonthlyRelative checks that the type and text
            // switch back and that the relative settings do not leak into them.
            Set(schedule, FreqTypes.Monthly, 15, 3, FreqSubDayTypes.At, 0, 0, new TimeSpan(22, 0, 0), day, ScheduleUtil.ActiveEndLastDate);
            Assert.Equal(FreqTypes.Monthly, schedule.FrequencyTypes);
            Assert.StartsWith("Occurs every 3 month(s) on day 15 of that month at " + T(22) + ".", schedule.ToString());
        }

        [Fact]
        public void ASchedulesSettingsSurviveItsAgentScriptAndReadBack()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "JC schedule plan";
                var subplan = (CoreMaintenanceSubplan)plan.MakeNew();
                subplan.Name = "Monthly";
                Set(subplan.Schedule, FreqTypes.MonthlyRelative, (int)DaysOfMonth.Weekday, 2, FreqSubDayTypes.Hour, 4, FreqRelativeIntervals.Last,
                    new TimeSpan(1, 0, 0), new TimeSpan(21, 0, 0), End);
                // Taking the log length before Save means the Substring below holds only what Save
                // sent.
                var mark = standIn.Log().Length;
                ((IPlanEdit)plan).Save();
                // Worked values: the name joins the plan and subplan names with a dot. Start
                // 2024-01-01 becomes 20240101, a start time of 01:00 becomes 10000 (HHMMSS with
                // the leading zero dropped), and 21:00 becomes 210000. Factor 2 and sub-day
                // interval 4 pass through unchanged.
                Assert.Contains(" @name = N'JC schedule plan.Monthly',\n @enabled = 1,\n @freq_type = 32,\n @freq_interval = 9,\n @freq_subday_type = 8,\n @freq_subday_interval = 4,\n" +
                    " @freq_relative_interval = 16,\n @freq_recurrence_factor = 2,\n @active_start_date = 20240101,\n @active_start_time = 10000,\n" +
                    " @active_end_date = 20241231,\n @active_end_time = 210000\n", standIn.Log().Substring(mark));

                // The stand-in hands the schedule back from sp_help_jobschedule as the Agent keeps it.
                var loaded = (CoreMaintenancePlan)server.LoadPlan(new MaintenanceDescription(new Guid(plan.ID), plan.Name, plan.Owner,
                    plan.CreateDate, 10, false, DateTime.MinValue, RunResult.Unknown, server));
                // The loaded plan's first allowed item is the single subplan saved above.
                var schedule = ((CoreMaintenanceSubplan)loaded.AllowedItems[0]).Schedule;
                Assert.Equal("4711", schedule.ID);
                Assert.Equal(subplan.Schedule.Description, schedule.Description);
                Assert.Equal(FreqRelativeIntervals.Last, schedule.Monthly.FreqRelativeIntervals);
                Assert.Equal(DaysOfMonth.Weekday, schedule.Monthly.DaysOfMonth);
                // Recurrence factor 2 from Set reads back as TheRecursEvery, and sub-day interval
                // 4 reads back as DailyFrequency.RecursEvery.
                Assert.Equal(2, schedule.Monthly.TheRecursEvery);
                Assert.Equal(4, schedule.DailyFrequency.RecursEvery);
                Assert.Equal(End, schedule.Duration.ActiveEndDate);
            }
        }
    }
}
