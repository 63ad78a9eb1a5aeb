namespace Prinerio.Storefront.Connector.Tooling;

using System.Collections.Generic;

/// <summary>
/// Represents a row of columns.
/// </summary>
public class Row
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Row"/> class with the specified columns.
    /// </summary>
    /// <param name="columns">The columns to be assigned to the row.</param>
    public Row(List<Column> columns)
    {
        // Keeps the caller's list itself, not a copy, so later changes to it show in Columns; null
        // is accepted.
        Columns = columns;
    }

    /// <summary>
    /// Gets or sets the columns in the row.
    /// </summary>
    public List<Column> Columns { get; set; }
}
