/*
 * Admin-menu page, open only to the CmsAdmins role, that shows the staging and module-set table
 * counts and lets an administrator create or empty those tables. Every action renders the same
 * Index view with a model rebuilt from fresh counts, so the page shows the state after any create
 * or empty step. The POST actions require an anti-forgery token.
 */
using System.Web.Mvc;
using Prinerio.Storefront.Connector.Features.StagingMigration.Models;
using Prinerio.Storefront.Connector.Features.StagingMigration.Services;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector.Features.StagingMigration.Controllers
{
    [GuiPlugIn(Area = PlugInArea.AdminMenu, Url = "/StagingMigration/Index", DisplayName = "[Prinerio Storefront] Staging migration tool", SortIndex = 10)]
    [Authorize(Roles = "CmsAdmins")]
    public class StagingMigrationController : Controller
    {
        private readonly IStagingMigrationTool _stagingMigrationTool;

        /// <summary>
        /// The parameterless constructor resolves the tool from the global service locator.
        /// </summary>
        public StagingMigrationController()
        {
            _stagingMigrationTool = ServiceLocator.Current.GetInstance<IStagingMigrationTool>();
        }

        [HttpGet]
        public ActionResult Index()
        {
            return View("Features/StagingMigration/Views/Index", CreateViewModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CreateTables()
        {
            // Counts are read after the create call, so TablesExist reflects the tables just
            // created.
            var creationSuccess = _stagingMigrationTool.CreateTables();

            var viewModel = CreateViewModel();
            viewModel.CreationSuccess = creationSuccess;
            viewModel.TryedToCreateTables = true;

            return View("Features/StagingMigration/Views/Index", viewModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EmptyTables()
        {
            var emptySuccess = _stagingMigrationTool.EmptyTables();

            var viewModel = CreateViewModel();
            viewModel.EmptySuccess = emptySuccess;

            return View("Features/StagingMigration/Views/Index", viewModel);
        }

        /// <summary>
        /// GetCountFromTables returns null when any count query fails, for example before the
        /// tables exist. In that case the counts stay zero and TablesExist stays false.
        /// </summary>
        private StagingMigrationViewModel CreateViewModel()
        {
            var viewModel = new StagingMigrationViewModel();
            var stagingMigrationCounts = _stagingMigrationTool.GetCountFromTables();

            if (stagingMigrationCounts != null)
            {
                viewModel.TotalDocuments = stagingMigrationCounts.TotalDocuments;
                viewModel.TotalDocumentsProcessed = stagingMigrationCounts.TotalDocumentsProcessed;
                viewModel.TotalModuleSets = stagingMigrationCounts.TotalModuleSets;
                viewModel.TotalModuleSetsProcessed = stagingMigrationCounts.TotalModuleSetsProcessed;
                viewModel.TablesExist = true;
            }
            
            return viewModel;
        }
    }
}
