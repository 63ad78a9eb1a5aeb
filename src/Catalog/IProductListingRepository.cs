/*
 * Stores published product ids per catalog and language, and marks serialized listings as in
 * progress, failed with an error message, or successful. The params arrays accept any number of
 * listings, including none.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IProductListingRepository
	{
		void StorePublishedIds(string catalogId, string language, IEnumerable<string> products);
		void MarkListingsAsInProgress(params string[] serializedListings);
		void MarkListingsAsFailed(string errorMessage, params string[] serializedListings);
		void MarkListingsAsSuccess(params string[] serializedListings);
	}
}
