/*
 * Converts between DateTime or TimeSpan values and integers whose decimal digits spell HHmmss for
 * times and yyyyMMdd for dates. Several of the conversions swallow parse errors and return 0 or
 * the input date unchanged.
 */
using System;

namespace Quest.MaintenancePlan.PL.Utils
{
	public static class DateTimeUtils
	{
		public static int TimeToInt( DateTime date )
		{
			int t = 0;
			try {
				// Example: 13:05:09 is formatted as "130509" and parsed to 130509.
				t = int.Parse( String.Format( "{0:d2}{1:d2}{2:d2}", date.Hour, date.Minute, date.Second ) );
			} catch ( Exception ) { }
			return t;
		}

		public static int DateToInt( DateTime date )
		{
			int t = 0;
			try {
				t = int.Parse( String.Format( "{0:d4}{1:d2}{2:d2}", date.Year, date.Month, date.Day ) );
			} catch { }
			return t;
		}
		
		public static DateTime IntToTime( DateTime date, int value )
		{
			DateTime time = date;
			try {
				// "d6" pads with leading zeros, so 90500 reads as 09:05:00; an out-of-range part
				// such as hour 25 throws inside the try, and the date is returned unchanged.
				string s = value.ToString( "d6" );
				time = new DateTime( date.Year, date.Month, date.Day,
					Int32.Parse( s.Substring( 0, 2 ) ),
					Int32.Parse( s.Substring( 2, 2 ) ),
					Int32.Parse( s.Substring( 4, 2 ) ) );
			} catch { }
			return time;
		}

		public static DateTime IntToDate( DateTime date, int value )
		{
			DateTime time = date;
			// Zero or a negative value keeps the time of day but moves the date to that of
			// DateTime.MinValue.
			if(value <= 0)
			{
				time = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day,
										date.Hour, date.Minute, date.Second);
			}
			else
				try {
					string s = value.ToString( "d8" );
					time = new DateTime( Int32.Parse( s.Substring( 0, 4 ) ),
										Int32.Parse( s.Substring( 4, 2 ) ),
										Int32.Parse( s.Substring( 6, 2 ) ),
										date.Hour, date.Minute, date.Second );
				} catch { }
			return time;
		}

		public static TimeSpan DateTimeToTimeSpan(DateTime date)
		{
			TimeSpan ts = new TimeSpan(0, date.Hour, date.Minute, date.Second);
			return ts;
		}

		public static DateTime TimeSpanToDateTime(TimeSpan span)
		{
			DateTime date = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day,
									span.Hours, span.Minutes, span.Seconds);
			return date;
		}

		public static TimeSpan IntToTimeSpan(int value)
		{
			TimeSpan span = new TimeSpan(0,0,0,0);
			string s = value.ToString("d6");
			// TimeSpan normalizes overflowing parts, so 126000 becomes 13:00:00 here, whereas
			// IntToTime rejects the same value.
			span = new TimeSpan(0, Int32.Parse(s.Substring(0, 2)), Int32.Parse(s.Substring(2, 2)), Int32.Parse(s.Substring(4, 2)));
			return span;
		}

		public static int TimeSpanToInt(TimeSpan span)
		{		
			int t = 0;
			try
			{
				// Uses only the Hours, Minutes and Seconds components, so whole days are dropped:
				// one day and two hours gives 20000.
				t = int.Parse(String.Format("{0:d2}{1:d2}{2:d2}", span.Hours, span.Minutes, span.Seconds));
			}
			catch
			{}
			return t;
		}

		public static DateTime IntDateTimeToDateTime(int date, int time)
		{
			DateTime result = DateTime.MinValue;
			try
			{
				// Starts from DateTime.MinValue, applies the date digits, then the time digits.
				result = IntToTime(IntToDate(result, date), time);
			}
			catch
			{
			}
			return result;
		}
	}
}
