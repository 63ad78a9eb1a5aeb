/*
 * Describes the media for one entry. IsPartial flags a record that may not carry the full media
 * set.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
	public interface IEntryMediaDto
	{
		string RecordId { get; set; }
        IReadOnlyCollection<IMediaDto> Media { get; }
        bool IsPartial { get; set; }
	}
}
