/*
 * Admin page listing every registered IStorefrontTool with its activities and output, and running
 * a chosen activity on post. Tools are taken from the service locator in the constructor. Execute
 * looks up the activity by Id across all tools, runs it, and renders the same view again with the
 * result's message and error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Models;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Services;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Controllers
{
    [GuiPlugIn(
        Area = PlugInArea.AdminTools,
        Url = "/StorefrontTool/Index",
        DisplayName = "[Prinerio Storefront] Tools",
        SortIndex = 10 //Is used to order the menu items
    )]
    [Authorize(Roles = "CmsAdmins")]
    public class StorefrontToolController : Controller
    {
        private readonly IEnumerable<IStorefrontTool> _storefrontTools;

        public StorefrontToolController()
        {
            _storefrontTools = ServiceLocator.Current.GetAllInstances<IStorefrontTool>();
        }

        [HttpGet]
        public ActionResult Index()
        {
            return View("Features/StorefrontTool/Views/Index", CreateViewModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Execute(Guid id)
        {
            // SingleOrDefault throws if two activities share an Id. When none matches, the result
            // is null, which becomes a KeyNotFoundException.
            var activity = _storefrontTools.SelectMany(x => x.Activities()).SingleOrDefault(x => x.Id.Equals(id));
            if (activity == null)
            {
                throw new KeyNotFoundException($"Activity with id {id} could not be found.");
            }
            // The activity runs synchronously in the request. The view model is built afterwards,
            // so tool output reflects what the activity just did.
            var result = activity.Action();
            var viewModel = CreateViewModel();
            viewModel.Message = result.Message;
            viewModel.Error = result.Error;
            return View("Features/StorefrontTool/Views/Index", viewModel);
        }

        private StorefrontToolViewModel CreateViewModel()
        {
            // Tools are ordered by ascending Priority. Activities() and Output() are called again
            // for each tool on every render.
            var viewModels = _storefrontTools.OrderBy(tool => tool.Priority).Select(storefrontTool => new StorefrontToolPartialViewModel
            {
                Name = storefrontTool.Name,
                Activities = storefrontTool.Activities(),
                Output = storefrontTool.Output()
            }).ToList();

            return new StorefrontToolViewModel { ViewModels = viewModels };
        }
    }
}
