/*
 * A migration whose only work is delegated to the staging migration tool, run by the engine under
 * the name InitMigration.
 */
using System;
using Prinerio.Storefront.Connector.Features.StagingMigration.Services;

namespace Prinerio.Storefront.Connector.Common.Migration;

/// <summary>
/// Creates the staging and module set tables (StagingMigrationTool.CreateTables).
/// </summary>
public class InitMigration : IMigration
{
    private readonly IStagingMigrationTool _stagingMigrationTool;

    public InitMigration(IStagingMigrationTool stagingMigrationTool)
    {
        // A null tool fails at construction rather than when Execute runs.
        _stagingMigrationTool = stagingMigrationTool ?? throw new ArgumentNullException(nameof(stagingMigrationTool));
    }

    public void Execute()
    {
        _stagingMigrationTool.CreateTables();
    }
}
