/*
 * Declares a disposable factory that builds one import module's parts: its importer, import tasks,
 * language information and module configuration.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
	public interface IModuleFactory : IDisposable
	{
		IImporter CreateImporter();

		IReadOnlyCollection<IImportTask> CreateTasks();

		ILanguageInformation CreateLanguageInformation();

		IModuleConfiguration CreateModuleConfiguration();
	}
}
