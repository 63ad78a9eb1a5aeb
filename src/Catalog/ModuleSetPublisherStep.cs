/*
 * Import step that writes the context's next set as a new set for its group through the module set
 * repository, passing no module, unlike the completion step.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ModuleSetPublisherStep : IImportStep
    {
        private readonly IModuleSetRepository _moduleSetRepository;

        public ModuleSetPublisherStep(IModuleSetRepository moduleSetRepository)
        {
            if (moduleSetRepository == null)
                throw new ArgumentNullException("moduleSetRepository");

            _moduleSetRepository = moduleSetRepository;
        }

        public string StepName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            _moduleSetRepository.WriteNewSet(context.Group, context.NextSet);
        }
    }
}
