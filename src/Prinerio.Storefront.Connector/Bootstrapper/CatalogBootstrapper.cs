using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Catalog;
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

                importer.AddPipelineTask<StoreDto, CatalogContent>(t =>
                {
                    t.Name("Catalogs");
                    t.UseReader<CatalogReader<StoreDto>>();
                    t.UseTransformer<CatalogTransformer<StoreDto, CatalogContent>>();
                    t.AddPatcher<CatalogLocalePatcher<StoreDto, CatalogContent>>();
                    t.UseWriter<CatalogWriter<StoreDto, CatalogContent>>();
                    t.AddReporter<StagingReporter<StoreDto, CatalogContent>>();
                });
                importer.AddMultiLanguagePipelineTask<CategorySetDto, IReadOnlyCollection<CategoryToSave<NodeContent>>>(t =>
                {
                    t.Name("Category tree");
                    t.UseReader<CategoryTreeReader<CategorySetDto>>();
                    t.UseTransformer<CategoryTreeTransformer<CategorySetDto, NodeContent>>();
                    t.AddPatcher<CategoryTreeNamePatcher<CategorySetDto, NodeContent>>();
                    t.AddPatcher<CategoryTreeAutoMappingPatcher<CategorySetDto, NodeContent>>();
                    t.UseWriter<CategoryTreeWriter<CategorySetDto, NodeContent>>();
                    t.AddReporter<StagingReporter<CategorySetDto, IReadOnlyCollection<CategoryToSave<NodeContent>>>>();
                });
                importer.AddMultiLanguagePipelineTask<CategorySetDto, IReadOnlyCollection<ContentReference>>(t =>
                {
                    t.Name("Category tree deletions");
                    t.UseReader<CategoryTreeReader<CategorySetDto>>();
                    t.UseTransformer<CategoryTreeDeletionTransformer<CategorySetDto, NodeContent>>();
                    t.UseWriter<CategoryTreeDeletionWriter<CategorySetDto>>();
                    t.AddReporter<StagingReporter<CategorySetDto, IReadOnlyCollection<ContentReference>>>();
                });
                importer.AddStepTask(t =>
                {
                    t.Name("Category staging cleanup");
                    t.AddStep<CategoryStagingCleanupStep>("Remove category trees");
                });
                importer.AddMultiLanguagePipelineTask<CategoryDto, CategoryToSave<NodeContent>>(t =>
                {
                    t.Name("Category nodes");
                    t.UseReader<CategoryNodeReader<CategoryDto>>();
                    t.UseTransformer<CategoryNodeTransformer<CategoryDto, NodeContent>>();
                    t.AddPatcher<CategoryNodeNamePatcher<CategoryDto, NodeContent>>();
                    t.AddPatcher<CategoryNodeAutoMappingPatcher<CategoryDto, NodeContent>>();
                    t.UseWriter<CategoryNodeWriter<CategoryDto, NodeContent>>();
                    t.AddReporter<StagingReporter<CategoryDto, CategoryToSave<NodeContent>>>();
                });

                importer.AddMultiLanguagePipelineTask<CategoryNodeDeletionDto, ContentReference>(t =>
                {
                    t.Name("Category node deletions");
                    t.UseReader<CategoryNodeDeletionReader<CategoryNodeDeletionDto>>();
                    t.UseTransformer<CategoryNodeDeletionTransformer<CategoryNodeDeletionDto, NodeContent>>();
                    t.UseWriter<CategoryNodeDeletionWriter<CategoryNodeDeletionDto>>();
                    t.AddReporter<StagingReporter<CategoryNodeDeletionDto, ContentReference>>();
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
