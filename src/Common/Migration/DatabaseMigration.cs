namespace Prinerio.Storefront.Connector.Common.Migration;

/// <summary>
/// Brings the database from the tables InitMigration creates to the ones the repositories use.
/// They are the same tables and columns, so there is nothing to change.
/// </summary>
public class DatabaseMigration : IMigration
{
    /// <summary>
    /// Does nothing, yet MigrationEngine still records it as run.
    /// </summary>
    public void Execute()
    {
    }
}
