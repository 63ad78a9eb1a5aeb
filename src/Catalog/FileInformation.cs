namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Information about an uploaded file
    /// </summary>
    public class FileInformation
    {
        /// <summary>
        /// The name of the uploaded file, including extension
        /// </summary>
        public string Name { get; set; } = null;

        /// <summary>
        /// The extension of the uploaded file, including the dot character, i.e. ".html"
        /// </summary>
        public string Extension { get; set; } = null;

        /// <summary>
        /// The url the uploaded file can be accessed from
        /// </summary>
        public string Url { get; set; } = null;
    }
}
