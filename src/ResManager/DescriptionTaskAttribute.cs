/*
 * Description attribute for tasks that adds a format flag and a hide value to the order and text
 * kept by DescriptionResAttribute. Each shorter constructor passes its arguments on to the
 * four-argument one.
 */
using System;

namespace Quest.MaintenancePlan.PL.ResManager
{
    [AttributeUsage(AttributeTargets.All)]
    internal class DescriptionTaskAttribute: DescriptionResAttribute
    {
        private readonly bool isFormat;
        private readonly object hideValue;

        /// <summary>
        /// Without an order, int.MaxValue is used, hideValue is null and isFormat is false.
        /// </summary>
        public DescriptionTaskAttribute(string s)
            : this(s, int.MaxValue, null, false)
        {
        }

        public DescriptionTaskAttribute(int order, string s):this(s,order,null,false)
        {
        }

        public DescriptionTaskAttribute(int order, string s, bool isFormat)
            : this(s, order, null, isFormat)
        {
        }

        public DescriptionTaskAttribute(string s, bool isFormat)
            : this(s, int.MaxValue, null, isFormat)
        {
        }

        public DescriptionTaskAttribute(int order, string s, object hideValue)
            : this(s, order, hideValue, false)
        {
        }

        public DescriptionTaskAttribute(string s, object hideValue)
            : this(s, int.MaxValue, hideValue, false)
        {
        }

        /// <summary>
        /// This constructor takes the text before the order, which is the reverse of the public
        /// (order, s) overloads. The order and text go to the base class, and only isFormat and
        /// hideValue are stored here.
        /// </summary>
        public DescriptionTaskAttribute(string s,int order, object hideValue, bool isFormat)
            : base(order,s)
        {
            this.isFormat = isFormat;
            this.hideValue = hideValue;
        }

        public bool IsFormat
        {
            get { return isFormat; }
        }
        public object HideValue
        {
            get { return hideValue; }
        }
    }
}
