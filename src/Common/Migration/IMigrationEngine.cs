/*
 * Runs pending migrations; MigrationEngine implements it over IMigration and IMigrationRepository.
 */
namespace Prinerio.Storefront.Connector.Common.Migration;

public interface IMigrationEngine
{
    void Migrate();
}
