// Replacement for Rhino.Licensing (outside code that can't be had): the exceptions the licence check throws.
// The three are siblings under RhinoLicensingException, so callers may catch each on its own, in any order.
using System;

namespace Rhino.Licensing
{
    public class RhinoLicensingException : Exception
    {
        public RhinoLicensingException() { }
        public RhinoLicensingException(string message) : base(message) { }
        public RhinoLicensingException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The licence is missing, unreadable, unsigned, not signed with the given key, or malformed.</summary>
    public class LicenseNotFoundException : RhinoLicensingException
    {
        public LicenseNotFoundException() { }
        public LicenseNotFoundException(string message) : base(message) { }
        public LicenseNotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The licence file does not exist.</summary>
    public class LicenseFileNotFoundException : RhinoLicensingException
    {
        public LicenseFileNotFoundException() { }
        public LicenseFileNotFoundException(string message) : base(message) { }
        public LicenseFileNotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The licence is validly signed but its expiration date has passed.</summary>
    public class LicenseExpiredException : RhinoLicensingException
    {
        public LicenseExpiredException() { }
        public LicenseExpiredException(string message) : base(message) { }
        public LicenseExpiredException(string message, Exception inner) : base(message, inner) { }
    }
}
