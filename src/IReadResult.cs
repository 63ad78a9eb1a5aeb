using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector {
    /// <summary>
    /// Generic implementation of T to support all the types that the connector can receive.
    /// Receives the T and wraps it in a StagingDocument + having some meta information that can be
    /// used for serialization.
    /// </summary>
    public interface IReadResult<out T> {
        /// <summary>
        /// T is covariant (out), so a result for a derived type can be used where a base type is
        /// expected.
        /// </summary>
        IEnumerable<T> GetDeSerializedDocuments();
        IEnumerable<StagingDocument> GetStagingDocuments();
    }
}
