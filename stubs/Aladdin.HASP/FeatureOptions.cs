// Stand-in for the dongle vendor's .NET API (Aladdin.HASP), written from LicenseLib's calls alone.

namespace Aladdin.HASP
{
    /// <summary>
    /// Options of a feature login; the stand-in knows only the default
    /// </summary>
    public enum FeatureOptions
    {
        Default
    }
}
