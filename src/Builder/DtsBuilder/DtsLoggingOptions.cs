/*
 * Holds the logging settings of a DTS object. The constructor defaults it to using the parent's
 * setting with an exclusion filter, and each property is tagged with a DtsAttribute order number
 * and name.
 */
using System;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
    internal class DtsLoggingOptions : DtsCore
    {
        public DtsLoggingOptions() : base()
        {
            this.LoggingMode = DtsLoggingMode.UseParentSetting;
            this.FilterKind = DtsFilterKind.Exclusion;
        }

        [DtsAttribute(100, "LoggingMode")]
        public DtsLoggingMode LoggingMode { get; set; }

        [DtsAttribute(110, "FilterKind")]
        public DtsFilterKind FilterKind { get; set; }

        [DtsAttribute(120, "EventFilter", DataType.DT_String)]
        public String EventFilter { get; set; }
    }
}
