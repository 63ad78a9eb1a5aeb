/*
 * Records and checks, by migration name, which migrations have already run.
 */
namespace Prinerio.Storefront.Connector.Common.Migration;

public interface IMigrationRepository
{
    bool HasRun(string migration);
    void MarkAsRun(string migration);
}
