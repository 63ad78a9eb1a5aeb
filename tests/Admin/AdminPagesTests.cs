/*
 * Tests the storefront connector's two admin pages, the tools page and the staging migration page,
 * by calling their controllers directly, with no SQL Server reachable. Every test first constructs
 * a CatalogSite. The checks cover four areas: the views are served through
 * StorefrontVirtualPathProvider, the activities are listed, each activity reports its error
 * without a database, and posts lacking an anti-forgery token are refused. The anti-forgery test
 * sets the static HttpContext.Current for each action and clears it at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Prinerio.Storefront.Connector.Features;
using Prinerio.Storefront.Connector.Features.StagingMigration.Controllers;
using Prinerio.Storefront.Connector.Features.StagingMigration.Models;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Controllers;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Models;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Admin
{
    public class AdminPagesTests
    {
        /// <summary>
        /// Activity ids of the staging migration tool, in the order the tools page lists them (see
        /// the test at 768).
        /// </summary>
        private static readonly Guid EmptyTables = new Guid("558F63C7-C862-46D9-A175-C7D1B982709A");
        private static readonly Guid ClearProcessedTables = new Guid("C9EA9E6C-6152-44EF-83D8-49048943CCC4");
        private static readonly Guid CreateTables = new Guid("0EDD69DF-8443-4A95-8DE7-E5A59892CBD8");

        [Fact]
        public void EachPagesViewIsFoundEmbeddedThroughTheVirtualPathProvider()
        {
            new CatalogSite();
            var provider = new StorefrontVirtualPathProvider();

            // For each Index result, the view name is turned into the path the view engine tries
            // first. The provider must have that file, and its first line must declare the exact
            // model type the action returns, so renaming a view or a model breaks this test.
            foreach (var (controller, result) in new[]
            {
                ("StorefrontTool", (ViewResult)new StorefrontToolController().Index()),
                ("StagingMigration", (ViewResult)new StagingMigrationController().Index())
            })
            {
                // The view engine's first location for a view name: ~/Views/{controller}/{name}.cshtml
                var path = $"~/Views/{controller}/{result.ViewName}.cshtml";
                Assert.True(provider.FileExists(path), path);
                using (var reader = new StreamReader(provider.GetFile(path).Open()))
                {
                    Assert.Equal("@model " + result.Model.GetType().FullName, reader.ReadLine());
                }
            }
            // A path that is not embedded must be reported missing, so FileExists cannot simply
            // answer true for anything under ~/Views.
            Assert.False(provider.FileExists("~/Views/StorefrontTool/Features/StorefrontTool/Views/Missing.cshtml"));
        }

        [Fact]
        public void ToolsPageListsTheStagingMigrationToolWithItsActivitiesAndNoCountsWithoutTheTables()
        {
            new CatalogSite();

            var model = (StorefrontToolViewModel)((ViewResult)new StorefrontToolController().Index()).Model;

            var tool = model.ViewModels.Single();
            Assert.Equal("Staging Migration Tool", tool.Name);
            Assert.Empty(tool.Output);
            // With no tables present, only "Create tables" is enabled. The tuple sequence also
            // pins the order of the activities.
            Assert.Equal(new[] { ("Empty tables", false), ("Clear processed tables", false), ("Create tables", true) },
                tool.Activities.Select(x => (x.Name, x.Enabled)));
            Assert.Equal(new[] { EmptyTables, ClearProcessedTables, CreateTables }, tool.Activities.Select(x => x.Id));
        }

        [Fact]
        public void ExecuteShowsEachActivitysErrorWithoutSqlServer()
        {
            var site = new CatalogSite();
            // Opens the configured connection string itself to capture the SqlException message of
            // this environment. If a SQL Server is reachable, the IsType assertion fails.
            var connectionError = Record.Exception(() => new SqlConnection(site.Get<IDatabaseStagingSettings>().ConnectionString).Open());
            Assert.IsType<SqlException>(connectionError);

            // Create tables passes on the raw connection error, while the other two activities
            // show their own fixed text. In every case Message stays null and the tool is still
            // listed.
            foreach (var (id, error) in new[]
            {
                (CreateTables, connectionError.Message),
                (EmptyTables, "The tables could not be emptied."),
                (ClearProcessedTables, "The processed tables could not be cleared.")
            })
            {
                var model = (StorefrontToolViewModel)((ViewResult)new StorefrontToolController().Execute(id)).Model;
                Assert.Equal((null, error), (model.Message, model.Error));
                Assert.Equal("Staging Migration Tool", model.ViewModels.Single().Name);
            }
        }

        [Fact]
        public void ExecuteOfAnUnknownActivityFails()
        {
            new CatalogSite();
            var id = Guid.NewGuid();

            // An unknown id is not turned into a model error. The KeyNotFoundException escapes
            // Execute, and its message names the id.
            var exception = Assert.Throws<KeyNotFoundException>(() => new StorefrontToolController().Execute(id));
            Assert.Equal($"Activity with id {id} could not be found.", exception.Message);
        }

        [Fact]
        public void EachActionRefusesAPostWithoutTheFormsAntiForgeryToken()
        {
            new CatalogSite();

            // Each action must refuse a post from a user in CmsAdmins that carries no anti-forgery
            // token. The id goes in the query string, the third argument of HttpRequest.
            foreach (var (controller, action) in new (ControllerBase, string)[]
            {
                (new StorefrontToolController(), "Execute"), (new StagingMigrationController(), "EmptyTables"), (new StagingMigrationController(), "CreateTables")
            })
            {
                // An administrator's post that carries no token, as one from another site would.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/" + action, "id=" + CreateTables), new HttpResponse(TextWriter.Null))
                {
                    User = new GenericPrincipal(new GenericIdentity("admin"), new[] { "CmsAdmins" })
                };
                // Post wraps the real context, so the invoker sees the method as POST while
                // everything else comes from HttpContext.Current.
                var context = new ControllerContext(new Post(HttpContext.Current), new RouteData(), controller);

                // Record.Exception gives null if the action runs, so a missing refusal fails the
                // assertion below with a null name.
                var refusal = Record.Exception(() => new ControllerActionInvoker().InvokeAction(context, action));

                Assert.Equal("HttpAntiForgeryException", refusal?.GetType().Name);
            }
            // HttpContext.Current is static, so it is cleared here to keep the fake request away
            // from other tests.
            HttpContext.Current = null;
        }

        /// <summary>
        /// Overrides only Request. The wrapper's method reports POST, and every other member comes
        /// from the wrapped HttpContext.
        /// </summary>
        private class Post : HttpContextWrapper
        {
            public Post(HttpContext context) : base(context) => Request = new PostRequest(context.Request);

            public override HttpRequestBase Request { get; }

            private class PostRequest : HttpRequestWrapper
            {
                public PostRequest(HttpRequest request) : base(request) { }

                public override string HttpMethod => "POST";
            }
        }

        [Fact]
        public void StagingMigrationPageShowsTheTablesMissingAndItsActionsFailingWithoutSqlServer()
        {
            new CatalogSite();
            var controller = new StagingMigrationController();

            // Without SQL Server, the index reports that the tables do not exist and the four
            // counts sum to zero.
            var index = (StagingMigrationViewModel)((ViewResult)controller.Index()).Model;
            Assert.False(index.TablesExist);
            Assert.Equal(0, index.TotalDocuments + index.TotalDocumentsProcessed + index.TotalModuleSets + index.TotalModuleSetsProcessed);

            // EmptyTables reports failure in its view model rather than throwing, while
            // CreateTables below lets the SqlException escape.
            var empty = (StagingMigrationViewModel)((ViewResult)controller.EmptyTables()).Model;
            Assert.Equal((false, false), (empty.EmptySuccess, empty.TablesExist));

            Assert.Throws<SqlException>(() => controller.CreateTables());
        }
    }
}
