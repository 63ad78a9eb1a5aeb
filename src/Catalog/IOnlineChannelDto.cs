namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// A synchronized online channel.
    /// </summary>
    public interface IOnlineChannelDto
    {
        /// <summary>
        /// Gets the record ID.
        /// </summary>
        long RecordId { get; set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; set; }
    }
}
