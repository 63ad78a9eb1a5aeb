using System;

namespace Prinerio.Storefront.Connector.Catalog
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

		Video = 40,
		Image = 41
	}
}
