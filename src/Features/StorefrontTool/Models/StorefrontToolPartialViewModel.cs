/*
 * View data for a single tool: its name, its activities and the label-to-value pairs from its
 * Output.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Models
{
    public class StorefrontToolPartialViewModel
    {
        public string Name { get; set; }
        public IEnumerable<Activity> Activities { get; set; }
        public Dictionary<string, string> Output { get; set; }
    }
}
