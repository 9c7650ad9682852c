/*
 * Holds one operator row returned by msdb's sp_help_operator and exposes it as editable,
 * change-notifying properties. Raw columns bind to internal int and byte members, which convert
 * through DateTimeUtils or a cast into the DateTime, TimeSpan and DaysOfWeek properties, and
 * reading those members converts back. Public string setters turn null into an empty string, and
 * setters call OnPropertyChanged only when the value actually changes. The three last-notification
 * times are read-only to an editor and raise no notification.
 */
using System;
using System.ComponentModel;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Utils;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    [Serializable]
    [DataReadQuery("exec msdb..sp_help_operator")]
    public class Operator : ElementNamed
    {
        #region Columns

        /// <summary>
        /// Date and time arrive in separate columns but land in one DateTime. Each setter passes
        /// the current LastEmailDate together with the column value to DateTimeUtils and stores the
        /// result, so both columns write into the same property. The netsend and pager pairs below
        /// work the same way on their own dates.
        /// </summary>
        [DataField("last_email_date")]
        internal int last_email_date
        {
            get
            {
                return DateTimeUtils.DateToInt(LastEmailDate);
            }
            set
            {
                LastEmailDate = DateTimeUtils.IntToDate(LastEmailDate, value);
            }
        }

        [DataField("last_email_time")]
        internal int last_email_time
        {
            get
            {
                return DateTimeUtils.TimeToInt(LastEmailDate);
            }
            set
            {
                LastEmailDate = DateTimeUtils.IntToTime(LastEmailDate, value);
            }
        }

        [DataField("last_netsend_date")]
        internal int last_netsend_date
        {
            get
            {
                return DateTimeUtils.DateToInt(LastNetSendDate);
            }
            set
            {
                LastNetSendDate = DateTimeUtils.IntToDate(LastNetSendDate, value);
            }
        }

        [DataField("last_netsend_time")]
        internal int last_netsend_time
        {
            get
            {
                return DateTimeUtils.TimeToInt(LastNetSendDate);
            }
            set
            {
                LastNetSendDate = DateTimeUtils.IntToTime(LastNetSendDate, value);
            }
        }

        [DataField("last_pager_date")]
        internal int last_pager_date
        {
            get
            {
                return DateTimeUtils.DateToInt(LastPagerDate);
            }
            set
            {
                LastPagerDate = DateTimeUtils.IntToDate(LastPagerDate, value);
            }
        }

        [DataField("last_pager_time")]
        internal int last_pager_time
        {
            get
            {
                return DateTimeUtils.TimeToInt(LastPagerDate);
            }
            set
            {
                LastPagerDate = DateTimeUtils.IntToTime(LastPagerDate, value);
            }
        }

        /// <summary>
        /// The byte is cast straight to DaysOfWeek and back with no range check, so a value the
        /// enum does not name is kept and returned unchanged.
        /// </summary>
        [DataField("pager_days")]
        internal byte pager_days
        {
            get
            {
                return (byte)PagerDays;
            }
            set
            {
                PagerDays = (DaysOfWeek)value;
            }
        }

        /// <summary>
        /// The pager window columns are HHMMSS ints, as the Agent keeps its times.
        /// </summary>
        [DataField("saturday_pager_end_time")]
        internal int saturday_pager_end_time
        {
            get { return DateTimeUtils.TimeSpanToInt(SaturdayPagerEndTime); }
            set { SaturdayPagerEndTime = DateTimeUtils.IntToTimeSpan(value); }
        }

        [DataField("saturday_pager_start_time")]
        internal int saturday_pager_start_time
        {
            get { return DateTimeUtils.TimeSpanToInt(SaturdayPagerStartTime); }
            set { SaturdayPagerStartTime = DateTimeUtils.IntToTimeSpan(value); }
        }

        [DataField("sunday_pager_end_time")]
        internal int sunday_pager_end_time
        {
            get { return DateTimeUtils.TimeSpanToInt(SundayPagerEndTime); }
            set { SundayPagerEndTime = DateTimeUtils.IntToTimeSpan(value); }
        }

        [DataField("sunday_pager_start_time")]
        internal int sunday_pager_start_time
        {
            get { return DateTimeUtils.TimeSpanToInt(SundayPagerStartTime); }
            set { SundayPagerStartTime = DateTimeUtils.IntToTimeSpan(value); }
        }

        [DataField("weekday_pager_end_time")]
        internal int weekday_pager_end_time
        {
            get { return DateTimeUtils.TimeSpanToInt(WeekdayPagerEndTime); }
            set { WeekdayPagerEndTime = DateTimeUtils.IntToTimeSpan(value); }
        }

        [DataField("weekday_pager_start_time")]
        internal int weekday_pager_start_time
        {
            get { return DateTimeUtils.TimeSpanToInt(WeekdayPagerStartTime); }
            set { WeekdayPagerStartTime = DateTimeUtils.IntToTimeSpan(value); }
        }

        /// <summary>
        /// Has no DataField, so it is not read from the query; it is selection state kept on the
        /// object.
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// The comparison ignores letter case, so changing "ops" to "OPS" keeps "ops" and raises
        /// nothing. The field starts null, and the first set stores at least an empty string,
        /// because an empty string does not compare equal to null. EmailAddress, NetSendAddress and
        /// PagerAddress follow the same rules.
        /// </summary>
        [DataField("category_name")]
        public string CategoryName
        {
            get
            {
                return categoryName;
            }
            set
            {
                value = value ?? string.Empty;
                if (string.Compare(value, categoryName, true) != 0)
                {
                    categoryName = value;
                    OnPropertyChanged();
                }
            }
        }

        [DataField("email_address")]
        public string EmailAddress
        {
            get
            {
                return emailAddress;
            }
            set
            {
                value = value ?? string.Empty;
                if (string.Compare(value, emailAddress, true) != 0)
                {
                    emailAddress = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Notifies only when the flag actually flips.
        /// </summary>
        [DataField("enabled")]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (value != enabled)
                {
                    enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Overridden only to bind the base ID to the "id" column; get and set go straight to the
        /// base.
        /// </summary>
        [DataField("id")]
        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                base.ID = value;
            }
        }

        /// <summary>
        /// ReadOnly keeps these three times from being edited in a property grid. They are filled
        /// through the internal column members above.
        /// </summary>
        [ReadOnly(true)]
        public DateTime LastEmailDate { get; internal set; }

        [ReadOnly(true)]
        public DateTime LastNetSendDate { get; internal set; }

        [ReadOnly(true)]
        public DateTime LastPagerDate { get; internal set; }

        /// <summary>
        /// Overridden only to bind the base name to the "name" column.
        /// </summary>
        [DataField("name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [DataField("netsend_address")]
        public string NetSendAddress
        {
            get
            {
                return netSendAddress;
            }
            set
            {
                value = value ?? string.Empty;
                if (string.Compare(value, netSendAddress, true) != 0)
                {
                    netSendAddress = value;
                    OnPropertyChanged();
                }
            }
        }

        [DataField("pager_address")]
        public string PagerAddress
        {
            get
            {
                return pagerAddress;
            }
            set
            {
                value = value ?? string.Empty;
                if (string.Compare(value, pagerAddress, true) != 0)
                {
                    pagerAddress = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Has no DataField of its own and is loaded through pager_days.
        /// </summary>
        public DaysOfWeek PagerDays
        {
            get
            {
                return pagerDays;
            }
            set
            {
                if (pagerDays != value)
                {
                    pagerDays = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The six pager window times are read from their HHMMSS columns through the members
        /// above. Nothing checks that a start time comes before its end time.
        /// </summary>
        public TimeSpan SaturdayPagerEndTime
        {
            get
            {
                return saturdayPagerEndTime;
            }
            set
            {
                // TimeSpan equality is exact, so setting the time already stored raises nothing.
                // The same holds for the other five pager times.
                if (saturdayPagerEndTime != value)
                {
                    saturdayPagerEndTime = value;
                    OnPropertyChanged();
                }
            }
        }

        public TimeSpan SaturdayPagerStartTime
        {
            get
            {
                return saturdayPagerStartTime;
            }
            set
            {
                if (saturdayPagerStartTime != value)
                {
                    saturdayPagerStartTime = value;
                    OnPropertyChanged();
                }
            }
        }

        public TimeSpan SundayPagerEndTime
        {
            get
            {
                return sundayPagerEndTime;
            }
            set
            {
                if (sundayPagerEndTime != value)
                {
                    sundayPagerEndTime = value;
                    OnPropertyChanged();
                }
            }
        }

        public TimeSpan SundayPagerStartTime
        {
            get
            {
                return sundayPagerStartTime;
            }
            set
            {
                if (sundayPagerStartTime != value)
                {
                    sundayPagerStartTime = value;
                    OnPropertyChanged();
                }
            }
        }

        public TimeSpan WeekdayPagerEndTime
        {
            get
            {
                return weekdayPagerEndTime;
            }
            set
            {
                if (weekdayPagerEndTime != value)
                {
                    weekdayPagerEndTime = value;
                    OnPropertyChanged();
                }
            }
        }

        public TimeSpan WeekdayPagerStartTime
        {
            get
            {
                return weekdayPagerStartTime;
            }
            set
            {
                if (weekdayPagerStartTime != value)
                {
                    weekdayPagerStartTime = value;
                    OnPropertyChanged();
                }
            }
        }


        #endregion


        // Fields

        private string categoryName;
        /// <summary>
        /// Like categoryName, these string fields are null until their setters first run, and the
        /// TimeSpan fields start at zero.
        /// </summary>
        private string emailAddress;
        private bool enabled;
        private string netSendAddress;
        private string pagerAddress;
        private DaysOfWeek pagerDays;
        private TimeSpan saturdayPagerEndTime;

        private TimeSpan saturdayPagerStartTime;
        private TimeSpan sundayPagerEndTime;
        private TimeSpan sundayPagerStartTime;

        private TimeSpan weekdayPagerEndTime;
        private TimeSpan weekdayPagerStartTime;
    }
}
