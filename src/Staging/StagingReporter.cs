using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Staging
{
    using Prinerio.Storefront.Connector.Diagnostics;

    /// <summary>
    /// Marks each source document as processed under the current task name. It only accepts sources
    /// that implement IStageable.
    /// </summary>
    public class StagingReporter<TSource, TTarget> : IReporter<TSource, TTarget> where TSource : IStageable
    {
        private readonly IStagingRepository _stagingRepository;

        public StagingReporter(IStagingRepository stagingRepository)
        {
            if (stagingRepository == null)
            {
                throw new ArgumentNullException(nameof(stagingRepository));
            }

            _stagingRepository = stagingRepository;
        }

        public void Report(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                // We need to catch every action or else there will be a mismatch in expected and profiled actions
                // We can't wrap the whole of transformedItems.ForEach in profilingItem.Monitor either becauase we need to be able to write for each separate item.
                profilingItem.Monitor(() =>
                {
                    // Records the mark against context.TaskName, which
                    // MultiLanguagePipelineImportTask sets before its steps run.
                    _stagingRepository.MarkAsProcessed(transformedItem.Source.Document, context.TaskName);
                });
            }
        }
    }
}
