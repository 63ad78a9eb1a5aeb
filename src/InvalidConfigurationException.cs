/*
 * Thrown when settings fail validation; it carries only a message.
 */
using System;

namespace Prinerio.Storefront.Connector
{
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message)
            : base(message)
        {
            
        }
    }
}
