using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Cleanup;
using Prinerio.Storefront.Connector.Staging;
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

                importer.AddMultiLanguagePipelineTask<ProductDto, ProductToSave<ProductContent, VariationContent>>(t =>
                {
                    t.Name("Products");
                    t.UseReader<ProductReader<ProductDto>>();
                    t.AddValidator<ProductNameValidator<ProductDto>>();
                    t.UseTransformer<ProductTransformer<ProductDto, ProductContent, VariationContent>>();
                    t.AddPatcher<ProductNamePatcher<ProductDto, ProductContent, VariationContent>>();
                    t.AddPatcher<ProductParentCategoryPatcher<ProductDto, ProductContent, VariationContent, NodeContent>>();
                    t.AddPatcher<VariationNamePatcher<ProductDto, ProductContent, VariationContent>>();
                    t.AddPatcher<VariationDimensionPatcher<ProductDto, ProductContent, VariationContent>>();
                    t.AddPatcher<ProductAutoMappingPatcher<ProductDto, ProductContent, VariationContent>>();
                    t.AddPatcher<VariationAutoMappingPatcher<ProductDto, ProductContent, VariationContent>>();
                    t.UseWriter<ProductWriter<ProductDto, ProductContent, VariationContent>>();
                    t.AddReporter<StagingReporter<ProductDto, ProductToSave<ProductContent, VariationContent>>>();
                });

                importer.AddPipelineTask<ProductDeletionDto, EntityToDelete<ProductContent, VariationContent>>(t =>
                {
                    t.Name("Product deletions");
                    t.UseReader<ProductDeletionReader<ProductDeletionDto>>();
                    t.UseTransformer<ProductDeletionTransformer<ProductDeletionDto, ProductContent, VariationContent>>();
                    t.UseWriter<ProductDeletionWriter<ProductDeletionDto, ProductContent, VariationContent>>();
                    t.AddReporter<StagingReporter<ProductDeletionDto, EntityToDelete<ProductContent, VariationContent>>>();
                });
                importer.AddStepTask(t =>
                {
                    t.Name("Product staging cleanup");
                    t.AddStep<ProductDeletionStagingCleanupStep>("Product deletions");
                    t.AddStep<ProductStagingCleanupStep>("Products");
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
