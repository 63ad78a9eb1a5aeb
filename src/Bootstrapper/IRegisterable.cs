/*
 * Lets a type supply StructureMap container registrations as a sequence of configuration actions.
 */
using System;
using System.Collections.Generic;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
	public interface IRegisterable
	{
		IEnumerable<Action<ConfigurationExpression>> GetRegistrations();
	}
}
