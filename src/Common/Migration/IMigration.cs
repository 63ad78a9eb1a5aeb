/*
 * One change that MigrationEngine runs, then skips once its class name is recorded as run.
 */
namespace Prinerio.Storefront.Connector.Common.Migration;

public interface IMigration
{
    void Execute();
}
