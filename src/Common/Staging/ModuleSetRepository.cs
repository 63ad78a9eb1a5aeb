/*
 * Keeps numbered import sets per group in Storefront_ModuleSet and records in
 * Storefront_ModuleSetProcesses which modules have processed each set. CreateSet appends the next
 * number, each module asks for its current set, and MarkSetAsProcessed moves that module past it.
 * Every method opens its own connection through the factory and runs Dapper queries with the
 * configured command timeout.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Prinerio.Storefront.Connector.Settings;
using Dapper;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class ModuleSetRepository : IModuleSetRepository
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IModuleSetRepositorySettings _moduleSetRepositorySettings;

        public ModuleSetRepository(
            IConnectionFactory connectionFactory,
            IModuleSetRepositorySettings moduleSetRepositorySettings)
        {
            if (connectionFactory == null) { throw new ArgumentNullException("connectionFactory"); }
            if (moduleSetRepositorySettings == null) { throw new ArgumentNullException("moduleSetRepositorySettings"); }

            // Settings are checked before any field is assigned, so a bad configuration fails
            // construction rather than the first query.
            VerifySettings(moduleSetRepositorySettings);

            _connectionFactory = connectionFactory;
            _moduleSetRepositorySettings = moduleSetRepositorySettings;
        }

        private void VerifySettings(IModuleSetRepositorySettings moduleSetRepositorySettings)
        {
            if (string.IsNullOrEmpty(moduleSetRepositorySettings.ConnectionString))
            {
                throw new InvalidConfigurationException("Invalid configuration for moduleSetRepositorySettings.ConnectionString");
            }

            // A null timeout is passed through unchanged and 0 is accepted, which ADO.NET treats
            // as no time limit; only negative values are rejected.
            if (moduleSetRepositorySettings.CommandTimeout != null && moduleSetRepositorySettings.CommandTimeout < 0)
            {
                throw new InvalidConfigurationException("Invalid configuration for moduleSetRepositorySettings.CommandTimeout. Value must be 0 or greater");
            }
        }

        /// <summary>
        /// Records that a module has finished a set of a group; the NOT EXISTS check means a
        /// repeated call for the same group, set and module adds no second row.
        /// </summary>
        public void MarkSetAsProcessed(string group, int set, string module)
        {
            const string query =
                @"DECLARE @ModuleSetId int
                    SELECT TOP 1 @ModuleSetId = [Storefront_ModuleSet].[Id]
                    FROM [Storefront_ModuleSet]
                    WHERE [Storefront_ModuleSet].[Group] = @Group
                    AND [Storefront_ModuleSet].[Set] = @Set

                    IF NOT EXISTS
                    (
                        SELECT *
                        FROM [Storefront_ModuleSetProcesses]
                        WHERE [Storefront_ModuleSetProcesses].[ModuleSetId] = @ModuleSetId
                        AND [Storefront_ModuleSetProcesses].[Module] = @Module
                    )
                    INSERT INTO [Storefront_ModuleSetProcesses]
                    (
                        [Storefront_ModuleSetProcesses].[ModuleSetId],
                        [Storefront_ModuleSetProcesses].[Module]
                    )
                    VALUES
                    (
                        @ModuleSetId,
                        @Module
                    )";


            using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
            {
                connection.Execute(query, new { Group = group, Set = set, Module = module }, commandTimeout: _moduleSetRepositorySettings.CommandTimeout);
            }
        }

        public void WriteNewSet(string group, int set)
        {
            const string query =
                @"INSERT INTO [Storefront_ModuleSet] (
                        [Group],
                        [Set]
                    ) VALUES (
                        @Group,
                        @Set
                    )";

            using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
            {
                connection.Execute(query, new { Group = group, Set = set }, commandTimeout: _moduleSetRepositorySettings.CommandTimeout);
            }
        }

        /// <summary>
        /// Picks the number after the group's highest and inserts it: with sets 1 to 4 present this
        /// writes and returns 5, and for an empty group it returns 1.
        /// </summary>
        public int CreateSet(string group)
        {
            var set = GetNextSet(group);
            WriteNewSet(group, set);
            return set;
        }

        public void MarkSetAsReadyForProcessing(int set)
        {
            // A set is ready for processing once its row is in [Storefront_ModuleSet] (written by CreateSet);
            // the tables hold no other state for it.
        }

        /// <summary>
        /// Returns the module's oldest unprocessed set, or else the group's highest set. With sets
        /// 1, 2 and 3 and the module done with 1 and 2, it returns 3; with all three done it also
        /// returns 3; with no sets in the group it returns 0.
        /// </summary>
        public int GetCurrentSet(string group, string module)
        {
            return TryGetCurrentSet(group, module, out var set) ? set : GetLastSet(group);
        }

        public bool TryGetCurrentSet(string group, string module, out int set)
        {
            // Chooses the lowest set number in the group that has no process row for this module,
            // ordered ascending so sets are handled oldest first.
            const string query =
                @"SELECT TOP 1 [Storefront_ModuleSet].[Set]
                    FROM [Storefront_ModuleSet] 
                    WHERE [Storefront_ModuleSet].[Group] = @Group
                    AND NOT EXISTS(
                        SELECT TOP 1 [Storefront_ModuleSetProcesses].[ModuleSetId]
                        FROM [Storefront_ModuleSetProcesses]
                        WHERE [Storefront_ModuleSetProcesses].[ModuleSetId] = [Storefront_ModuleSet].[Id]
                        AND [Storefront_ModuleSetProcesses].[Module] = @Module

                    )
                    ORDER BY [Storefront_ModuleSet].[Set] ASC";

            using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
            {
                // FirstOrDefault yields 0 when no set is left and the return value reads 0 as not
                // found, so a set numbered 0 would count as missing; CreateSet numbering starts at
                // 1.
                set = connection.Query<int>(query, new { Group = group, Module = module}, commandTimeout: _moduleSetRepositorySettings.CommandTimeout).FirstOrDefault();
            }

            return set != 0;
        }

        public int GetNextSet(string group)
        {
            return GetLastSet(group) + 1;
        }

        /// <summary>
        /// Highest set number in the group, or 0 when the group has none, since FirstOrDefault on
        /// an empty result gives the default int.
        /// </summary>
        private int GetLastSet(string group)
        {
            var query =
                @"SELECT TOP 1 [Set]
                    FROM [Storefront_ModuleSet]
                    WHERE [Group] = @Group
                    ORDER BY [Set] Desc";

            int result;
            using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
            {
                result = connection.Query<int>(query, new {Group = group}, commandTimeout: _moduleSetRepositorySettings.CommandTimeout).FirstOrDefault();
            }

            return result;
        }
    }
}
