/*
 * MVC action filter that lets the action run only for an authenticated user whose membership
 * account has a role assignment named "admins", compared ignoring case; everyone else gets a 404
 * Not Found result instead.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Mediachase.Commerce.Security;

namespace Prinerio.Storefront.Connector.Features
{
	public class RequireAdminAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			if (!HttpContext.Current.User.Identity.IsAuthenticated)
			{
				filterContext.Result = new HttpNotFoundResult();
				return;
			}
			var user = Membership.GetUser(HttpContext.Current.User.Identity.Name);
			if (user == null || !SecurityContext.Current.ListAllUserRoleAssignments(user).Any(x => x.RoleName.Equals("admins", StringComparison.OrdinalIgnoreCase)))
			{
				filterContext.Result = new HttpNotFoundResult();
			}
		}
	}
}
