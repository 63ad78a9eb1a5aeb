/*
 * Page-level view data holding one model per tool plus an overall message and error.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Models
{
    public class StorefrontToolViewModel
    {
        public List<StorefrontToolPartialViewModel> ViewModels { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
    }
}
