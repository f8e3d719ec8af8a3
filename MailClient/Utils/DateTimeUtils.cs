using System;

namespace MailClient.Utils
{
	/// <summary>
	/// Dates and times in the current culture's long patterns.
	/// </summary>
	public static class DateTimeUtils
	{
		public static string ToLongDateString(DateTime value)
		{
			return value.ToLongDateString();
		}

		public static string ToLongTimeString(DateTime value)
		{
			return value.ToLongTimeString();
		}
	}
}
