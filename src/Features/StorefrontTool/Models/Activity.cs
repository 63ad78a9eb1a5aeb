/*
 * One action offered by a storefront tool: its label, icon, enabled flag, Id and the delegate that
 * performs it.
 */
using System;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Models
{
    public class Activity
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool Enabled { get; set; }
        public Func<ActivityResult> Action { get; set; }
        public Guid Id { get; set; }
    }
}
