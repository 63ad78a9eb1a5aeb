/*
 * Builds SQL connections from a connection string, either unopened or already opened.
 */
using System.Data.SqlClient;

namespace Prinerio.Storefront.Connector
{
    public interface IConnectionFactory
    {
        SqlConnection Create(string connectionString);
        SqlConnection CreateAndOpen(string connectionString);
    }
}
