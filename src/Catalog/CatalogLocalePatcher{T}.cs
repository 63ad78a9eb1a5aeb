/*
 * Stamps each transformed catalog with fixed catalog-wide settings and brings its language list in
 * line with the configured languages. Patch is a lazy iterator, so nothing changes until the
 * caller enumerates its result. Each item is changed in place and returned as the same object
 * inside one profiled step. SetLanguages matches languages without regard to case, removing
 * languages first and adding them second.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using Mediachase.Commerce.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CatalogLocalePatcher<T> : IPatcher<OnlineChannelDto, T> where T : CatalogContent
    {
        private readonly ILanguageInformation _languageInformation;

        public CatalogLocalePatcher(ILanguageInformation languageInformation)
        {
            if (languageInformation == null)
            {
                throw new ArgumentNullException("languageInformation");
            }

            _languageInformation = languageInformation;
        }

        public IEnumerable<TransformedItem<OnlineChannelDto, T>> Patch(ImportContext context, IEnumerable<TransformedItem<OnlineChannelDto, T>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    // Currency and weight base are fixed literals here and are not taken from the
                    // import context or the language information.
                    transformedItem.Target.DefaultCurrency = "SEK";
                    transformedItem.Target.DefaultLanguage = _languageInformation.DefaultLanguage;
                    transformedItem.Target.WeightBase = "kgs";

                    SetLanguages(transformedItem.Target, _languageInformation.Languages);

                    return transformedItem;
                });
            }
        }

        private static void SetLanguages(T catalog, IReadOnlyCollection<string> languages)
        {
            // Both sets ignore case, so a catalog language "DE" matches a configured "de" and is
            // kept as written rather than replaced.
            var languagesHashSet = languages.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var existingLanguages = catalog.CatalogLanguages.ToHashSet(StringComparer.OrdinalIgnoreCase);

            // This lazy query first runs in the add loop below, and it tests against the snapshot
            // taken before removals. Example: catalog [en, DE, fr] with configured [de, sv]
            // becomes [DE, sv], since en and fr are removed and sv is appended.
            var languagesToAdd = languages.Where(l => !existingLanguages.Contains(l));

            // iterate in reverse when modifying the collection while iterating
            for (int i = catalog.CatalogLanguages.Count - 1; i >= 0; i--)
            {
                string language = catalog.CatalogLanguages[i];
                if (!languagesHashSet.Contains(language))
                {
                    catalog.CatalogLanguages.RemoveAt(i);
                }
            }

            foreach (var language in languagesToAdd)
            {
                catalog.CatalogLanguages.Add(language);
            }
        }
    }
}
