/*
 * Runs as an import step that clears every staged product deletion document for the store in the
 * import context. Only the store ID narrows the removal: task name, group, set and language are
 * not passed.
 */
using System;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Cleanup
{
    public class ProductDeletionStagingCleanupStep : IImportStep
    {
        private readonly IStagingRepository _stagingRepository;

        public ProductDeletionStagingCleanupStep(IStagingRepository stagingRepository)
        {
            if (stagingRepository == null)
            {
                throw new ArgumentNullException(nameof(stagingRepository));
            }

            _stagingRepository = stagingRepository;
        }

        public string StepName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            // All ProductDeletion staging for the store is removed in one call, and nothing is
            // returned or checked.
            _stagingRepository.RemoveAllOfType(StagingType.ProductDeletion, context.StoreId);
        }
    }
}
