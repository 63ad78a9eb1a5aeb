using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    /// <summary>
    /// The site's bootstrapper: registers the Catalog module with its tasks.
    /// </summary>
    public class CatalogBootstrapper : StorefrontBootstrapper
    {
        private readonly ProjectDependencyRegistrations _projectDependencyRegistrations = new ProjectDependencyRegistrations();

        protected override void RegisterModules(ModuleRegistration moduleRegistration)
        {
            moduleRegistration.Register(ImportModules.Catalog, importer =>
            {
            });
        }

        protected override void RegisterCategoryDependencies(RegistrationContext configuration)
        {
        }

        protected override void RegisterExternalDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            foreach (var registration in _projectDependencyRegistrations.GetRegistrations())
            {
                registration.RegisterDependenciesInGlobalContainer(configuration);
            }
        }

        protected override void RegisterExternalDependenciesInModuleContainer(RegistrationContext context)
        {
            foreach (var registration in _projectDependencyRegistrations.GetRegistrations())
            {
                registration.RegisterDependenciesInModuleContainer(context);
            }
        }
    }
}
