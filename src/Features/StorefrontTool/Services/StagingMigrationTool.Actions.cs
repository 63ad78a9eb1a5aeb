/*
 * Wraps the staging service's table operations as tool actions. Each one passes HandleError a
 * delegate that yields null when the service reports success. When the service returns false, the
 * delegate throws InvalidOperationException with a message naming the failed step. A false result
 * and an exception thrown by the service therefore reach HandleError the same way.
 */
using System;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Models;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Services
{
    public partial class StagingMigrationTool
    {
        private ActivityResult EmptyTables()
        {
            return HandleError(() => _stagingMigrationService.EmptyTables() ? null : throw new InvalidOperationException("The tables could not be emptied."));
        }

        private ActivityResult ClearProcessedTables()
        {
            return HandleError(() => _stagingMigrationService.ClearProcessedTables() ? null : throw new InvalidOperationException("The processed tables could not be cleared."));
        }

        private ActivityResult CreateTables()
        {
            return HandleError(() => _stagingMigrationService.CreateTables() ? null : throw new InvalidOperationException("The tables could not be created."));
        }
    }
}
