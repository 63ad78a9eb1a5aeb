namespace Prinerio.Storefront.Connector.Settings;

/// <summary>
/// Represents the configuration for a language.
/// </summary>
public class LanguageConfiguration : ILanguageConfiguration
{
    /// <summary>
    /// Gets or sets the name of the language.
    /// </summary>
    public string Name { get; set; }
}
