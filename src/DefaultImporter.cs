/*
 * Runs a sequence of import tasks against one shared import context, after loading the current and
 * next module sets into it. Each task runs under its own profiling sub-item, and the parent item
 * is stepped once after each task.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector
{
	public class DefaultImporter : IImporter
	{
		private readonly IModuleSetRepository _moduleSetRepository;

		public DefaultImporter(
			IModuleSetRepository moduleSetRepository)
		{
			if (moduleSetRepository == null)
			{
				throw new ArgumentNullException("moduleSetRepository");
			}

			_moduleSetRepository = moduleSetRepository;
		}

		public virtual ImporterResult Execute(
			ImportContext context,
			IReadOnlyCollection<IImportTask> importTasks,
			IRuntimeProfilingItem profilingItem)
		{
			// This must come first, because the sets stored here are part of the context every
			// task receives.
			PrepareContext(context);

			foreach (var importTask in importTasks)
			{
				var subitem = profilingItem.CreateSubItem(importTask.TaskName);
				subitem.Monitor(() => importTask.Execute(context, subitem));

				profilingItem.Step();
			}

			// The result carries nothing from the tasks; it is the same empty result however they
			// ran.
			return new ImporterResult();
		}

		protected void PrepareContext(ImportContext context)
		{
			context.SetCurrentSet(_moduleSetRepository.GetCurrentSet(context.Group, context.Module));
			context.SetNextSet(_moduleSetRepository.GetNextSet(context.Group));
		}
	}
}
