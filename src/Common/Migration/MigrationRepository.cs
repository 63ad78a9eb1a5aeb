/*
 * Backs the engine's run-once check with IKeyValueStorage entries, one per migration name.
 */
using System;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Common.Migration;

/// <summary>
/// Remembers the migrations that ran in the key-value storage, one key each.
/// </summary>
public class MigrationRepository : IMigrationRepository
{
    private const string KeyPrefix = "Migration:";
    private readonly IKeyValueStorage _keyValueStorage;

    public MigrationRepository(IKeyValueStorage keyValueStorage)
    {
        _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
    }

    public bool HasRun(string migration)
    {
        // Any non-null value counts as run; the stored text itself is never read back.
        return _keyValueStorage.Get(KeyPrefix + migration) != null;
    }

    public void MarkAsRun(string migration)
    {
        // The key is, for example, "Migration:InitMigration", and the value is the current UTC
        // time in round-trip ("o") format.
        _keyValueStorage.Set(KeyPrefix + migration, DateTime.UtcNow.ToString("o"));
    }
}
