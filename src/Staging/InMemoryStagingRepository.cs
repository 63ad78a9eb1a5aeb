/*
 * Keeps staging documents in memory and tracks, per document instance, which process names have
 * handled each one. Save replaces documents with the same key and language. The GetAllOfType
 * overloads return unprocessed documents of one type and store as an array snapshot.
 * MarkAsProcessed hides a document from later reads by that process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Staging
{
	public class InMemoryStagingRepository : IStagingRepository
	{
	    private readonly List<StagingDocument> _stagingDocuments = new List<StagingDocument>();
	    /// <summary>
	    /// Keyed by object identity, since StagingDocument does not override equality, so a
	    /// document replaced through Save starts with no processed marks.
	    /// </summary>
	    private readonly ConcurrentDictionary<StagingDocument, HashSet<string>> _processNamesByDocument = new ConcurrentDictionary<StagingDocument, HashSet<string>>();  

		public void Save(StagingDocument stagingDocument)
		{
			if (stagingDocument == null)
			{
				throw new ArgumentNullException("stagingDocument");
			}

			// Key matches ignore case and languages match through HasLanguage, so saving key A
			// with language en replaces an existing a/EN document but leaves a/de in place.
			_stagingDocuments.RemoveAll(x => x.Key.Equals(stagingDocument.Key, StringComparison.OrdinalIgnoreCase) && HasLanguage(x, stagingDocument.Language));
			_stagingDocuments.Add(stagingDocument);
		}
        
        public void MarkAsProcessed(StagingDocument stagingDocument, string processName)
        {
            // A fresh HashSet is allocated on every call but stored only when the document has no
            // entry yet, so marks from earlier calls are kept.
            var processed = _processNamesByDocument.GetOrAdd(stagingDocument, new HashSet<string>());
            processed.Add(processName);
        }

	    public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName)
	    {

            var documents = (_stagingDocuments
                .Where(x => x.Type == stagingType && x.StoreId == storeId && !HasBeenProcessed(x, processName)))
                .ToArray();

            return new ReadResult<StagingDocument>(documents);
		}

	    public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set, string language)
	    {
	        var documents = (_stagingDocuments
	            .Where(x => x.Type == stagingType && x.StoreId == storeId && HasLanguage(x, language) && !HasBeenProcessed(x, processName)))
	            .ToArray();

	        return new ReadResult<StagingDocument>(documents);
	    }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string group, int set)
        {

            var documents = (_stagingDocuments
                .Where(x => x.Type == stagingType && x.StoreId == storeId && !HasBeenProcessed(x, processName)))
                .ToArray();

            return new ReadResult<StagingDocument>(documents);
        }

        public ReadResult<StagingDocument> GetAllOfType(StagingType stagingType, string storeId, string processName, string language)
        {
            var documents = (_stagingDocuments
                .Where(x => x.Type == stagingType && HasLanguage(x, language) && x.StoreId == storeId && !HasBeenProcessed(x, processName)))
                .ToArray();

            return new ReadResult<StagingDocument>(documents);
        }

        public void RemoveAllOfType(StagingType stagingType, string storeId)
        {
            _stagingDocuments.RemoveAll(x => x.Type == stagingType && x.StoreId == storeId);
        }

        private bool HasBeenProcessed(StagingDocument document, string processName)
        {
            HashSet<string> processNames;
            // Process names compare case-sensitively, because the HashSet uses the default string
            // comparer.
            return _processNamesByDocument.TryGetValue(document, out processNames) && processNames.Contains(processName);
        }

        private static bool HasLanguage(StagingDocument document, string language)
        {
            // Case-insensitive, with two null languages counting as equal; null and an empty
            // string do not match.
            return String.Equals(document.Language, language, StringComparison.OrdinalIgnoreCase);
        }

    }
}
