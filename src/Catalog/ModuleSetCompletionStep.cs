/*
 * Import step that marks the context's current set as processed for its group and module through
 * the module set repository.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ModuleSetCompletionStep : IImportStep
    {
        private readonly IModuleSetRepository _moduleSetRepository;

        public ModuleSetCompletionStep(IModuleSetRepository moduleSetRepository)
        {
            if (moduleSetRepository == null)
                throw new ArgumentNullException("moduleSetRepository");

            _moduleSetRepository = moduleSetRepository;
        }

        public string StepName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            // It records CurrentSet, while ModuleSetPublisherStep writes NextSet.
            _moduleSetRepository.MarkSetAsProcessed(context.Group, context.CurrentSet, context.Module);
        }
    }
}
