/*
 * Models one job schedule of a maintenance subplan and translates between two shapes of it. One
 * shape is six editable parts (one-time, daily, weekly, monthly, time-of-day frequency and
 * duration), chosen by a schedule type and a sub type. The other is the flat freq_* and active_*
 * values used by the msdb job schedule procedures. Each flat property reads from and writes into
 * whichever part the current type and sub type select, so the type must be set before the other
 * values. OnRead builds an sp_help_jobschedule query, FromDescription applies one returned row,
 * and GenerateScript and GenerateDeleteScript append the T-SQL that adds, updates or deletes the
 * schedule.
 */
namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Text;
    using System.Xml.Serialization;

    using Quest.MaintenancePlan.Interfaces.Enumerations;
    using Quest.MaintenancePlan.Interfaces.Utils;
    using Quest.MaintenancePlan.PL.Attributes;
    using Quest.MaintenancePlan.PL.Core;
    using Quest.MaintenancePlan.PL.ResManager;
    using Quest.MaintenancePlan.PL.Utils;
    using Quest.MaintenancePlan.PL.Utils.Objects;

    /// <summary> Schedule for task
    /// </summary>
    [Serializable]
    [ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.ScheduleCtrl")]
    [ClassDescriptionRes("ScheduleDesc")]
    [ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.ScheduleEditUI")]
    public class CoreSchedule : ElementNamed
    {
        /// <summary>
        /// The six parts are readonly and created with the schedule, so they are never null and
        /// never replaced. All of them stay in memory whatever the type is. Only the ones selected
        /// by scheduleTypeValue and scheduleSubTypeValue are read by the flat properties, and the
        /// others keep their last values.
        /// </summary>
        private readonly OneTimeOccurs oneTime = new OneTimeOccurs();
        private readonly FrequencyOccursDaily daily = new FrequencyOccursDaily();
        private readonly FrequencyOccursWeekly weekly = new FrequencyOccursWeekly();
        private readonly FrequencyOccursMonthly monthly = new FrequencyOccursMonthly();
        /// <summary>
        /// Holds the time-of-day settings shared by every recurring sub type: a single "once at"
        /// time, or a repeat interval with start and end times.
        /// </summary>
        private readonly DailyFrequency dailyFrequency = new DailyFrequency();
        /// <summary>
        /// Holds the start date and the optional end date that the recurring type uses.
        /// ActiveStartDate also reads it for any type value not named in its switch.
        /// </summary>
        private readonly Duration duration = new Duration();

        /// <summary>
        /// A new schedule starts disabled, recurring and weekly, because these three fields hold
        /// their initial values until a setter or FromDescription changes them.
        /// </summary>
        private bool isEnabled;
        private ScheduleType scheduleTypeValue = ScheduleType.Recursing;
        private ScheduleSubType scheduleSubTypeValue = ScheduleSubType.Weekly;

        /// <summary>
        /// The flat FreqTypes value is mapped to and from this enum by member name, not by number.
        /// Every name here other than Recursing must therefore also exist in FreqTypes.
        /// </summary>
        public enum ScheduleType
        {
            AutoStart = 64,
            OnIdle = 128,
            Recursing = 127,
            OneTime = 1,
        }

        /// <summary>
        /// These names are parsed from and into FreqTypes names as well. Monthly stands for both
        /// monthly kinds, and the relative kind is told apart by monthly.OfDay being false.
        /// </summary>
        public enum ScheduleSubType
        {
            Daily = 4,
            Weekly = 8,
            Monthly = 16,
        }

        /// <summary>
        /// The entry order matters: Description reads entries 0 and 1 by position, and
        /// ScheduleTypeIndex returns the positions 0 to 3 in this order. The resource strings are
        /// looked up once, when the type is first initialised, because the list is a static
        /// readonly field.
        /// </summary>
        private static readonly NamedKeyValueList scheduleTypeList = new NamedKeyValueList()
            {
                {
                    ResMng.GetString("FreqTypesAutoStart"),
                    ScheduleType.AutoStart
                },
                {
                    ResMng.GetString("FreqTypesOnIdle"),
                    ScheduleType.OnIdle
                },
                {
                    ResMng.GetString("FreqTypesRecurring"),
                    ScheduleType.Recursing
                },
                {
                    ResMng.GetString("FreqTypesOneTime"),
                    ScheduleType.OneTime
                }
            };

        /// <summary>
        /// The positions here (Daily 0, Weekly 1, Monthly 2) are the values ScheduleSubTypeIndex
        /// returns, so inserting or reordering entries breaks that mapping.
        /// </summary>
        private static readonly NamedKeyValueList scheduleSubTypeList = new NamedKeyValueList()
            {
                {
                    ResMng.GetString("FreqTypesDaily"),
                    ScheduleSubType.Daily
                },
                {
                    ResMng.GetString("FreqTypesWeekly"),
                    ScheduleSubType.Weekly
                },
                {
                    ResMng.GetString("FreqTypesMonthly"),
                    ScheduleSubType.Monthly
                }
            };

        #region Public persistent properties

        /// <summary>
        /// One time occurs setting
        /// </summary>
        [Browsable(false)]
        public OneTimeOccurs OneTime
        {
            // Only a getter is exposed, so callers edit the existing part in place rather than
            // replacing it. The same applies to the other five part properties below.
            get
            {
                return this.oneTime;
            }
        }

        /// <summary>
        /// Daily frequency occurs
        /// </summary>
        [Browsable(false)]
        public FrequencyOccursDaily Daily
        {
            get
            {
                return this.daily;
            }
        }

        /// <summary>
        /// Weekly frequency occurs
        /// </summary>
        [Browsable(false)]
        public FrequencyOccursWeekly Weekly
        {
            get
            {
                return this.weekly;
            }
        }

        /// <summary>
        /// Monthly freaquency occurs
        /// </summary>
        [Browsable(false)]
        public FrequencyOccursMonthly Monthly
        {
            get
            {
                return this.monthly;
            }
        }

        /// <summary>
        /// Daily frequency store
        /// </summary>
        [Browsable(false)]
        public DailyFrequency DailyFrequency
        {
            get
            {
                return this.dailyFrequency;
            }
        }

        /// <summary>
        /// Duration parameters
        /// </summary>
        [Browsable(false)]
        public Duration Duration
        {
            get
            {
                return this.duration;
            }
        }

        /// <summary>
        /// Description of schedule
        /// </summary>
        [Browsable(false)]
        public override string Description
        {
            get
            {
                // Builds the display text from the selected part. AutoStart and OnIdle use their
                // localised list names, and OneTime uses the one-time part's own text. Recurring
                // joins the sub type part, the time-of-day part, a period and the duration part. A
                // type value outside the four named cases yields an empty string.
                StringBuilder temp = new StringBuilder();
                switch (this.scheduleTypeValue)
                {
                    case ScheduleType.AutoStart:
                        temp.Append(scheduleTypeList[0].Name);
                        break;

                    case ScheduleType.OnIdle:
                        temp.Append(scheduleTypeList[1].Name);
                        break;

                    case ScheduleType.OneTime:
                        temp.Append(this.oneTime.ToString());
                        break;

                    case ScheduleType.Recursing:
                        // If the sub type is not one of the three named values, nothing is added
                        // here, but the daily frequency and duration text are still appended
                        // below.
                        switch (this.scheduleSubTypeValue)
                        {
                            case ScheduleSubType.Daily:
                                temp.Append(this.daily.ToString());
                                break;

                            case ScheduleSubType.Weekly:
                                temp.Append(this.weekly.ToString());
                                break;

                            case ScheduleSubType.Monthly:
                                temp.Append(this.monthly.ToString());
                                break;
                        }

                        temp.Append(this.dailyFrequency.ToString());

                        temp.Append(".");
                        temp.Append(this.duration.ToString());
                        break;
                }

                return temp.ToString();
            }
        }

        #region Implementation of attributes

        /// <summary>
        /// Active end date as number (dd.MM.yyyy)
        /// </summary>
        [DataField(200, "active_end_date")]
        public int DataFieldActiveEndDate
        {
            get
            {
                // Runs through ActiveEndDate, so a non-recurring schedule, or a recurring one with
                // no end date, reports the ScheduleUtil.ActiveEndLastDate value.
                return DateTimeUtils.DateToInt(this.ActiveEndDate);
            }

            set
            {
                // The current ActiveEndDate is passed as the first argument together with the new
                // number. The result goes through the ActiveEndDate setter, so this has an effect
                // only while the type is Recursing.
                this.ActiveEndDate = DateTimeUtils.IntToDate(this.ActiveEndDate, value);
            }
        }

        /// <summary>
        /// Active end time of day as number (HHmmss)
        /// </summary>
        [DataField(210, "active_end_time")]
        public int DataFieldActiveEndTimeOfDay
        {
            get
            {
                return DateTimeUtils.TimeSpanToInt(this.ActiveEndTimeOfDay);
            }

            set
            {
                // Writes through ActiveEndTimeOfDay, which ignores the value unless the type is
                // Recursing.
                this.ActiveEndTimeOfDay = DateTimeUtils.IntToTimeSpan(value);
            }
        }

        /// <summary>
        /// Active start date as number (dd.MM.yyyy)
        /// </summary>
        [DataField(220, "active_start_date")]
        public int DataFieldActiveStartDate
        {
            get
            {
                return DateTimeUtils.DateToInt(this.ActiveStartDate);
            }

            set
            {
                // Goes through the ActiveStartDate setter. That setter drops the value for
                // AutoStart and OnIdle, stores it in the one-time part for OneTime, and stores it
                // in the duration part otherwise.
                this.ActiveStartDate = DateTimeUtils.IntToDate(this.ActiveStartDate, value);
            }
        }

        /// <summary>
        /// Active start time of day as number (hhmmss)
        /// </summary>
        [DataField(230, "active_start_time")]
        public int DataFieldActiveStartTimeOfDay
        {
            get
            {
                return DateTimeUtils.TimeSpanToInt(this.ActiveStartTimeOfDay);
            }

            set
            {
                // Goes through ActiveStartTimeOfDay. For AutoStart and OnIdle, that setter
                // replaces the value with midnight before storing it.
                this.ActiveStartTimeOfDay = DateTimeUtils.IntToTimeSpan(value);
            }
        }

        #region Overridden fields

        /// <summary>
        /// Schedule name
        /// </summary>
        [DataField(100, "schedule_name")]
        public override string Name
        {
            get
            {
                // Overridden only to attach the schedule_name data field. Reads and writes pass
                // straight to the base class.
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// ID of the schedule (will be changed at scripting)
        /// </summary>
        [OrderXmlAttribute(1006)]
        [DataField(110, "schedule_id")]
        public override string ID
        {
            get
            {
                // Overridden only to attach the XML order and the schedule_id data field. OnRead
                // and GenerateScript both branch on whether this value is empty.
                return base.ID;
            }

            set
            {
                base.ID = value;
            }
        }
        #endregion

        /// <summary>
        /// Active end date
        /// </summary>
        [OrderXmlAttribute(1030)]
        public DateTime ActiveEndDate
        {
            get
            {
                // ScheduleUtil.ActiveEndLastDate acts as the "no end" marker. Every type except a
                // recurring schedule with NoEndDate cleared reports it.
                DateTime temp = ScheduleUtil.ActiveEndLastDate;
                if (this.scheduleTypeValue == ScheduleType.Recursing &&
                    this.duration.NoEndDate == false)
                {
                    temp = this.duration.ActiveEndDate;
                }

                return temp;
            }

            set
            {
                // Writing the marker date sets NoEndDate and leaves the stored end date untouched.
                // Any other date clears NoEndDate and is stored. Non-recurring types ignore the
                // write. For example, writing ActiveEndLastDate and then reading gives
                // ActiveEndLastDate back, while the earlier duration.ActiveEndDate is kept for
                // when NoEndDate is cleared again.
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    this.duration.NoEndDate = (value.CompareTo(ScheduleUtil.ActiveEndLastDate) == 0);

                    if (this.duration.NoEndDate == false)
                    {
                        this.duration.ActiveEndDate = value;
                    }
                }
            }
        }

        /// <summary>
        /// Active end time of day
        /// </summary>
        [OrderXmlAttribute(1040)]
        public TimeSpan ActiveEndTimeOfDay
        {
            get
            {
                // Non-recurring types always report 23:59:59. A recurring one reports only the
                // hour, minute and second of the stored DateTime, so its date part and
                // milliseconds are ignored.
                TimeSpan temp = new TimeSpan(23, 59, 59);
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    DateTime endTime = this.dailyFrequency.ActiveEndTimeOfDay;
                    temp = new TimeSpan(endTime.Hour, endTime.Minute, endTime.Second);
                }

                return temp;
            }

            set
            {
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    // The part stores a full DateTime, so today's date is attached only to carry
                    // the time. TimeSpan.Hours is the hours component, not the total, so a value
                    // of one day and two hours is stored as 02:00:00.
                    DateTime natDate = DateTime.Now;

                    this.dailyFrequency.ActiveEndTimeOfDay =
                        new DateTime(natDate.Year, natDate.Month, natDate.Day,
                        value.Hours, value.Minutes, value.Seconds);
                }
            }
        }

        /// <summary>
        /// Active start date
        /// </summary>
        [OrderXmlAttribute(1050)]
        public DateTime ActiveStartDate
        {
            get
            {
                // AutoStart and OnIdle have no stored start date and report the current date
                // passed through ScheduleUtil.RoundDate. This means the value scripted for them
                // changes from day to day.
                switch (this.scheduleTypeValue)
                {
                    case ScheduleType.AutoStart:
                        return ScheduleUtil.RoundDate(DateTime.Now);

                    case ScheduleType.OneTime:
                        return this.oneTime.ActiveStartDate;

                    case ScheduleType.OnIdle:
                        return ScheduleUtil.RoundDate(DateTime.Now);
                }

                // Recursing, and any type value outside the named cases, reads the duration part.
                return this.duration.ActiveStartDate;
            }

            set
            {
                switch (this.scheduleTypeValue)
                {
                    case ScheduleType.OneTime:
                        this.oneTime.ActiveStartDate = value;
                        break;

                    case ScheduleType.AutoStart:
                        break;

                    case ScheduleType.OnIdle:
                        break;

                    default:
                        this.duration.ActiveStartDate = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Active start time of day
        /// </summary>
        [OrderXmlAttribute(1060)]
        public TimeSpan ActiveStartTimeOfDay
        {
            get
            {
                // AutoStart and OnIdle report midnight. OneTime takes the time component from the
                // one-time part.
                switch (this.scheduleTypeValue)
                {
                    case ScheduleType.AutoStart:
                        return new TimeSpan(0);

                    case ScheduleType.OneTime:
                        DateTime oneTimeStart = this.oneTime.ActiveStartTimeOfDay;
                        return new TimeSpan(oneTimeStart.Hour, oneTimeStart.Minute, oneTimeStart.Second);

                    case ScheduleType.OnIdle:
                        return new TimeSpan(0);
                }

                // A recurring schedule keeps two start times, one for "once at" and one for a
                // repeating interval. OnceAt picks which one is reported, matching how the setter
                // below chooses where to store.
                DateTime dailyStart = this.dailyFrequency.OnceAt ?
                    this.dailyFrequency.ActiveStartTimeOnceAt :
                    this.dailyFrequency.ActiveStartTimeOfDay;

                return new TimeSpan(dailyStart.Hour, dailyStart.Minute, dailyStart.Second);
            }

            set
            {
                // Only the hour, minute and second of value are kept. The current date is attached
                // because the parts store DateTime values.
                DateTime temp = DateTime.Now;

                switch (this.scheduleTypeValue)
                {
                    case ScheduleType.OneTime:
                        this.oneTime.ActiveStartTimeOfDay =
                            new DateTime(temp.Year, temp.Month, temp.Day,
                           value.Hours, value.Minutes, value.Seconds);
                        // OneTime returns here, so the daily frequency part is left alone.
                        return;

                    case ScheduleType.AutoStart:
                    case ScheduleType.OnIdle:
                        // AutoStart and OnIdle do not return. Midnight is still written into the
                        // daily frequency part below, which overwrites the start time a recurring
                        // schedule would use if the type were switched back.
                        value = new TimeSpan(0);
                        break;
                }

                temp = new DateTime(temp.Year, temp.Month, temp.Day,
                    value.Hours, value.Minutes, value.Seconds);

                // The target field depends on OnceAt. A caller setting both this and the sub-day
                // type must set FrequencySubDayTypes first, as FromDescription does.
                if (this.dailyFrequency.OnceAt)
                {
                    this.dailyFrequency.ActiveStartTimeOnceAt = temp;
                }
                else
                {
                    this.dailyFrequency.ActiveStartTimeOfDay = temp;
                }
            }
        }

        /// <summary>
        /// Date created
        /// </summary>
        [OrderXmlAttribute(1070)]
        [DataField(180, "date_created")]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Frequency interval
        /// </summary>
        [DataField(150, "freq_interval")]
        [OrderXmlAttribute(1014)]
        public int FrequencyInterval
        {
            get
            {
                // Non-recurring types report 1. For a recurring schedule the meaning depends on
                // the sub type: the day step for Daily, the day-of-week flags as an integer for
                // Weekly, and for Monthly either the day number (OfDay) or the relative day choice
                // as an integer.
                int hr = 1;
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    switch (this.scheduleSubTypeValue)
                    {
                        case ScheduleSubType.Daily:
                            hr = this.daily.RecursEvery;
                            break;

                        case ScheduleSubType.Weekly:
                            hr = (int)this.weekly.DaysOfWeek;
                            break;

                        // The default branch covers Monthly and also any unnamed sub type value.
                        // The setter below has no default branch, so for an unnamed sub type a
                        // write is dropped while a read still returns monthly data.
                        default:
                            if (this.monthly.OfDay)
                            {
                                hr = this.monthly.Day;
                            }
                            else
                            {
                                hr = (int)this.monthly.DaysOfMonth;
                            }

                            break;
                    }
                }

                return hr;
            }

            set
            {
                // The Monthly branch stores into Day or DaysOfMonth depending on OfDay. OfDay must
                // already be set, which the FrequencyTypes setter does for Monthly and
                // MonthlyRelative.
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    switch (this.scheduleSubTypeValue)
                    {
                        case ScheduleSubType.Daily:
                            this.daily.RecursEvery = value;
                            break;

                        case ScheduleSubType.Weekly:
                            this.weekly.DaysOfWeek = (DaysOfWeek)value;
                            break;

                        case ScheduleSubType.Monthly:
                            if (this.monthly.OfDay)
                            {
                                this.monthly.Day = value;
                            }
                            else
                            {
                                this.monthly.DaysOfMonth = (DaysOfMonth)value;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Frequency recurrence factor
        /// </summary>
        [DataField(160, "freq_recurrence_factor")]
        [OrderXmlAttribute(1013)]
        public int FrequencyRecurrenceFactor
        {
            get
            {
                // Stays 1 for non-recurring and Daily schedules. Weekly reports its week step, and
                // Monthly reports the month step of the day-number form or the relative form
                // depending on OfDay.
                int hr = 1;
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    switch (this.scheduleSubTypeValue)
                    {
                        case ScheduleSubType.Daily:
                            // do nothing
                            break;

                        case ScheduleSubType.Weekly:
                            hr = this.weekly.RecursEvery;
                            break;

                        case ScheduleSubType.Monthly:
                            hr = this.monthly.OfDay ?
                                this.monthly.RecursEvery :
                                this.monthly.TheRecursEvery;
                            break;
                    }
                }

                return hr;
            }

            set
            {
                // Daily has no recurrence factor of its own, so a written value is discarded. A
                // later read then reports 1 whatever was written.
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    switch (this.scheduleSubTypeValue)
                    {
                        case ScheduleSubType.Daily:
                            // do nothing
                            break;

                        case ScheduleSubType.Weekly:
                            this.weekly.RecursEvery = value;
                            break;

                        case ScheduleSubType.Monthly:
                            if (this.monthly.OfDay)
                            {
                                this.monthly.RecursEvery = value;
                            }
                            else
                            {
                                this.monthly.TheRecursEvery = value;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Frequency relative intervals
        /// </summary>
        [OrderXmlAttribute(1012)]
        [DataField(140, "freq_relative_interval")]
        public FreqRelativeIntervals FrequencyRelativeIntervals
        {
            get
            {
                // Non-zero only for a relative monthly schedule, that is Recursing, Monthly and
                // OfDay false. Every other combination reports 0, and its writes are ignored.
                FreqRelativeIntervals value = 0;

                if (this.scheduleTypeValue == ScheduleType.Recursing &&
                    this.scheduleSubTypeValue == ScheduleSubType.Monthly &&
                    this.monthly.OfDay == false)
                {
                    value = this.monthly.FreqRelativeIntervals;
                }

                return value;
            }

            set
            {
                if (this.scheduleTypeValue == ScheduleType.Recursing &&
                    this.scheduleSubTypeValue == ScheduleSubType.Monthly &&
                    this.monthly.OfDay == false)
                {
                    this.monthly.FreqRelativeIntervals = value;
                }
            }
        }

        /// <summary>
        /// Frequency subday interval
        /// </summary>
        [DataField(170, "freq_subday_interval")]
        [OrderXmlAttribute(1015)]
        public int FrequencySubDayInterval
        {
            get
            {
                // Reports 0 when the schedule is not recurring or runs once at a fixed time.
                // Otherwise it reports the repeat step stored in the daily frequency part.
                int value = 0;
                if (this.scheduleTypeValue == ScheduleType.Recursing &&
                    this.dailyFrequency.OnceAt == false)
                {
                    value = this.dailyFrequency.RecursEvery;
                }

                return value;
            }

            set
            {
                // The OnceAt check means this write is lost unless FrequencySubDayTypes has
                // already cleared OnceAt. FromDescription therefore sets the sub-day type first.
                if (this.scheduleTypeValue == ScheduleType.Recursing &&
                    this.dailyFrequency.OnceAt == false)
                {
                    this.dailyFrequency.RecursEvery = value;
                }
            }
        }

        /// <summary>
        /// Frequency subday types
        /// </summary>
        [DataField(130, "freq_subday_type")]
        [OrderXmlAttribute(1011)]
        public FreqSubDayTypes FrequencySubDayTypes
        {
            get
            {
                // Non-recurring types report 0. A recurring schedule reports At whenever OnceAt is
                // set, whatever unit is stored in the part.
                FreqSubDayTypes hr = 0;
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    hr = this.dailyFrequency.OnceAt ?
                        FreqSubDayTypes.At :
                        this.dailyFrequency.FreqSubDayTypes;
                }

                return hr;
            }

            set
            {
                // Unlike the other flat setters, this one does not check the schedule type.
                // Undefined and At both switch the part to "once at" and store Hour as its unit,
                // so a later switch back to repeating starts from hours. For example, writing At
                // and then reading on a recurring schedule gives At, while the part holds Hour.
                switch (value)
                {
                    case FreqSubDayTypes.Undefined:
                    case FreqSubDayTypes.At:
                        this.dailyFrequency.OnceAt = true;
                        value = FreqSubDayTypes.Hour;
                        break;

                    default:
                        this.dailyFrequency.OnceAt = false;
                        break;
                }

                this.dailyFrequency.FreqSubDayTypes = value;
            }
        }

        /// <summary>
        /// Frequency types
        /// </summary>
        [DataField(120, "freq_type")]
        [OrderXmlAttribute(1010)]
        public FreqTypes FrequencyTypes
        {
            get
            {
                // The value is produced by name. A recurring schedule uses its sub type name, or
                // MonthlyRelative for Monthly with OfDay false. Other types use their own name, so
                // Recursing itself is never parsed.
                string text;
                if (this.scheduleTypeValue == ScheduleType.Recursing)
                {
                    text = this.scheduleSubTypeValue.ToString();
                    if (this.scheduleSubTypeValue == ScheduleSubType.Monthly &&
                        this.monthly.OfDay == false)
                    {
                        text = FreqTypes.MonthlyRelative.ToString();
                    }
                }
                else
                {
                    text = this.scheduleTypeValue.ToString();
                }

                return (FreqTypes)Enum.Parse(typeof(FreqTypes), text);
            }

            set
            {
                // This setter assigns the fields directly, so unlike ScheduleTypeValue and
                // ScheduleSubTypeValue it raises no property change. OneTime, AutoStart and OnIdle
                // leave the sub type and monthly.OfDay as they were.
                switch (value)
                {
                    // ScheduleType
                    case FreqTypes.OneTime:
                    case FreqTypes.AutoStart:
                    case FreqTypes.OnIdle:
                        this.scheduleTypeValue =
                            (ScheduleType)Enum.Parse(typeof(ScheduleType), value.ToString());
                        break;

                    case FreqTypes.Daily:
                    case FreqTypes.Weekly:
                    case FreqTypes.Monthly:
                    case FreqTypes.MonthlyRelative:
                        // Daily and Weekly leave monthly.OfDay untouched, so the monthly part
                        // keeps whichever form it last had.
                        this.scheduleTypeValue = ScheduleType.Recursing;

                        // ScheduleSubType
                        if (value == FreqTypes.MonthlyRelative)
                        {
                            this.monthly.OfDay = false;
                            value = FreqTypes.Monthly;
                        }
                        else if (value == FreqTypes.Monthly)
                            this.monthly.OfDay = true;

                        // MonthlyRelative has no ScheduleSubType counterpart, so it is mapped to
                        // Monthly with OfDay cleared before the parse (Monthly sets it); a relative monthly
                        // schedule is therefore stored as Monthly plus OfDay == false. A FreqTypes value
                        // not listed in this switch leaves both type fields unchanged.
                        this.scheduleSubTypeValue =
                            (ScheduleSubType)Enum.Parse(typeof(ScheduleSubType), value.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Is enabled
        /// </summary>
        [OrderXmlAttribute]
        [DataField(190, "enabled")]
        public bool IsEnabled
        {
            // The setter raises a property change only when the value actually changes, so writing
            // the same value twice notifies once at most.
            get { return this.isEnabled; }
            set
            {
                if (value != this.isEnabled)
                {
                    this.isEnabled = value;
                    this.OnPropertyChanged();
                }
            }
        }
        #endregion
        #endregion

        #region Overridden functions
        protected override void OnAfterConstruction()
        {
            // Each part gets this schedule as its parent. This runs after the base class has
            // finished its own setup.
            base.OnAfterConstruction();

            this.oneTime.Parent = this;
            this.daily.Parent = this;
            this.weekly.Parent = this;
            this.monthly.Parent = this;
            this.dailyFrequency.Parent = this;
            this.duration.Parent = this;
        }

        #region Data manipulation

        internal override void OnRead(CoreConnection connection)
        {
            // A known ID selects a single schedule. Without one, the parent subplan's job ID
            // selects all schedules of that job. If neither is available the query stays an empty
            // string and is still passed to the helper.
            string query = string.Empty;

            if (string.IsNullOrEmpty(this.ID) == false)
            {
                query = ScriptConsts.Format(@"
exec sp_executesql N'exec msdb..sp_help_jobschedule @schedule_id=@scheduleid',
N'@scheduleid int',
@scheduleid={0}
", ScriptConsts.SingleQuotedStr(this.ID));
            }
            else
            {
                var temp = this.Parent as Quest.MaintenancePlan.PL.MaintenanceSubplan.CoreMaintenanceSubplan;
                if ((object.ReferenceEquals(temp, null) == false) &&
                    (string.IsNullOrEmpty(temp.JobID) == false))
                {
                    query = ScriptConsts.Format(@"
exec sp_executesql N'exec msdb..sp_help_jobschedule @job_id=@jobid',
N'@jobid uniqueidentifier',
@jobid={0}
", ScriptConsts.SingleQuotedStr(temp.JobID));
                }
            }

            connection.QueryHelper.Execute(this, query);

            // The name as loaded is remembered, so GenerateScript can tell a rename apart and
            // still address the existing schedule by its old name.
            this.OriginalName = this.Name;
        }

        internal override void FromDescription(object desc)
        {
            ScheduleDetailDescription temp = desc as ScheduleDetailDescription;
            if (temp != null)
            {
                // Setting the flat properties calls into the parts, so this is bracketed by
                // BeginInit and EndInit. EndInit runs even if a conversion throws.
                this.BeginInit();
                try
                {
                    this.Name = temp.Schedule_name;
                    this.OriginalName = temp.Schedule_name;

                    this.ID = temp.Schedule_id.ToString();

                    // The order is required. FrequencyTypes fixes the type, sub type and
                    // monthly.OfDay, and FrequencySubDayTypes fixes OnceAt. The interval, factor
                    // and sub-day interval setters that follow store into different parts, or
                    // discard the value, depending on those flags.
                    this.FrequencyTypes = (FreqTypes)temp.Freq_type;
                    this.FrequencySubDayTypes = (FreqSubDayTypes)temp.Freq_subday_type;
                    this.FrequencyRelativeIntervals = (FreqRelativeIntervals)temp.Freq_relative_interval;
                    this.FrequencyInterval = temp.Freq_interval;
                    this.FrequencyRecurrenceFactor = temp.Freq_recurrence_factor;
                    this.FrequencySubDayInterval = temp.Freq_subday_interval;

                    // The date and time setters also depend on the type set above. For example,
                    // for a OneTime row the end date and end time are discarded, and the start
                    // values go to the one-time part.
                    this.DataFieldActiveEndDate = temp.Active_end_date;
                    this.DataFieldActiveEndTimeOfDay = temp.Active_end_time;
                    this.DataFieldActiveStartDate = temp.Active_start_date;
                    this.DataFieldActiveStartTimeOfDay = temp.Active_start_time;

                    this.IsEnabled = temp.Enabled;

                    // Clearing both flags last marks the freshly loaded schedule as unchanged, so
                    // GenerateScript only re-emits the @ScheduleID assignment for it.
                    this.IsNew = false;
                    this.IsChanged = false;
                }
                finally
                {
                    this.EndInit();
                }
            }
        }

        /// <summary>Generates unscript</summary>
        /// <param name="sql">Where to add strings</param>
        /// <param name="deleteName">Name of schedule to delete</param>
        internal void DeleteScript(StringBuilder sql, string deleteName)
        {
            // The parent must be a CoreMaintenanceSubplan, because the cast throws otherwise. The
            // schedule is addressed by job ID and name rather than by schedule ID.
            sql.AppendFormat(
                "execute @retCode = msdb.dbo.sp_delete_jobschedule @job_id = {0}, @name = N{1}\n",
                ((Quest.MaintenancePlan.PL.MaintenanceSubplan.CoreMaintenanceSubplan)this.Parent).JobID.SingleQuotedStr(),
                deleteName.SingleQuotedStr());

            sql.AppendLine(ElementMapping.csRollbackScript);

            // ID must be reset so new one will be generated
            sql.AppendFormat("set @ScheduleID = null\n");
        }

        internal override void GenerateDeleteScript(StringBuilder sql)
        {
            // A deleted schedule without a parent produces no script. The current Name is passed
            // as the schedule to delete.
            if (this.IsDeleted && this.Parent != null)
            {
                this.DeleteScript(sql, this.Name);
            }
        }

        internal override void GenerateScript(StringBuilder sql)
        {
            // Unchanged schedules skip the add or update call and only set @ScheduleID, in the
            // else branch at the end.
            if (this.IsNew || this.IsChanged)
            {
                // An empty ID is treated like a new schedule, so an add call is emitted even when
                // IsNew is false. In that case the @name line below uses OriginalName.
                if (this.IsNew || string.IsNullOrEmpty(this.ID))
                {
                    // to avoid the bug
                    // ID must be reset so new one will be generated
                    sql.AppendFormat("set @ScheduleID = null\n");

                    sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_jobschedule @job_id = @JobID,\n");

                    // This branch reaches two levels up and casts to CoreMaintenancePlan, so the
                    // schedule must sit under a subplan inside a plan. The output parameter is
                    // added only when the server major version is above 8.
                    if (((Quest.MaintenancePlan.PL.MaintenancePlan.CoreMaintenancePlan)this.Parent.Parent).LocalServerConnection.ServerMajorVersion > 8)
                    {
                        sql.AppendFormat(" @schedule_id = @ScheduleID output,\n");
                    }
                }
                else
                {
                    sql.AppendFormat("set @ScheduleID = {0}\n", ScriptConsts.SingleQuotedStr(this.ID));
                    sql.AppendFormat("execute @retCode = msdb.dbo.sp_update_jobschedule @job_id = @JobID,\n");

                    // if names doesn't equals
                    if (string.Compare(this.OriginalName, this.Name) != 0)
                    {
                        sql.AppendFormat(" @new_name = N{0},\n", this.Name.SingleQuotedStr());
                    }
                }

                // Every parameter line ends with a comma except the last one, @active_end_time.
                // Any parameter added later must keep that pattern.
                string name = this.IsNew ? this.Name : this.OriginalName;
                sql.AppendFormat(" @name = N{0},\n", name.SingleQuotedStr());

                sql.AppendFormat(" @enabled = {0},\n", this.IsEnabled ? 1 : 0);

                #region Frequency and occurs
                // These values come from the flat properties, so they reflect only the parts that
                // the current type and sub type select. For example, a OneTime schedule scripts
                // freq_interval 1, freq_subday_type 0 and freq_recurrence_factor 1.
                sql.AppendFormat(" @freq_type = {0},\n", (int)this.FrequencyTypes);
                sql.AppendFormat(" @freq_interval = {0},\n", this.FrequencyInterval);

                sql.AppendFormat(" @freq_subday_type = {0},\n", (int)this.FrequencySubDayTypes);
                sql.AppendFormat(" @freq_subday_interval = {0},\n", this.FrequencySubDayInterval);

                sql.AppendFormat(" @freq_relative_interval = {0},\n", (int)this.FrequencyRelativeIntervals);

                sql.AppendFormat(" @freq_recurrence_factor = {0},\n", this.FrequencyRecurrenceFactor);
                #endregion

                #region Time occurs
                // For AutoStart and OnIdle the start date is the current rounded date and the
                // start time is 0. Every non-recurring type scripts the ActiveEndLastDate end date
                // and the end time 23:59:59.
                sql.AppendFormat(" @active_start_date = {0},\n", this.DataFieldActiveStartDate);
                sql.AppendFormat(" @active_start_time = {0},\n", this.DataFieldActiveStartTimeOfDay);
                sql.AppendFormat(" @active_end_date = {0},\n", this.DataFieldActiveEndDate);
                sql.AppendFormat(" @active_end_time = {0}\n", this.DataFieldActiveEndTimeOfDay);
                #endregion

                sql.AppendLine(ElementMapping.csRollbackScript);
            }
            else
            {
                // An unchanged schedule still sets @ScheduleID, to its ID or to null when it has
                // none, so later script lines see a value for this schedule.
                sql.AppendFormat(
                    "set @ScheduleID = {0}\n",
                    string.IsNullOrEmpty(this.ID) ? "null" : ScriptConsts.SingleQuotedStr(this.ID));
            }
        }
        #endregion

        /// <summary>
        /// Returns string representation of schedule
        /// </summary>
        /// <returns>Returns string representation of schedule</returns>
        public override string ToString()
        {
            // A disabled schedule shows the localised "not scheduled" text instead of its
            // description, even though its settings are kept.
            return this.IsEnabled ?
                this.Description :
                ResMng.GetString("NotSheduledDesc");
        }
        #endregion

        #region Additional fields

        [Browsable(false)]
        public ScheduleType ScheduleTypeValue
        {
            get
            {
                return this.scheduleTypeValue;
            }

            set
            {
                // Unlike FrequencyTypes, this setter raises a property change, and only when the
                // value differs. It does not touch monthly.OfDay or any other part.
                if (this.scheduleTypeValue != value)
                {
                    this.scheduleTypeValue = value;
                    this.OnPropertyChanged();
                }
            }
        }

        [Browsable(false)]
        public ScheduleSubType ScheduleSubTypeValue
        {
            get
            {
                return this.scheduleSubTypeValue;
            }

            set
            {
                if (this.scheduleSubTypeValue != value)
                {
                    this.scheduleSubTypeValue = value;
                    this.OnPropertyChanged();
                }
            }
        }

        [Browsable(false)]
        public IList ScheduleTypeList
        {
            get
            {
                // Built from the static list in its fixed order, so a selected position lines up
                // with ScheduleTypeIndex.
                return CoreSchedule.scheduleTypeList.ToBindingList();
            }
        }

        [Browsable(false)]
        public object ScheduleSubTypeList
        {
            get
            {
                return CoreSchedule.scheduleSubTypeList.ToBindingList();
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int ScheduleTypeIndex
        {
            get
            {
                // OneTime and any unnamed type value both fall through to 3, the position of
                // OneTime in the list.
                switch (this.scheduleTypeValue)
                {
                    case ScheduleType.AutoStart:
                        return 0;

                    case ScheduleType.OnIdle:
                        return 1;

                    case ScheduleType.Recursing:
                        return 2;
                }

                return 3;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int ScheduleSubTypeIndex
        {
            get
            {
                // Monthly and any unnamed sub type value both map to 2, the last position in the
                // sub type list.
                switch (this.scheduleSubTypeValue)
                {
                    case ScheduleSubType.Daily:
                        return 0;

                    case ScheduleSubType.Weekly:
                        return 1;
                }

                return 2;
            }
        }
        #endregion
    }
}
