/*
 * Contract for checking, counting, creating, emptying and clearing the staging migration tables;
 * the bool results report success.
 */
using Prinerio.Storefront.Connector.Features.StagingMigration.Services;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStagingMigrationService
    {
        StagingMigrationTableCount GetCountFromTables();
        bool TablesExistCheck();
        bool CreateTables();
        bool EmptyTables();
        bool ClearProcessedTables();
    }
}
