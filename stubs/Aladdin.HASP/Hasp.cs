// Stand-in for the dongle vendor's .NET API (Aladdin.HASP), written from LicenseLib's calls alone.
// A dongle is plugged in only while the environment variable HASP_DONGLE_DIR names a folder holding
// a text file "haspid" with the dongle's ID; the dongle's Main memory is the file "main" in that folder.

using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Aladdin.HASP
{
    /// <summary>
    /// A session with the stand-in dongle
    /// </summary>
    public class Hasp : IDisposable
    {
        /// <summary>
        /// GetSessionInfo format: the key's information, with its ID at /hasp_info/keyspec/hasp/haspid
        /// </summary>
        public const string KeyInfo = "keyinfo";

        /// <summary>
        /// Environment variable naming the folder of the plugged dongle
        /// </summary>
        private const string DongleDirVariable = "HASP_DONGLE_DIR";

        /// <summary>
        /// Folder of the dongle while logged in, else null
        /// </summary>
        private string m_DongleDir = null;

        /// <summary>
        /// ID of the dongle while logged in
        /// </summary>
        private string m_HaspId = null;

        /// <summary>
        /// A session for a feature; the stand-in has one feature only
        /// </summary>
        /// <param name="feature">the feature</param>
        public Hasp(HaspFeature feature)
        {
        }

        /// <summary>
        /// Folder of the dongle while logged in, else null
        /// </summary>
        internal string DongleDir
        {
            get { return m_DongleDir; }
        }

        /// <summary>
        /// Log in to the dongle that HASP_DONGLE_DIR points at; the vendor code is taken as given
        /// </summary>
        /// <param name="vendorCode">the vendor code</param>
        /// <returns>StatusOk, or DongleNotFound where no dongle is plugged in</returns>
        public HaspStatus Login(string vendorCode)
        {
            Logout();
            string dir = Environment.GetEnvironmentVariable(DongleDirVariable);
            string idFile = string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "haspid");
            if (idFile == null || !File.Exists(idFile))
            {
                Trace.WriteLine("Hasp - no dongle plugged in");
                return HaspStatus.DongleNotFound;
            }
            m_HaspId = File.ReadAllText(idFile).Trim();
            m_DongleDir = dir;
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// Whether the session is logged in
        /// </summary>
        /// <returns>true if logged in</returns>
        public bool IsLoggedIn()
        {
            return m_DongleDir != null;
        }

        /// <summary>
        /// Log out of the dongle
        /// </summary>
        /// <returns>StatusOk, or NotLoggedIn</returns>
        public HaspStatus Logout()
        {
            if (!IsLoggedIn())
                return HaspStatus.NotLoggedIn;
            m_DongleDir = null;
            m_HaspId = null;
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// Information on the session as XML
        /// </summary>
        /// <param name="format">KeyInfo</param>
        /// <param name="info">the XML</param>
        /// <returns>StatusOk, NotLoggedIn or UnknownFormat</returns>
        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            if (!IsLoggedIn())
                return HaspStatus.NotLoggedIn;
            if (format != KeyInfo)
                return HaspStatus.UnknownFormat;
            info = new XElement("hasp_info", new XElement("keyspec", new XElement("hasp",
                new XElement("haspid", m_HaspId)))).ToString();
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// A memory file of the dongle
        /// </summary>
        /// <param name="fileId">the file; the stand-in has Main only</param>
        /// <returns>the file</returns>
        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile(this);
        }

        /// <summary>
        /// Encrypt a buffer in place with a pad made from the dongle's ID
        /// </summary>
        /// <param name="data">the buffer</param>
        /// <returns>StatusOk, or NotLoggedIn</returns>
        public HaspStatus Encrypt(byte[] data)
        {
            if (!IsLoggedIn())
                return HaspStatus.NotLoggedIn;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] pad = sha.ComputeHash(Encoding.UTF8.GetBytes(m_HaspId));
                for (int i = 0; i < data.Length; i++)
                    data[i] ^= pad[i % pad.Length];
            }
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// Decrypt a buffer in place: the pad of Encrypt undoes itself
        /// </summary>
        /// <param name="data">the buffer</param>
        /// <returns>StatusOk, or NotLoggedIn</returns>
        public HaspStatus Decrypt(byte[] data)
        {
            return Encrypt(data);
        }

        /// <summary>
        /// End the session
        /// </summary>
        public void Dispose()
        {
            Logout();
        }
    }
}
