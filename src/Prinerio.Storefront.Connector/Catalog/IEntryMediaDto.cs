using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IEntryMediaDto
	{
		long RecordId { get; set; }
        IReadOnlyCollection<MediaDto> Media { get; set; }
	}
}
