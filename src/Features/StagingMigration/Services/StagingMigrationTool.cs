/*
 * Creates, empties, clears and counts four SQL tables for staging documents and module sets,
 * spread across two databases. The staging tables use the staging connection string; the
 * module-set tables use the module-set repository connection string. Each operation opens a fresh
 * connection per database and runs raw SQL through Dapper. Table creation checks
 * INFORMATION_SCHEMA before each CREATE and logs and rethrows any failure. The empty, clear and
 * count operations instead catch every exception and report failure as false or null.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Dapper;
using EPiServer.Logging;

namespace Prinerio.Storefront.Connector.Features.StagingMigration.Services
{
    public class StagingMigrationTool : IStagingMigrationTool
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _databaseStagingSettings;
        private readonly IModuleSetRepositorySettings _moduleSetRepositorySettings;
        private readonly ILogger _logger;

        /// <summary>
        /// All four dependencies are required; only the progress logger is kept from the logger
        /// factory.
        /// </summary>
        public StagingMigrationTool(
            IConnectionFactory connectionFactory,
            IDatabaseStagingSettings databaseStagingSettings,
            IModuleSetRepositorySettings moduleSetRepositorySettings,
            IStorefrontLoggerFactory storefrontLoggerFactory)
        {
            if (connectionFactory == null)
            {
                throw new ArgumentNullException("connectionFactory");
            }
            if (databaseStagingSettings == null)
            {
                throw new ArgumentNullException("databaseStagingSettings");
            }
            if (moduleSetRepositorySettings == null)
            {
                throw new ArgumentNullException("moduleSetRepositorySettings");
            }
            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException("storefrontLoggerFactory");
            }

            _connectionFactory = connectionFactory;
            _databaseStagingSettings = databaseStagingSettings;
            _moduleSetRepositorySettings = moduleSetRepositorySettings;
            _logger = storefrontLoggerFactory.ProgressLogger;
        }

        /// <summary>
        /// Creates missing tables in two phases, the staging database first and the module-set
        /// database second. A failure in the first phase is logged and rethrown before the second
        /// starts, so true is returned only when both phases complete.
        /// </summary>
        public bool CreateTables()
        {
            try
            {
                // Each existence check looks in the dbo schema, so a rerun leaves existing tables
                // and their data in place. StagingDocuments is indexed on (Type, StoreId), the
                // filter every repository read and delete starts with. The processes table's
                // composite key allows one marker per document and process name.
                using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
                {
                    //Create Staging Tables
                    connection.Execute(@"
                    IF(NOT Exists(
                        Select * FROM INFORMATION_SCHEMA.TABLES
                        WHERE 
                            TABLE_SCHEMA = 'dbo' 
                            AND TABLE_NAME = 'Storefront_StagingDocuments'))
                    BEGIN
                        CREATE TABLE [Storefront_StagingDocuments] (
                        [Id] int IDENTITY(1,1) NOT NULL,
                        [Key] varchar(255) NOT NULL,
                        [Data] varchar(max) NOT NULL,
                        [Type] int NOT NULL,
                        [StoreId] varchar(255) NOT NULL,
                        [Language] varchar(255) NULL,
                        [Group] varchar(255) NULL,
                        [Set] int NOT NULL,
                        [CreatedUtc] datetime NOT NULL,
                        CONSTRAINT PK_Storefront_StagingDocuments_Id PRIMARY KEY (Id)
                        )

                        CREATE INDEX IDX_Storefront_StagingDocuments_Type_StoreId
                        ON [Storefront_StagingDocuments] (
                            [Type],
                            [StoreId]
                        )
                    END");

                    //Create Staging Processes Tables
                    connection.Execute(@"
                    IF(NOT Exists(
                        Select * FROM INFORMATION_SCHEMA.TABLES
                        WHERE 
                            TABLE_SCHEMA = 'dbo' 
                            AND TABLE_NAME = 'Storefront_StagingDocumentProcesses'))
                    BEGIN
                        CREATE TABLE [Storefront_StagingDocumentProcesses] (
                        [StagingId] int NOT NULL,
                        [ProcessName] varchar(255) NOT NULL,
                        CONSTRAINT PK_Storefront_StagingDocumentProcesses_StagingId_ProcessName PRIMARY KEY (StagingId, ProcessName)
                        )
                    END");
                }
            }
            catch(Exception ex)
            {
                // Logged here and rethrown unchanged, so the caller still sees the original
                // exception.
                _logger.Error("Something went wrong creating staging tables", ex);
                throw;
            }

            try
            {
                // ModuleSetProcesses references ModuleSet through a foreign key, so ModuleSet is
                // created first on this connection.
                using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
                {
                    //Create Storefront Tables
                    connection.Execute(@"
                    IF(NOT Exists(
                        Select * FROM INFORMATION_SCHEMA.TABLES
                        WHERE 
                            TABLE_SCHEMA = 'dbo' 
                            AND TABLE_NAME = 'Storefront_ModuleSet'))
                    BEGIN
                        CREATE TABLE [Storefront_ModuleSet] (
                            [Id] int IDENTITY(1,1) NOT NULL,
                            [Group] varchar(255) NOT NULL,
                            [Set] int NOT NULL,
                            CONSTRAINT PK_Storefront_ModuleSet_Id PRIMARY KEY ([Id])
                        )
                    END");

                    //Create Storefront Processes Tables
                    connection.Execute(@"
                    IF(NOT Exists(
                        Select * FROM INFORMATION_SCHEMA.TABLES
                        WHERE 
                            TABLE_SCHEMA = 'dbo'
                            AND TABLE_NAME = 'Storefront_ModuleSetProcesses'))
                    BEGIN
                        CREATE TABLE [Storefront_ModuleSetProcesses] (
                            [Id] int IDENTITY(1,1) NOT NULL,
                            [ModuleSetId] int FOREIGN KEY REFERENCES Storefront_ModuleSet(Id),
                            [Module] varchar(255) NOT NULL,
                            CONSTRAINT PK_Storefront_ModuleSetProcesses_Id PRIMARY KEY (Id)
                        )
                    END");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Something went wrong creating storefront tables", ex);
                throw;
            }
            
            return true;
        }

        /// <summary>
        /// Removes all rows from the four tables and reports any failure as false instead of
        /// throwing.
        /// </summary>
        public bool EmptyTables()
        {
            try
            {
                using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
                {
                    // TRUNCATE also resets the identity seed, so new staging documents start again
                    // from Id 1.
                    connection.Execute("TRUNCATE TABLE [Storefront_StagingDocuments]");
                    connection.Execute("TRUNCATE TABLE [Storefront_StagingDocumentProcesses]");
                }
                // The two databases are emptied separately, so a failure here leaves the staging
                // tables already empty while the method returns false.
                using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
                {
                    connection.Execute("TRUNCATE TABLE [Storefront_ModuleSetProcesses]");
                    // ModuleSet is cleared with DELETE because SQL Server does not allow TRUNCATE
                    // on a table that a foreign key references. CHECKIDENT with RESEED 0 then
                    // gives the next insert Id 1.
                    connection.Execute(@"
                                        DELETE FROM [Storefront_ModuleSet]
                                        DBCC CHECKIDENT ([Storefront_ModuleSet], RESEED, 0)
                    ");
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Truncates only the two process-marker tables, so staged documents are again returned to
        /// every process while the data itself stays. Returns false on any exception.
        /// </summary>
        public bool ClearProcessedTables()
        {
            try
            {
                using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
                {
                    connection.Execute("TRUNCATE TABLE [Storefront_StagingDocumentProcesses]");
                }
                using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
                {
                    connection.Execute("TRUNCATE TABLE [Storefront_ModuleSetProcesses]");
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Counts rows in all four tables across both databases. Any failure, such as a missing
        /// table or an unreachable database, yields null rather than partial counts.
        /// </summary>
        public StagingMigrationTableCount GetCountFromTables()
        {
            try
            {
                int totalDocuments;
                int totalModuleSets;
                int totalModuleSetsProcessed;
                int totalDocumentsProcessed;

                using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
                {
                    totalDocuments = connection.Query<int>("SELECT COUNT(Id) FROM [Storefront_StagingDocuments]").Single();
                    // This counts marker rows, so one document handled by two processes counts
                    // twice.
                    totalDocumentsProcessed = connection.Query<int>("SELECT COUNT(StagingId) FROM [Storefront_StagingDocumentProcesses]").Single();
                }
                using (var connection = _connectionFactory.CreateAndOpen(_moduleSetRepositorySettings.ConnectionString))
                {
                    totalModuleSets = connection.Query<int>("SELECT COUNT(Id) FROM [Storefront_ModuleSet]").Single();
                    totalModuleSetsProcessed = connection.Query<int>("SELECT COUNT(Id) FROM [Storefront_ModuleSetProcesses]").Single();
                }

                return new StagingMigrationTableCount
                {
                    TotalDocuments = totalDocuments,
                    TotalDocumentsProcessed = totalDocumentsProcessed,
                    TotalModuleSets = totalModuleSets,
                    TotalModuleSetsProcessed = totalModuleSetsProcessed
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
