// Stand-in for EPiServer CMS: language selectors and their factory.
using System.Globalization;

namespace EPiServer.Core
{
    public interface ILanguageSelector
    {
        string LanguageBranch { get; }

        CultureInfo Language { get; }
    }

    public class LanguageSelector : ILanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch ?? string.Empty;
        }

        public string LanguageBranch { get; }

        public CultureInfo Language => LanguageBranch.Length == 0 ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(LanguageBranch);
    }

    public class LanguageSelectorFactory
    {
        public virtual LanguageSelector Create(string language) => new LanguageSelector(language);
    }
}
