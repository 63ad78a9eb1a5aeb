// Replacement for Rhino.Licensing (outside code that can't be had): the licence types a licence's "type" attribute names.
namespace Rhino.Licensing
{
    public enum LicenseType
    {
        None,
        Trial,
        Standard,
        Personal,
        Floating,
        Subscription
    }
}
