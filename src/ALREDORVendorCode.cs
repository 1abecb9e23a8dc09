/*
 * Holds the vendor code that DongleLicense passes to the HASP login and KeyGeneration mixes into
 * keys, as text or as default-encoding bytes.
 */
using System.Text;

namespace LicenseLib
{
    /// <summary>
    /// For Vendor Code saving
    /// </summary>
    public class ALREDORVendorCode
    {
        private const string m_sVendorCode = "YOUR_HASP_VENDOR_CODE";
        
        public static byte[] Code
        {
            get
            {
                return Encoding.Default.GetBytes(m_sVendorCode);
            }
        }

        public static string CodeToString
        {
            get { return m_sVendorCode; }
        }
    }
}
