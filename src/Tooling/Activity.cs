namespace Prinerio.Storefront.Connector.Tooling;

using System;

/// <summary>
/// Represents an activity that can be displayed or executed by a tool.
/// </summary>
public class Activity
{
    /// <summary>
    /// Gets or sets the name of the activity.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the icon associated with the activity.
    /// </summary>
    public string Icon { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the activity is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the action to be performed when the activity is executed.
    /// </summary>
    public Func<string, ActivityResult> Action { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the activity.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets custom data associated with the activity.
    /// </summary>
    public string CustomData { get; set; }
}
