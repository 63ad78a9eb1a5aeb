/*
 * Signals that the storefront was not initialized on a container before running. It offers the
 * usual exception constructors, including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector
{
    public class StorefrontNotInitializedException : Exception
    {
        /// <summary>
        /// The parameterless form supplies a default message that says Initialize must run before
        /// Run.
        /// </summary>
        public StorefrontNotInitializedException()
            : base("Storefront is not initialized on the provided container. Run StorefrontRunner.Initialize before Run")
        { }

        public StorefrontNotInitializedException(string message) : base(message)
        {
        }

        public StorefrontNotInitializedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected StorefrontNotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
