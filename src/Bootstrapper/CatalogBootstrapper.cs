/*
 * Configures the site's StorefrontBootstrapper: one Catalog import module built from a fixed list
 * of tasks, plus the project's extra container registrations. Pipeline tasks name the staged DTO
 * type and the type the writer receives, and chain a reader, optional validators, a transformer,
 * patchers, a writer and a staging reporter; step tasks run named steps. Tasks are registered as
 * catalogs, category trees and nodes, products, product kits, related products, media, then
 * prices, with cleanup steps after the category and product groups and a completion step last. The
 * one ProjectDependencyRegistration added in the constructor feeds both the global and the module
 * container.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Staging;
using Prinerio.Storefront.Connector.Cleanup;
using Prinerio.Storefront.Connector.Images;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    /// <summary>
    /// The site's bootstrapper: registers the Catalog module with its tasks.
    /// </summary>
    public class CatalogBootstrapper : StorefrontBootstrapper
    {
        /// <summary>
        /// Holds the registrations that both RegisterExternalDependencies methods apply, so
        /// anything added here reaches the global and the module container alike.
        /// </summary>
        private readonly ProjectDependencyRegistrations _projectDependencyRegistrations = new ProjectDependencyRegistrations();

        public CatalogBootstrapper()
        {
            _projectDependencyRegistrations.AddRegistration(new ProjectDependencyRegistration());
        }

        /// <summary>
        /// Registers the whole Catalog module in one callback. ImportModules.Catalog is the same
        /// name that CatalogImportJob gives as its ModuleName.
        /// </summary>
        protected override void RegisterModules(ModuleRegistration moduleRegistration)
        {
            moduleRegistration.Register(ImportModules.Catalog, importer =>
            {

                // Catalogs come first in the list and use AddPipelineTask, not the multi-language
                // variant used for categories and products.
                importer.AddPipelineTask<StoreDto, CatalogContent>(t =>
                {
                    t.Name("Catalogs");
                    t.UseReader<CatalogReader<StoreDto>>();
                    t.UseTransformer<CatalogTransformer<StoreDto, CatalogContent>>();
                    t.AddPatcher<CatalogLocalePatcher<StoreDto, CatalogContent>>();
                    t.UseWriter<CatalogWriter<StoreDto, CatalogContent>>();
                    t.AddReporter<StagingReporter<StoreDto, CatalogContent>>();
                });
                // This task and the next both read CategorySetDto with the same
                // CategoryTreeReader. This one turns a set into a collection of nodes to save; the
                // next turns it into a collection of content references for the deletion writer.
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
                // Has no patchers; the deletion transformer's output goes straight to
                // CategoryTreeDeletionWriter.
                importer.AddMultiLanguagePipelineTask<CategorySetDto, IReadOnlyCollection<ContentReference>>(t =>
                {
                    t.Name("Category tree deletions");
                    t.UseReader<CategoryTreeReader<CategorySetDto>>();
                    t.UseTransformer<CategoryTreeDeletionTransformer<CategorySetDto, NodeContent>>();
                    t.UseWriter<CategoryTreeDeletionWriter<CategorySetDto>>();
                    t.AddReporter<StagingReporter<CategorySetDto, IReadOnlyCollection<ContentReference>>>();
                });
                // The category cleanup step is registered after both tasks that read the staged
                // category sets.
                importer.AddStepTask(t =>
                {
                    t.Name("Category staging cleanup");
                    t.AddStep<CategoryStagingCleanupStep>("Remove category trees");
                });
                // Each CategoryDto becomes a single CategoryToSave<NodeContent>, where the tree
                // task produced a collection per set. The name and auto-mapping patchers mirror
                // the pair used in the tree task, in node form.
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

                // Passes one ContentReference per staged CategoryNodeDeletionDto to the writer,
                // with no patchers in between.
                importer.AddMultiLanguagePipelineTask<CategoryNodeDeletionDto, ContentReference>(t =>
                {
                    t.Name("Category node deletions");
                    t.UseReader<CategoryNodeDeletionReader<CategoryNodeDeletionDto>>();
                    t.UseTransformer<CategoryNodeDeletionTransformer<CategoryNodeDeletionDto, NodeContent>>();
                    t.UseWriter<CategoryNodeDeletionWriter<CategoryNodeDeletionDto>>();
                    t.AddReporter<StagingReporter<CategoryNodeDeletionDto, ContentReference>>();
                });


                // The only task here with a validator. Its output type is built over both
                // ProductContent and VariationContent, so patchers cover product and variation
                // names, variation dimensions, auto-mapping for each, and the product's parent
                // category as NodeContent.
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

                // A plain pipeline, not multi-language. Each ProductDeletionDto carries its own
                // LanguageId, CatalogId and Tag, and the writer receives an EntityToDelete built
                // over product and variation content.
                importer.AddPipelineTask<ProductDeletionDto, EntityToDelete<ProductContent, VariationContent>>(t =>
                {
                    t.Name("Product deletions");
                    t.UseReader<ProductDeletionReader<ProductDeletionDto>>();
                    t.UseTransformer<ProductDeletionTransformer<ProductDeletionDto, ProductContent, VariationContent>>();
                    t.UseWriter<ProductDeletionWriter<ProductDeletionDto, ProductContent, VariationContent>>();
                    t.AddReporter<StagingReporter<ProductDeletionDto, EntityToDelete<ProductContent, VariationContent>>>();
                });
                // Both steps are added in this order, deletions before products, and the task is
                // registered after both product tasks.
                importer.AddStepTask(t =>
                {
                    t.Name("Product staging cleanup");
                    t.AddStep<ProductDeletionStagingCleanupStep>("Product deletions");
                    t.AddStep<ProductStagingCleanupStep>("Products");
                });


                // Targets CatalogBundle, the site's bundle type that adds
                // ProductKitToVariationMapJson. Besides the parent category, display name and
                // auto-mapping patchers, it adds a matrix patcher.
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
                    t.AddReporter<StagingReporter<ProductKitDto, ProductKitToSave<CatalogBundle>>>();
                });

                // Uses the non-generic RelatedProductReader and writes RelatedProductToSave, which
                // takes no content type parameter.
                importer.AddPipelineTask<RelatedProductDto, RelatedProductToSave>(t =>
                {
                    t.Name("Related products");
                    t.UseReader<RelatedProductReader>();
                    t.UseTransformer<RelatedProductTransformer<RelatedProductDto>>();
                    t.UseWriter<RelatedProductWriter<RelatedProductDto>>();
                    t.AddReporter<StagingReporter<RelatedProductDto, RelatedProductToSave>>();
                });


                // A step task rather than a pipeline, registered ahead of the four media tasks.
                importer.AddStepTask(t =>
                {
                    t.Name("Media tree");
                    t.AddStep<MediaTreeSyncStep>("Synchronize media tree");
                });
                // The four media tasks share EntryMediaDto and MediaNamePatcher and differ in
                // reader, transformer and entry content type. They are plain pipelines, while the
                // three media deletion tasks below are multi-language.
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
                    // Category media is the only media task that writes through
                    // CategoryMediaWriter instead of the shared MediaWriter.
                    t.UseWriter<CategoryMediaWriter<EntryMediaDto, NodeContent, CatalogMedia>>();
                    t.AddReporter<StagingReporter<EntryMediaDto, EntryMediaToSave<NodeContent, CatalogMedia>>>();
                });
                // The three deletion tasks share MediaDeletionDto and MediaDeletionWriter; each
                // transformer turns a staged record into a MediaToDelete for its own content type.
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

                // Each staged PriceSetDto (a record id, an IsPartial flag and a collection of
                // PriceEntryDto) becomes one PricesToSave.
                importer.AddPipelineTask<PriceSetDto, PricesToSave>(t =>
                {
                    t.Name("Prices");
                    t.UseReader<PriceReader<PriceSetDto>>();
                    t.UseTransformer<PriceTransformer<PriceSetDto>>();
                    t.UseWriter<PriceWriter<PriceSetDto>>();
                    t.AddReporter<StagingReporter<PriceSetDto, PricesToSave>>();
                });
                // Price deletions come from separate staged records that name a record id and a
                // price code.
                importer.AddPipelineTask<PriceDeletionDto, PriceToDelete>(t =>
                {
                    t.Name("Price deletions");
                    t.UseReader<PriceDeletionReader<PriceDeletionDto>>();
                    t.UseTransformer<PriceDeletionTransformer<PriceDeletionDto>>();
                    t.UseWriter<PriceDeletionWriter<PriceDeletionDto>>();
                    t.AddReporter<StagingReporter<PriceDeletionDto, PriceToDelete>>();
                });

                // Registered last, after the price tasks, with a single step.
                importer.AddStepTask(t =>
                {
                    t.Name("Module set completion");
                    t.AddStep<ModuleSetCompletionStep>("Mark the set as processed");
                });
            });
        }

        protected override void RegisterCategoryDependencies(RegistrationContext context)
        {
        }

        /// <summary>
        /// Applies each project registration to the global container in list order.
        /// </summary>
        protected override void RegisterExternalDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            foreach (var registration in _projectDependencyRegistrations.GetRegistrations())
            {
                registration.RegisterDependenciesInGlobalContainer(configuration);
            }
        }

        /// <summary>
        /// Applies the same registrations to the module container through the given context.
        /// </summary>
        protected override void RegisterExternalDependenciesInModuleContainer(RegistrationContext context)
        {
            foreach (var registration in _projectDependencyRegistrations.GetRegistrations())
            {
                registration.RegisterDependenciesInModuleContainer(context);
            }
        }
    }
}
