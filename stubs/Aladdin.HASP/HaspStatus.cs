// Stand-in for the dongle vendor's .NET API (Aladdin.HASP), written from LicenseLib's calls alone.

namespace Aladdin.HASP
{
    /// <summary>
    /// Result of a call to the stand-in dongle
    /// </summary>
    public enum HaspStatus
    {
        StatusOk,
        DongleNotFound,
        NotLoggedIn,
        UnknownFormat,
        OutOfRange
    }
}
