/*
 * Lists the kinds of property value a record can carry; None has the value 0.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
	public enum PropertyType
	{
		None,
		Currency = 1,
		DateTime = 2,
		Decimal = 3,
		Integer = 4,
		Text = 5,
		Boolean = 6,
		Long = 7,
		Byte = 8,
		ShortString = 9,
		String = 10,
		StringDictionary = 11,
		Guid = 12,
		Number = 13,
		EmulatedNumber = 14,
		Date = 15,
		Select = 16,

		/// <summary>
		/// The media kinds jump to 40 and 41, leaving 17 to 39 unassigned.
		/// </summary>
		Video = 40,
		Image = 41
	}
}
