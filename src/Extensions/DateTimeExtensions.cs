/*
 * Turns a date into friendly text for the time that has passed between it and now.
 */
using System;

namespace Prinerio.Storefront.Connector.Extensions
{
	public static class DateTimeExtensions
	{
		public static string ToPrettyElapsedString(this DateTime date)
		{
			// ToLocalTime treats an Unspecified Kind as UTC and leaves Local values unchanged, and
			// a future date gives a negative span.
			return DateTime.Now.Subtract(date.ToLocalTime()).ToFriendlyString();
		}
	}
}
