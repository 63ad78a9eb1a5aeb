// Stand-in for EPiServer CMS/Commerce: scheduled job base, plug-in attributes, access levels, save actions, Commerce's
// security context, and the namespaces src files import without calling any of their types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        /// <summary>Raised with each status the job reports through OnStatusChanged.</summary>
        public event Action<string> StatusChanged;

        public bool IsStoppable { get; protected set; }

        public abstract string Execute();

        public virtual void Stop()
        {
        }

        protected void OnStatusChanged(string statusMessage) => StatusChanged?.Invoke(statusMessage);
    }
}

namespace EPiServer.PlugIn
{
    [Flags]
    public enum PlugInArea
    {
        None = 0,
        AdminMenu = 1,
        AdminTools = 2,
        SystemSettings = 4,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public PlugInArea Area { get; set; }

        public string Url { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public int SortIndex { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string GUID { get; set; }

        public int SortIndex { get; set; }
    }
}

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0,
        Read = 1,
        Create = 2,
        Edit = 4,
        Delete = 8,
        Publish = 16,
        Administer = 32,
        FullAccess = 63,
    }
}

namespace EPiServer.DataAccess
{
    /// <summary>
    /// EPiServer's SaveAction has more members, such as Schedule and SkipValidation, which this
    /// stub leaves out.
    /// </summary>
    [Flags]
    public enum SaveAction
    {
        None = 0,
        Save = 1,
        CheckIn = 2,
        Publish = 3,
        ForceNewVersion = 128,
        ForceCurrentVersion = 256,
    }
}

namespace Mediachase.Commerce.Security
{
    public class SecurityRole
    {
        public string RoleName { get; set; }
    }

    public class SecurityContext
    {
        public static SecurityContext Current { get; set; } = new SecurityContext();

        /// <summary>The user's roles from the ASP.NET role provider, none when roles are not enabled.</summary>
        public virtual IEnumerable<SecurityRole> ListAllUserRoleAssignments(MembershipUser user) =>
            (Roles.Enabled ? Roles.GetRolesForUser(user.UserName) : new string[0]).Select(x => new SecurityRole { RoleName = x }).ToList();
    }
}

namespace Mediachase.Commerce.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace Mediachase.Commerce.Catalog.Managers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Mediachase.Commerce.Framework.Distributed
{
    internal static class NamespaceMarker
    {
    }
}
