/*
 * Two import steps that sit on either side of an import run: the first creates a module set for
 * the context's group and stores the new id on the context, and the second marks that current set
 * as ready for processing. They share state only through the ImportContext, so the creation step
 * must run before the ready step on the same context.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
	public class ModuleSetCreationStep : IImportStep
	{
		private readonly IModuleSetRepository _moduleSetRepository;

		public ModuleSetCreationStep(IModuleSetRepository moduleSetRepository)
		{
			_moduleSetRepository = moduleSetRepository ?? throw new ArgumentNullException(nameof(moduleSetRepository));
		}

		public string StepName { get; set; }

		public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
		{
			var newSetId = _moduleSetRepository.CreateSet(context.Group);
			context.SetCurrentSet(newSetId);
		}
	}
	public class ModuleSetReadyForProcessingStep : IImportStep
	{
		private readonly IModuleSetRepository _moduleSetRepository;

		public ModuleSetReadyForProcessingStep(IModuleSetRepository moduleSetRepository)
		{
			_moduleSetRepository = moduleSetRepository ?? throw new ArgumentNullException(nameof(moduleSetRepository));
		}

		public string StepName { get; set; }

		public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
		{
			_moduleSetRepository.MarkSetAsReadyForProcessing(context.CurrentSet);
		}
	}
}
