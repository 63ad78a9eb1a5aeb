/*
 * For each migration, checks the repository for its class name, runs it if the name is absent,
 * then records the name. Names already recorded are skipped.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Migration;

/// <summary>
/// Runs the registered migrations in the order of their registration, each once.
/// </summary>
public class MigrationEngine : IMigrationEngine
{
    private readonly IEnumerable<IMigration> _migrations;
    private readonly IMigrationRepository _migrationRepository;

    public MigrationEngine(IEnumerable<IMigration> migrations, IMigrationRepository migrationRepository)
    {
        _migrations = migrations ?? throw new ArgumentNullException(nameof(migrations));
        _migrationRepository = migrationRepository ?? throw new ArgumentNullException(nameof(migrationRepository));
    }

    public void Migrate()
    {
        foreach (var migration in _migrations)
        {
            // The key is the short class name without its namespace, so renaming a class makes it
            // run again, and two classes with the same name share one record.
            var name = migration.GetType().Name;
            if (_migrationRepository.HasRun(name))
            {
                continue;
            }

            // Marked only after Execute returns. If Execute throws, the loop stops, later
            // migrations do not run, and the failed one is tried again on the next Migrate.
            migration.Execute();
            _migrationRepository.MarkAsRun(name);
        }
    }
}
