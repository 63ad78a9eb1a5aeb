/*
 * Checks that the two SQL-backed repositories reject bad settings when they are constructed, each
 * throwing InvalidConfigurationException with an exact message that names the faulty setting. With
 * valid settings, construction must succeed, and the SqlException from a server that cannot be
 * reached must surface from each method call unchanged.
 */
using System;
using System.Data.SqlClient;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Settings;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Staging
{
    public class SqlRepositoryTests
    {
        // No SQL Server listens here: port 1 of this machine refuses the connection.
        private const string ThisMachine = "Server=127.0.0.1,1;Database=Storefront;Connect Timeout=1;User Id=x;Password=y";

        /// <summary>
        /// The first two rows expect the connection-string message whether the timeout is null or
        /// valid. The third row uses a usable string so that only the timeout of -1 is at fault.
        /// </summary>
        [Theory]
        [InlineData(null, null, "Invalid configuration for databaseStagingSettings.ConnectionString")]
        [InlineData("", 30, "Invalid configuration for databaseStagingSettings.ConnectionString")]
        [InlineData(ThisMachine, -1, "Invalid configuration for databaseStagingSettings.CommandTimeout. Value must be 0 or greater")]
        public void DatabaseStagingRepositoryRefusesInvalidSettings(string connectionString, int? commandTimeout, string message)
        {
            var settings = new DatabaseStagingSettings { ConnectionString = connectionString, CommandTimeout = commandTimeout };
            // Only the constructor runs inside Assert.Throws, so the settings check must happen
            // there and not wait for the first query.
            var exception = Assert.Throws<InvalidConfigurationException>(() => new DatabaseStagingRepository(new SqlConnectionFactory(), settings));
            Assert.Equal(message, exception.Message);
        }

        [Theory]
        [InlineData(null, null, "Invalid configuration for moduleSetRepositorySettings.ConnectionString")]
        [InlineData("", 30, "Invalid configuration for moduleSetRepositorySettings.ConnectionString")]
        [InlineData(ThisMachine, -1, "Invalid configuration for moduleSetRepositorySettings.CommandTimeout. Value must be 0 or greater")]
        public void ModuleSetRepositoryRefusesInvalidSettings(string connectionString, int? commandTimeout, string message)
        {
            var settings = new ModuleSetRepositorySettings { ConnectionString = connectionString, CommandTimeout = commandTimeout };
            var exception = Assert.Throws<InvalidConfigurationException>(() => new ModuleSetRepository(new SqlConnectionFactory(), settings));
            Assert.Equal(message, exception.Message);
        }

        /// <summary>
        /// Construction stays outside Record.Exception, so it must not throw with these settings,
        /// which also shows that a CommandTimeout of 0 is accepted.
        /// </summary>
        [Fact]
        public void CallsAgainstThisMachineFailWithTheSqlClientsConnectionError()
        {
            var staging = new DatabaseStagingRepository(new SqlConnectionFactory(), new DatabaseStagingSettings { ConnectionString = ThisMachine, CommandTimeout = 0 });
            var moduleSets = new ModuleSetRepository(new SqlConnectionFactory(), new ModuleSetRepositorySettings { ConnectionString = ThisMachine, CommandTimeout = 0 });

            foreach (var call in new Action[]
            {
                () => staging.GetAllOfType(StagingType.Product, "store1", "ProductTask"),
                () => moduleSets.CreateSet("shop"),
                () => moduleSets.TryGetCurrentSet("shop", "Catalog", out _)
            })
            {
                // Record.Exception returns null when a call does not throw, which makes IsType
                // fail. Each call is recorded separately, so every one of them is checked.
                Assert.IsType<SqlException>(Record.Exception(call));
            }
        }
    }
}
