namespace Prinerio.Storefront.Connector.Settings;

using System.Collections.Generic;

/// <summary>
/// Represents the configuration for a module.
/// </summary>
public class ModuleConfiguration : IModuleConfiguration
{
    /// <summary>
    /// Gets or sets the name of the module.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the group to which the module belongs.
    /// </summary>
    public string Group { get; set; }

    /// <summary>
    /// Gets or sets the collection of channel configurations for the module.
    /// </summary>
    public IReadOnlyCollection<IChannelConfiguration> Channels { get; set; }
}
