namespace Prinerio.Storefront.Connector.Common.Staging
{
    /// <summary>
    /// Repository to handle <see cref="StagingDocument"/>s
    /// </summary>
    public interface IStagingRepository
    {
        /// <summary>
        /// Saves a staging document for later processing.
        /// </summary>
        /// <param name="stagingDocument">Document to save</param>
        void Save(StagingDocument stagingDocument);

        /// <summary>
        /// Marks a specific document as processed by a process with the specified name.
        /// </summary>
        /// <param name="stagingDocument">Document to mark</param>
        /// <param name="processName">Name of the current process</param>
        void MarkAsProcessed(StagingDocument stagingDocument, string processName);

        /// <summary>
        /// Returns all unprocessed and active documents of type
        /// </summary>
        /// <param name="stagingType">Type of document to load</param>
        /// <param name="storeId">The store which the document is for</param>
        /// <param name="processName">Name of the current process</param>
        /// <returns>All active documents of type with specific storeId</returns>
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName);

        /// <summary>
        /// Returns all unprocessed and active documents of type
        /// </summary>
        /// <param name="stagingType">Type of document to load</param>
        /// <param name="storeId">The store which the document is for</param>
        /// <param name="processName">Name of the current process</param>
        /// <param name="language">Language of documents to load</param>
        /// <returns>All active documents of type with specific storeId and language</returns>
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string language);

        /// <summary>
        /// Returns all unprocessed and active documents of type
        /// </summary>
        /// <param name="stagingType">Type of document to load</param>
        /// <param name="storeId">The store which the document is for</param>
        /// <param name="processName">Name of the current process</param>
        /// <param name="group">Import group</param>
        /// <param name="set">Staging set of osc-modules</param>
        /// <param name="language">Language of documents to load</param>
        /// <returns>All active documents of type with specific storeId, group, set and language</returns>
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, string language);

        /// <summary>
        /// Returns all unprocessed and active documents of type
        /// </summary>
        /// <param name="stagingType">Type of document to load</param>
        /// <param name="storeId">The store which the document is for</param>
        /// <param name="processName">Name of the current process</param>
        /// <param name="group">Import group</param>
        /// <param name="set">Staging set of osc-modules</param>
        /// <returns>All active documents of type with specific storeId, group and set</returns>
        ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set);

        /// <summary>
        /// Removes all documents of the specified type
        /// </summary>
        /// <param name="stagingType">Type of documents to remove</param>
        /// <param name="storeId">Store to remove documents from</param>
        void RemoveAllOfType(StagingType stagingType, string storeId);
    }
}
