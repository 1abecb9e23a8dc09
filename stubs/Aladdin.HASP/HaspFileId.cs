// Stand-in for the dongle vendor's .NET API (Aladdin.HASP), written from LicenseLib's calls alone.

namespace Aladdin.HASP
{
    /// <summary>
    /// The dongle's memory files; the stand-in has only the Main memory
    /// </summary>
    public enum HaspFileId
    {
        Main
    }
}
