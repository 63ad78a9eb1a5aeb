/*
 * Keeps IProjectDependencyRegistration instances in the order they were added, so callers can run
 * each one's hooks later.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
	public class ProjectDependencyRegistrations
	{
		private readonly List<IProjectDependencyRegistration> _projectDependencyRegistrations = new List<IProjectDependencyRegistration>();

		public void AddRegistration(IProjectDependencyRegistration registration)
		{
			_projectDependencyRegistrations.Add(registration);
		}

		/// <summary>
		/// Returns the backing list as a read-only view rather than a copy, so registrations added
		/// later still show up in it, and duplicates are kept.
		/// </summary>
		public IReadOnlyCollection<IProjectDependencyRegistration> GetRegistrations()
		{
			return _projectDependencyRegistrations;
		}
	}
}
