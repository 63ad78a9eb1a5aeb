/*
 * Checks that imports refuse to start without a valid Prinerio-Storefront.license in the
 * application base directory. The scheduled job is tried with no file and with a license it must
 * reject, and the runner is checked before it imports anything. Each test builds a CatalogSite
 * first and deletes the license file afterwards, so the file is absent whatever the setup did.
 */
using System;
using System.IO;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Licensing
{
    using InvalidLicenseException = Prinerio.Storefront.Connector.Licensing.InvalidLicenseException;

    public class LicenseCheckTests
    {
        /// <summary>
        /// Fixed path shared by both tests. Each one deletes the file before its asserts.
        /// </summary>
        private static readonly string LicensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Prinerio-Storefront.license");

        [Fact]
        public void ScheduledJobRefusesAMissingOrForeignLicense()
        {
            new CatalogSite();
            File.Delete(LicensePath);

            // Without the file, Execute throws the not-found message.
            var missing = Assert.Throws<InvalidLicenseException>(() => new CatalogImportJob().Execute());
            Assert.Contains("Your Prinerio Storefront license was not found", missing.Message);

            try
            {
                // A well-formed license document that the job must still reject as invalid.
                File.WriteAllText(LicensePath, "<license id=\"00000000-0000-0000-0000-000000000001\" expiration=\"2099-01-01T00:00:00\" type=\"Standard\"><name>someone</name></license>");
                var foreign = Assert.Throws<InvalidLicenseException>(() => new CatalogImportJob().Execute());
                Assert.Contains("Your Prinerio Storefront license is invalid", foreign.Message);
            }
            finally
            {
                // The file is removed even if an assertion fails, so no later test sees it.
                File.Delete(LicensePath);
            }
        }

        [Fact]
        public void RunnerChecksTheLicenseBeforeImporting()
        {
            var site = new CatalogSite();
            // The runner must be initialized with the site's bootstrapper and container before
            // Run. Only after that is the file removed.
            StorefrontRunner.Initialize(new CatalogSite.SiteBootstrapper(site), site.Container);
            File.Delete(LicensePath);

            // Run throws the license exception for the catalog module instead of importing.
            var exception = Assert.Throws<InvalidLicenseException>(() => StorefrontRunner.Run(site.Container, ImportModules.Catalog));
            Assert.Contains("Your Prinerio Storefront license was not found", exception.Message);
        }
    }
}
