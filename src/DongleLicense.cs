using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

using System.IO;
using System.Xml;                   // XmlDocument
using System.Xml.XPath;
using System.Xml.Xsl;

using Aladdin.HASP;


namespace LicenseLib
{
    /// <summary>
    /// License Checking Class
    /// </summary>
    public sealed class DongleLicense
    {
        /// <summary>
        /// Hasp reference
        /// </summary>
        public static Hasp HASP = null;
        /// <summary>
        /// Hasp opitions
        /// </summary>
        private static FeatureOptions HASPOptions = FeatureOptions.Default;
        /// <summary>
        /// Hasp feature code
        /// </summary>
        private static HaspFeature HASPFeature = HaspFeature.ProgNumDefault;

        // Special key for key-generater machine
        private const string SPECIALKEY = "YOUR_SPECIAL_KEY";

        /// <summary>
        /// Hasp INFO infomation
        /// </summary>
        private const string INFO = "T42W";
        /// <summary>
        /// Reading in length
        /// </summary>
        private const int DATALENGTH = 333;
        /// <summary>
        /// usb data length
        /// </summary>
        private const int USBLENGTH = 26;

        /// <summary>
        /// License Key XML Path
        /// </summary>
        private const string HASPIDPATH = "/hasp_info/keyspec/hasp/haspid";

        /// <summary>
        /// For IS(initial setting) checking license
        /// </summary>
        /// <param name="key">the key string</param>
        /// <returns>-1 or 1</returns>
        public int CheckLicenseForIS(string key)
        {
            // Maps CheckLicense to 1 on a match and -1 otherwise, including when CheckLicense
            // caught an exception.
            if (!CheckLicense(key))
                return -1;
            return 1;
        }

        /// <summary>
        /// Get the license from file
        /// </summary>
        /// <param name="fileName">the file name</param>
        /// <returns>if success, return the license</returns>
        /// <returns>if failed, return string.Empty</returns>
        public static string GetLicenseFromFile(string fileName)
        {
            String s = string.Empty;
            // The buffer is fixed at DATALENGTH bytes, so any part not filled by the read stays
            // zero and is decoded along with the data.
            Byte[] data = new Byte[DATALENGTH];
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    fs.Read(data, 0, DATALENGTH);
                }
                s = Encoding.UTF8.GetString(data);
                // Two passes reverse the two EncryptString passes in SetLicenseToFILE.
                s = Encrypt.DecryptString(s);
                s = Encrypt.DecryptString(s);
                return s;
            }
            catch
            {
                // Any failure, such as a missing file or text that does not decrypt, gives
                // string.Empty.
                Trace.WriteLine("Read License File Failed!");
                return string.Empty;
            }
        }

        /// <summary>
        /// Check whether this device has the license
        /// </summary>
        /// <param name="key">the key string</param>
        /// <returns>true if ok, else false</returns>
        public bool CheckLicense(string key)
        {
            try
            {
                // special key for
                if (key.Equals(SPECIALKEY))
                    return true;

                // The special key returns before this point, so no dongle login is made for it. A
                // null key throws on Equals and ends up as false.
                if (!LogIn())
                {
                    return false;
                }
                // Only the first USBLENGTH characters are compared. If ReadMem returned
                // string.Empty, Substring throws and the catch returns false.
                string usbkey = ReadMem().Substring(0, USBLENGTH);
                return key.Equals(usbkey);
            }
            catch
            {
                Trace.WriteLine("License Checking Failed!");
                return false;
            }
        }

        /// <summary>
        /// Get the HASPID
        /// </summary>
        /// <returns>If success, return HASPID</returns>
        /// <returns>If failed, return string.Empty</returns>
        public static string GetHASPID()
        {
            try
            {
                // LogIn replaces the shared static session, so any session held by another caller
                // is disposed.
                if (!LogIn())
                    return string.Empty;

                String info = string.Empty;
                HASP.GetSessionInfo(Hasp.KeyInfo, ref info);

                XmlDocument document = new XmlDocument();
                document.LoadXml(info);

                // If the haspid element is absent, node is null, InnerText throws, and
                // string.Empty is returned.
                XmlNode node = document.DocumentElement.SelectSingleNode(HASPIDPATH);
                return node.InnerText;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Log in to the dongle
        /// </summary>
        /// <returns>true if ok, else false</returns>
        private static bool LogIn()
        {
            // Every login disposes the previous static session before it creates a new one, so
            // HASP always refers to the latest login.
            if (HASP != null)
                HASP.Dispose();

            HASPFeature.SetOptions(HASPOptions, FeatureOptions.Default);
            HASP = new Hasp(HASPFeature);
            // Success is judged by IsLoggedIn rather than by the status that Login returns.
            HASP.Login(ALREDORVendorCode.CodeToString);

            return HASP.IsLoggedIn();
        }

        /// <summary>
        /// Log out of the dongle
        /// </summary>
        /// <returns>true if ok, else false</returns>
        public static bool LogOut()
        {
            // No session counts as a successful logout. HASP is not cleared afterwards, so the
            // next LogIn disposes it.
            if (HASP == null)
                return true;

            HaspStatus status = HASP.Logout();
            if (status != HaspStatus.StatusOk)
            {
                Trace.WriteLine("License - Dongle Logout Failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Setup the license to Usb
        /// </summary>
        /// <returns>true if ok, else false</returns>
        public static bool SetLicenseToUSB(string _cdkey)
        {

            try
            {
                if (!LogIn())
                {
                    Trace.WriteLine("SetupLicense - usb login failed");
                    return false;
                }
                // Longer keys are cut to USBLENGTH characters, which is what ReadMem reads back.
                // Shorter keys throw and are reported as an init failure.
                string cdkey = _cdkey.Substring(0, USBLENGTH);
                if (!WriteMem(cdkey))
                {
                    Trace.WriteLine("SetupLicense - write license to usb failed");
                    return false;
                }
                return LogOut();
            }
            catch
            {
                Trace.WriteLine("SetupLicense - usb init failed");
                return false;
            }
        }

        /// <summary>
        /// Setup the license to file
        /// </summary>
        /// <returns>true if ok, else false</returns>
        public bool SetLicenseToFILE(string _cdkey, string filePath)
        {
            // This is outside the try, so a null key or a key shorter than USBLENGTH throws to the
            // caller instead of returning false.
            string cdkey = _cdkey.Substring(0, USBLENGTH);

            try
            {
                // Sizes: 26 chars become 52 UTF-16 bytes, padded to 64, then 103 base32 chars.
                // Those become 206 bytes, padded to 208, then 333 chars, which exactly fills
                // DATALENGTH.
                cdkey = Encrypt.EncryptString(cdkey);
                cdkey = Encrypt.EncryptString(cdkey);
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    // The base32 alphabet is ASCII, so the UTF-8 byte count equals the character
                    // count.
                    fs.Write(Encoding.UTF8.GetBytes(cdkey), 0, Encoding.UTF8.GetByteCount(cdkey));
                }
            }
            catch
            {
                Trace.WriteLine("SetupLicense - write license to file failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write memory
        /// </summary>
        /// <param name="data">the writing data</param>
        /// <returns>OK to true, else false</returns>
        private static bool WriteMem(string data)
        {
            HaspFile file = null;
            bool result = false;
            try
            {
                // ReadMem decodes with the same Encoding.Default, so both must change together.
                byte[] buffwr = Encoding.Default.GetBytes(data);

                file = HASP.GetFile(HaspFileId.Main);
                // ReadMem reverses this with HASP.Decrypt after reading.
                HaspStatus status = HASP.Encrypt(buffwr);
                status = file.Write(buffwr, 0, buffwr.Length);
                result = (status == HaspStatus.StatusOk);
            }
            catch { result = false; }

            // The file handle is disposed on both the success path and the failure path.
            if (file != null)
                file.Dispose();
            return result;
        }

        /// <summary>
        /// Read memory
        /// </summary>
        /// <returns>OK returns data, else returns string.Empty</returns>
        public static string ReadMem()
        {
            string data = string.Empty;
            HaspFile file = null;
            try
            {
                byte[] msg = new byte[USBLENGTH];
                // No login happens here; callers must call LogIn first. If HASP is null, this
                // throws and string.Empty is returned.
                file = HASP.GetFile(HaspFileId.Main);
                file.Read(msg, 0, msg.Length);
                HASP.Decrypt(msg);
                data = Encoding.Default.GetString(msg);
            }
            catch
            {
                data = string.Empty;
            }
            if (file != null)
                file.Dispose();
            return data;
        }

        /// <summary>
        /// clear all data in usb
        /// </summary>
        /// <returns>OK true else false</returns>
        public static bool ClearUSB()
        {
            // There is no try here, so exceptions from the file calls reach the caller.
            if (!LogIn())
            {
                Trace.WriteLine("ClearUSB: Login faild.");
                return false;
            }

            Int32 filesize = 0;
            HaspFile f = HASP.GetFile(HaspFileId.Main);
            f.FileSize(ref filesize);
            // The whole main file is filled with 0xFF, not with zeros.
            Byte[] msg = new Byte[filesize];
            for (int i = 0; i < filesize; i++)
                msg[i] = 0xff;
            f.Write(msg, 0, filesize);

            LogOut();

            f.Dispose();
            return true;
        }

        /// <summary>
        /// Check whether the key is formatted
        /// </summary>
        /// <param name="key">the key string</param>
        /// <returns>true if formatted, else false</returns>
        public static bool IsFormattedKey(string key)
        {
            if (key.Equals(SPECIALKEY))
                return true;

            // A key counts as formatted when its four embedded characters equal INFO. Malformed
            // keys give string.Empty, which never equals INFO.
            string info = KeyGeneration.GetInfo(key);
            return info.Equals(INFO);
        }

        /// <summary>
        /// For IS(initial setting) checking formatted license
        /// </summary>
        /// <param name="key">the key string</param>
        /// <returns>-1 or 1</returns>
        public int IsFormattedKeyForIS(string key)
        {
            if (!IsFormattedKey(key))
                return -1;
            return 1;
        }
    }
}
