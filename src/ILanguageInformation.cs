/*
 * Exposes the language names of a channel, plus a default language.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector {
    public interface ILanguageInformation {
        IReadOnlyCollection<string> Languages { get; }
        string DefaultLanguage { get; }
    }
}
