namespace Prinerio.Storefront.Connector.Licensing;

using System;
using System.Runtime.Serialization;

/// <summary>
/// Represents an exception that is thrown when an invalid license is encountered.
/// </summary>
[Serializable]
public class InvalidLicenseException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidLicenseException"/> class.
    /// </summary>
    public InvalidLicenseException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidLicenseException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public InvalidLicenseException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidLicenseException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public InvalidLicenseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidLicenseException"/> class.
    /// </summary>
    /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
    protected InvalidLicenseException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
