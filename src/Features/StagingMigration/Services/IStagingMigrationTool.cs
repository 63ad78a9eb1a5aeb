/*
 * Creates, empties, clears and counts the staging tables, with each action reporting success as a
 * bool.
 */
namespace Prinerio.Storefront.Connector.Features.StagingMigration.Services
{
    public interface IStagingMigrationTool
    {
        bool CreateTables();
        bool EmptyTables();
        bool ClearProcessedTables();
        StagingMigrationTableCount GetCountFromTables();
    }
}
