/*
 * Builds SQL Server connections from a connection string; CreateAndOpen returns a connection
 * already opened, which the caller must dispose.
 */
using System.Data.SqlClient;

namespace Prinerio.Storefront.Connector
{
    public class SqlConnectionFactory : IConnectionFactory
    {
        public SqlConnection Create(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public SqlConnection CreateAndOpen(string connectionString)
        {
            var connection = Create(connectionString);
            connection.Open();
            return connection;
        }
    }
}
