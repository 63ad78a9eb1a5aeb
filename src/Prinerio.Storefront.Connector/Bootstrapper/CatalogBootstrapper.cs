using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Catalog;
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

                importer.AddMultiLanguagePipelineTask<ProductKitDto, ProductKitToSave<CatalogBundle>>(t =>
                {
                    t.Name("Product kits");
                    t.UseReader<ProductKitReader<ProductKitDto>>();
                    t.UseTransformer<ProductKitTransformer<ProductKitDto, CatalogBundle>>();
                    t.AddPatcher<ProductKitParentCategoryPatcher<ProductKitDto, CatalogBundle, NodeContent>>();
                    t.AddPatcher<ProductKitDisplayNamePatcher<ProductKitDto, CatalogBundle>>();
                    t.AddPatcher<ProductKitAutoMappingPatcher<ProductKitDto, CatalogBundle>>();
                    t.AddPatcher<ProductKitMatrixPatcher<ProductKitDto, CatalogBundle>>();
                    t.UseWriter<ProductKitWriter<ProductKitDto, CatalogBundle>>();
                });

                importer.AddPipelineTask<RelatedProductDto, RelatedProductToSave>(t =>
                {
                    t.Name("Related products");
                    t.UseReader<RelatedProductReader>();
                    t.UseTransformer<RelatedProductTransformer<RelatedProductDto>>();
                    t.UseWriter<RelatedProductWriter<RelatedProductDto>>();
                });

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
