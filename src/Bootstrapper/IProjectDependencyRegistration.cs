/*
 * Lets a project add its dependencies to the global StructureMap container and to a module
 * container.
 */
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
	public interface IProjectDependencyRegistration
	{
		void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration);
		void RegisterDependenciesInModuleContainer(RegistrationContext context);
	}
}
