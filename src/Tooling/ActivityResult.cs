namespace Prinerio.Storefront.Connector.Tooling;

/// <summary>
/// Represents the result of an activity.
/// </summary>
public class ActivityResult
{
    /// <summary>
    /// Gets or sets the message associated with the activity result.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets the error information associated with the activity result.
    /// </summary>
    public string Error { get; set; }
}
