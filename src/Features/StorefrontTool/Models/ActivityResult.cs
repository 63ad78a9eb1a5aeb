/*
 * Outcome of running an activity: a success message or an error text.
 */
namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Models
{
    public class ActivityResult
    {
        public string Message { get; set; }
        public string Error { get; set; }
    }
}
