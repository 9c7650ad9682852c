using System;

namespace Quest.MaintenancePlan.Interfaces.Enumerations
{
    /// <summary>
    /// Days as SQL Agent schedules number them (freq_interval of a weekly schedule).
    /// </summary>
    [Flags]
    public enum DaysOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday
    }

    /// <summary>
    /// freq_interval of a relative monthly SQL Agent schedule.
    /// </summary>
    public enum DaysOfMonth
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 3,
        Wednesday = 4,
        Thursday = 5,
        Friday = 6,
        Saturday = 7,
        Day = 8,
        Weekday = 9,
        WeekendDay = 10
    }

    /// <summary>
    /// sp_add_jobschedule freq_type; the names equal CoreSchedule's ScheduleType and
    /// ScheduleSubType names, which are parsed into this type.
    /// </summary>
    public enum FreqTypes
    {
        OneTime = 1,
        Daily = 4,
        Weekly = 8,
        Monthly = 16,
        MonthlyRelative = 32,
        AutoStart = 64,
        OnIdle = 128
    }

    /// <summary>
    /// sp_add_jobschedule freq_subday_type.
    /// </summary>
    public enum FreqSubDayTypes
    {
        Undefined = 0,
        At = 1,
        Minute = 4,
        Hour = 8
    }

    /// <summary>
    /// sp_add_jobschedule freq_relative_interval.
    /// </summary>
    public enum FreqRelativeIntervals
    {
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Last = 16
    }

    /// <summary>
    /// Result a link between tasks waits for (numbered as the package's DTSExecResult);
    /// Failue is the legacy reader's spelling.
    /// </summary>
    public enum CompletionType
    {
        Success = 0,
        Failure = 1,
        Completion = 2,
        Failue = Failure
    }

    /// <summary>
    /// How a link is evaluated (numbered as the package's DTSPrecedenceEvalOp); Equals is the
    /// legacy reader's name for Constraint.
    /// </summary>
    public enum LinkConstraintType
    {
        Expression = 1,
        Constraint = 2,
        ExpressionAndConstraint = 3,
        ExpressionOrConstraint = 4,
        Equals = Constraint
    }

    /// <summary>
    /// Direction a link is drawn in.
    /// </summary>
    public enum LinkOrientation
    {
        Vertical = 0,
        Horizontal = 1
    }

    /// <summary>
    /// Severity of a log message.
    /// </summary>
    public enum EnumSeverity
    {
        Note = 0,
        Warning = 1,
        Error = 2,
        FALTAL = 3
    }
}
