/*
 * Removes all staged Sku entries that belong to the importing store when the step executes. The
 * store comes from ImportContext.StoreId, and the removal is done entirely by the staging
 * repository.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductStagingCleanupStep : IImportStep
    {
        private readonly IStagingRepository _stagingRepository;

        public ProductStagingCleanupStep(IStagingRepository stagingRepository)
        {
            _stagingRepository = stagingRepository ?? throw new System.ArgumentNullException(nameof(stagingRepository));
        }

        public string StepName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            _stagingRepository.RemoveAllOfType(StagingType.Sku, context.StoreId);
        }
    }
}
