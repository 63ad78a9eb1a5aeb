/*
 * Passes each staging table operation straight to IStagingMigrationTool and returns the tool's
 * result unchanged.
 */
using System;
using Prinerio.Storefront.Connector.Features.StagingMigration.Services;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class StagingMigrationService : IStagingMigrationService
    {
        private readonly IStagingMigrationTool _stagingMigrationTool;

        public StagingMigrationService(IStagingMigrationTool stagingMigrationTool)
        {
            // A missing tool fails here at construction rather than on the first call.
            _stagingMigrationTool = stagingMigrationTool ?? throw new ArgumentNullException(nameof(stagingMigrationTool));
        }

        public StagingMigrationTableCount GetCountFromTables()
        {
            return _stagingMigrationTool.GetCountFromTables();
        }

        public bool TablesExistCheck()
        {
            // The tables count as existing whenever the tool returns a count object and as missing
            // when it returns null, so this check does the same work as GetCountFromTables.
            return GetCountFromTables() != null;
        }

        public bool CreateTables()
        {
            return _stagingMigrationTool.CreateTables();
        }

        public bool EmptyTables()
        {
            return _stagingMigrationTool.EmptyTables();
        }

        public bool ClearProcessedTables()
        {
            return _stagingMigrationTool.ClearProcessedTables();
        }
    }
}
