/*
 * Patches the catalogs made by the transformer before they are written. It sets a fixed currency
 * and weight base, takes the default language from ILanguageInformation, and makes the catalog's
 * language list match the channel's languages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CatalogLocalePatcher<TStoreDto, TCatalogContent> : IPatcher<TStoreDto, TCatalogContent>
        where TStoreDto : IStoreDto
        where TCatalogContent : CatalogContent
    {
        private readonly ILanguageInformation _languageInformation;

        public CatalogLocalePatcher(ILanguageInformation languageInformation)
        {
            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            _languageInformation = languageInformation;
        }

        public IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> Patch(
            ImportContext context,
            IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            // This is an iterator, so nothing is patched until the caller enumerates the result.
            // Each catalog is patched just before it is yielded.
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    // "SEK" and "kgs" are fixed here. Every imported catalog gets them, whatever
                    // the store data holds.
                    transformedItem.Target.DefaultCurrency = "SEK";
                    transformedItem.Target.DefaultLanguage = _languageInformation.DefaultLanguage;
                    transformedItem.Target.WeightBase = "kgs";

                    SetLanguages(transformedItem.Target, _languageInformation.Languages);

                    return transformedItem;
                });
            }
        }

        /// <summary>
        /// Compares languages case-insensitively and edits the list in place. Kept entries stay in
        /// their original order and casing, and new ones go at the end. Example: existing [en, de]
        /// and channel [sv, EN] give [en, sv].
        /// </summary>
        private static void SetLanguages(TCatalogContent catalog, IReadOnlyCollection<string> languages)
        {
            var hashedLanguages = languages.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var existingLanguages = catalog.CatalogLanguages.ToHashSet(StringComparer.OrdinalIgnoreCase);

            // build list of new languages, for later
            var newLanguages = languages.Where(l => !existingLanguages.Contains(l));

            // remove existing languages not in channel
            for (var i = catalog.CatalogLanguages.Count - 1; i >= 0; i--)
            {
                var language = catalog.CatalogLanguages[i];

                if (!hashedLanguages.Contains(language))
                {
                    catalog.CatalogLanguages.RemoveAt(i);
                }
            }

            // add new languages to the end of the list
            foreach (var language in newLanguages)
            {
                catalog.CatalogLanguages.Add(language);
            }
        }
    }
}
