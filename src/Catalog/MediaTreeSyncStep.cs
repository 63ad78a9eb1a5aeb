/*
 * Import step that mirrors the catalog category tree into the asset folder tree for the import's
 * language. Execute builds a language selector from the context language and passes it to the
 * media hierarchy service's SynchronizeMediaTree, which creates any missing folders.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Core;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaTreeSyncStep : IImportStep
    {
        private readonly IMediaHierarchyService _mediaHierarchyService;
        private readonly LanguageSelectorFactory _languageSelectorFactory;

        public MediaTreeSyncStep(IMediaHierarchyService mediaHierarchyService, LanguageSelectorFactory languageSelectorFactory)
        {
            if (mediaHierarchyService == null)
                throw new ArgumentNullException("mediaHierarchyService");

            if (languageSelectorFactory == null)
                throw new ArgumentNullException("languageSelectorFactory");

            _mediaHierarchyService = mediaHierarchyService;
            _languageSelectorFactory = languageSelectorFactory;
        }

        public string StepName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            // A new selector is built on every run, so each import uses its own language.
            var languageSelector = _languageSelectorFactory.Create(context.Language);
            _mediaHierarchyService.SynchronizeMediaTree(languageSelector);
        }
    }
}
