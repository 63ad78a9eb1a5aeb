/*
 * Wraps a set of staging documents together with a function that turns each document's data string
 * into an array of items. Callers can take either the raw documents or the flattened items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector
{
	public class SimpleReadResult<T> : IReadResult<T>
	{
		private readonly ReadResult<StagingDocument> _stagingDocuments;
		private readonly Func<string, T[]> _deserializeFunc;

		public SimpleReadResult(
			ReadResult<StagingDocument> stagingDocuments,
			Func<string, T[]> deserializeFunc)
		{
			if (stagingDocuments == null)
			{
				throw new ArgumentNullException("stagingDocuments");
			}
			if (deserializeFunc == null)
			{
				throw new ArgumentNullException("deserializeFunc");
			}

			_stagingDocuments = stagingDocuments;
			_deserializeFunc = deserializeFunc;
		}

		public IEnumerable<T> GetDeSerializedDocuments()
		{
			// SelectMany defers the work, so deserialization runs again on each enumeration.
			// Documents yielding 3 and 2 items give 5 items, in document order.
			return _stagingDocuments.Items.SelectMany(document => _deserializeFunc.Invoke(document.Data));
		}

		public IEnumerable<StagingDocument> GetStagingDocuments()
		{
			return _stagingDocuments.Items;
		}
	}
}
