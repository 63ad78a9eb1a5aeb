/*
 * Reads the whole license file from a fixed path on each request.
 */
namespace Prinerio.Storefront.Connector.Licensing;

using System.IO;
using Rhino.Licensing;

internal class LicenseFileProvider : ILicenseProvider
{
    private readonly string _licensePath;

    public LicenseFileProvider(string licensePath)
    {
        _licensePath = licensePath;
    }

    public string GetLicense()
    {
        try
        {
            var file = File.ReadAllText(_licensePath);
            return file;
        }
        catch
        {
            // Any read failure, not only a missing file, comes out as LicenseFileNotFoundException
            // naming the path.
            throw new LicenseFileNotFoundException($"Could not find license file: {_licensePath}");
        }
    }
}
