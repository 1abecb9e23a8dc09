// Stand-in for the dongle vendor's .NET API (Aladdin.HASP), written from LicenseLib's calls alone.

namespace Aladdin.HASP
{
    /// <summary>
    /// The feature a session logs in to; the stand-in dongle has one program feature
    /// </summary>
    public struct HaspFeature
    {
        /// <summary>
        /// The default program feature
        /// </summary>
        public static readonly HaspFeature ProgNumDefault = new HaspFeature();

        /// <summary>
        /// Set and clear login options; the stand-in has none to keep
        /// </summary>
        /// <param name="add">options to set</param>
        /// <param name="remove">options to clear</param>
        public void SetOptions(FeatureOptions add, FeatureOptions remove)
        {
        }
    }
}
