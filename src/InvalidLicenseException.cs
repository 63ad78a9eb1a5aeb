/*
 * The exception raised when license validation fails. The protected constructor lets it be rebuilt
 * from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector
{
	[Serializable]
	public class InvalidLicenseException : Exception
	{
		public InvalidLicenseException()
		{
		}

		public InvalidLicenseException(string message) : base(message)
		{
		}

		public InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected InvalidLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
