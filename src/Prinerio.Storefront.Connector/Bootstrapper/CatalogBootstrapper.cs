using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Images;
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

                importer.AddStepTask(t =>
                {
                    t.Name("Media tree");
                    t.AddStep<MediaTreeSyncStep>("Synchronize media tree");
                });
                importer.AddPipelineTask<EntryMediaDto, EntryMediaToSave<ProductContent, CatalogMedia>>(t =>
                {
                    t.Name("Product media");
                    t.UseReader<ProductMediaReader<EntryMediaDto>>();
                    t.UseTransformer<ProductMediaTransformer<EntryMediaDto, ProductContent, CatalogMedia>>();
                    t.AddPatcher<MediaNamePatcher<EntryMediaDto, ProductContent, CatalogMedia>>();
                    t.UseWriter<MediaWriter<EntryMediaDto, ProductContent, CatalogMedia>>();
                    t.AddReporter<StagingReporter<EntryMediaDto, EntryMediaToSave<ProductContent, CatalogMedia>>>();
                });
                importer.AddPipelineTask<EntryMediaDto, EntryMediaToSave<VariationContent, CatalogMedia>>(t =>
                {
                    t.Name("Variation media");
                    t.UseReader<VariationMediaReader<EntryMediaDto>>();
                    t.UseTransformer<VariationMediaTransformer<EntryMediaDto, VariationContent, CatalogMedia>>();
                    t.AddPatcher<MediaNamePatcher<EntryMediaDto, VariationContent, CatalogMedia>>();
                    t.UseWriter<MediaWriter<EntryMediaDto, VariationContent, CatalogMedia>>();
                    t.AddReporter<StagingReporter<EntryMediaDto, EntryMediaToSave<VariationContent, CatalogMedia>>>();
                });
                importer.AddPipelineTask<EntryMediaDto, EntryMediaToSave<CatalogBundle, CatalogMedia>>(t =>
                {
                    t.Name("Product kit media");
                    t.UseReader<ProductKitMediaReader<EntryMediaDto>>();
                    t.UseTransformer<ProductKitMediaTransformer<EntryMediaDto, CatalogBundle, CatalogMedia>>();
                    t.AddPatcher<MediaNamePatcher<EntryMediaDto, CatalogBundle, CatalogMedia>>();
                    t.UseWriter<MediaWriter<EntryMediaDto, CatalogBundle, CatalogMedia>>();
                    t.AddReporter<StagingReporter<EntryMediaDto, EntryMediaToSave<CatalogBundle, CatalogMedia>>>();
                });
                importer.AddPipelineTask<EntryMediaDto, EntryMediaToSave<NodeContent, CatalogMedia>>(t =>
                {
                    t.Name("Category media");
                    t.UseReader<CategoryMediaReader<EntryMediaDto>>();
                    t.UseTransformer<CategoryMediaTransformer<EntryMediaDto, NodeContent, CatalogMedia>>();
                    t.AddPatcher<MediaNamePatcher<EntryMediaDto, NodeContent, CatalogMedia>>();
                    t.UseWriter<CategoryMediaWriter<EntryMediaDto, NodeContent, CatalogMedia>>();
                    t.AddReporter<StagingReporter<EntryMediaDto, EntryMediaToSave<NodeContent, CatalogMedia>>>();
                });
                importer.AddMultiLanguagePipelineTask<MediaDeletionDto, MediaToDelete<ProductContent>>(t =>
                {
                    t.Name("Product media deletions");
                    t.UseReader<ProductMediaDeletionReader<MediaDeletionDto>>();
                    t.UseTransformer<ProductMediaDeletionTransformer<MediaDeletionDto, ProductContent, CatalogMedia>>();
                    t.UseWriter<MediaDeletionWriter<MediaDeletionDto, ProductContent>>();
                    t.AddReporter<StagingReporter<MediaDeletionDto, MediaToDelete<ProductContent>>>();
                });
                importer.AddMultiLanguagePipelineTask<MediaDeletionDto, MediaToDelete<VariationContent>>(t =>
                {
                    t.Name("Variation media deletions");
                    t.UseReader<VariationMediaDeletionReader<MediaDeletionDto>>();
                    t.UseTransformer<VariationMediaDeletionTransformer<MediaDeletionDto, VariationContent, CatalogMedia>>();
                    t.UseWriter<MediaDeletionWriter<MediaDeletionDto, VariationContent>>();
                    t.AddReporter<StagingReporter<MediaDeletionDto, MediaToDelete<VariationContent>>>();
                });
                importer.AddMultiLanguagePipelineTask<MediaDeletionDto, MediaToDelete<NodeContent>>(t =>
                {
                    t.Name("Category media deletions");
                    t.UseReader<CategoryMediaDeletionReader<MediaDeletionDto>>();
                    t.UseTransformer<CategoryMediaDeletionTransformer<MediaDeletionDto, NodeContent, CatalogMedia>>();
                    t.UseWriter<MediaDeletionWriter<MediaDeletionDto, NodeContent>>();
                    t.AddReporter<StagingReporter<MediaDeletionDto, MediaToDelete<NodeContent>>>();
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
