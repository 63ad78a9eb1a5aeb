namespace Prinerio.Storefront.Connector.Tooling;

/// <summary>
/// Represents a column in a table.
/// </summary>
public class Column
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Column"/> class with the specified text.
    /// </summary>
    /// <param name="text">The text content of the column.</param>
    public Column(string text)
    {
        RowType = ColumnType.Text;
        Text = text;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Column"/> class with the specified activity.
    /// </summary>
    /// <param name="activity">The activity associated with the column.</param>
    public Column(Activity activity)
    {
        // A button column leaves Text null, and a text column leaves Activity null. RowType tells
        // which one is set.
        RowType = ColumnType.Button;
        Activity = activity;
    }

    /// <summary>
    /// Gets or sets the type of the column.
    /// </summary>
    public ColumnType RowType { get; set; }

    /// <summary>
    /// Gets or sets the text content of the column.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Gets or sets the activity associated with the column.
    /// </summary>
    public Activity Activity { get; set; }
}
