/*
 * Lists kinds of product property value: plain data types from 1, media types from 40.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public enum ProductPropertyType
	{
		None = 0,
		Currency = 1,
		DateTime = 2,
		Decimal = 3,
		Integer = 4,
		Text = 5,
		Boolean = 6,
		
		Video = 40,
		Image = 41,
	}
}
