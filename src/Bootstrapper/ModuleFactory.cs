/*
 * Builds the parts of one import module from StructureMap. The importer, language information and
 * module configuration come from a parent container, while each task gets its own nested container
 * holding that task's registrations on top of the parent's. The nested containers are created once
 * in the constructor and reused on every CreateTasks call. Disposing the factory disposes them and
 * the parent container it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Settings;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public sealed class ModuleFactory : IModuleFactory
    {
        private readonly IContainer _importerContainer;
        private readonly string _moduleName;
        private readonly IReadOnlyCollection<IContainer> _taskContainers;

        public ModuleFactory(IContainer importerContainer, IEnumerable<IRegisterable> taskRegisterables, string moduleName)
        {
            if (importerContainer == null)
            {
                throw new ArgumentNullException("importerContainer");
            }

            if (taskRegisterables == null)
            {
                throw new ArgumentNullException("taskRegisterables");
            }

            if (moduleName == null)
            {
                throw new ArgumentNullException("moduleName");
            }

            _importerContainer = importerContainer;
            _moduleName = moduleName;
            // ToArray creates every nested container now, once, rather than each time the sequence
            // is enumerated.
            _taskContainers = taskRegisterables.Select(CreateTaskContainer)
                                               .ToArray();
        }

        private IContainer CreateTaskContainer(IRegisterable registerable)
        {
            // A nested container resolves the parent's registrations too, so one task's reader or
            // writer bindings stay apart from other tasks while shared services still resolve.
            var container = this._importerContainer.GetNestedContainer();
            container.Configure(configuration =>
            {
                foreach (var registration in registerable.GetRegistrations())
                {
                    registration.Invoke(configuration);
                }
            });
            return container;
        }

        public IImporter CreateImporter()
        {
            return _importerContainer.GetInstance<IImporter>();
        }

        public IReadOnlyCollection<IImportTask> CreateTasks()
        {
            // Yields one IImportTask per registerable, in registration order; for example, three
            // registerables give an array of three tasks.
            return _taskContainers.Select(c => c.GetInstance<IImportTask>()).ToArray();
        }

        public ILanguageInformation CreateLanguageInformation()
        {
            return _importerContainer.GetInstance<ILanguageInformation>();
        }

        public IModuleConfiguration CreateModuleConfiguration()
        {
            // The match is exact and case-sensitive, and First throws InvalidOperationException if
            // no configured module has this name.
            return _importerContainer.GetInstance<IStorefrontConfiguration>()
                                     .Modules.First(module => module.Name == _moduleName);
        }

        public void Dispose()
        {
            // Child containers are disposed before the parent they were nested from.
            foreach (var taskContainer in _taskContainers)
            {
                taskContainer.Dispose();
            }

            _importerContainer.Dispose();
        }
    }
}
