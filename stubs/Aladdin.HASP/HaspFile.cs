// Stand-in for the dongle vendor's .NET API (Aladdin.HASP), written from LicenseLib's calls alone.

using System;
using System.IO;

namespace Aladdin.HASP
{
    /// <summary>
    /// The stand-in dongle's Main memory, kept in the file "main" of the dongle's folder
    /// </summary>
    public class HaspFile : IDisposable
    {
        /// <summary>
        /// Size of the Main memory in bytes
        /// </summary>
        private const int MAINSIZE = 128;

        /// <summary>
        /// The session the file belongs to
        /// </summary>
        private Hasp m_Hasp;

        internal HaspFile(Hasp hasp)
        {
            m_Hasp = hasp;
        }

        /// <summary>
        /// The file that holds the memory
        /// </summary>
        private string MainPath
        {
            get { return Path.Combine(m_Hasp.DongleDir, "main"); }
        }

        /// <summary>
        /// Fill a buffer from the start of the memory
        /// </summary>
        /// <returns>StatusOk, NotLoggedIn or OutOfRange</returns>
        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            if (!m_Hasp.IsLoggedIn())
                return HaspStatus.NotLoggedIn;
            if (length > MAINSIZE)
                return HaspStatus.OutOfRange;
            Array.Copy(Load(), 0, buffer, offset, length);
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// Store a buffer at the start of the memory
        /// </summary>
        /// <returns>StatusOk, NotLoggedIn or OutOfRange</returns>
        public HaspStatus Write(byte[] buffer, int offset, int length)
        {
            if (!m_Hasp.IsLoggedIn())
                return HaspStatus.NotLoggedIn;
            if (length > MAINSIZE)
                return HaspStatus.OutOfRange;
            byte[] memory = Load();
            Array.Copy(buffer, offset, memory, 0, length);
            File.WriteAllBytes(MainPath, memory);
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// Size of the memory
        /// </summary>
        /// <returns>StatusOk, or NotLoggedIn</returns>
        public HaspStatus FileSize(ref int size)
        {
            if (!m_Hasp.IsLoggedIn())
                return HaspStatus.NotLoggedIn;
            size = MAINSIZE;
            return HaspStatus.StatusOk;
        }

        /// <summary>
        /// The whole memory; a new dongle's is zeroes
        /// </summary>
        private byte[] Load()
        {
            byte[] memory = new byte[MAINSIZE];
            if (File.Exists(MainPath))
            {
                byte[] stored = File.ReadAllBytes(MainPath);
                Array.Copy(stored, memory, Math.Min(stored.Length, MAINSIZE));
            }
            return memory;
        }

        /// <summary>
        /// Nothing to release: each call opens the file itself
        /// </summary>
        public void Dispose()
        {
        }
    }
}
