using System;
using System.IO;

using Xunit;

// The dongle and DongleLicense are process-wide: no two tests run at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LicenseLib.Tests
{
    /// <summary>
    /// A stand-in dongle in a temporary folder, plugged in through HASP_DONGLE_DIR until disposed
    /// </summary>
    internal sealed class TestDongle : IDisposable
    {
        /// <summary>
        /// An ID that gives a key under the placeholder vendor code
        /// </summary>
        public const string ID = "1000200030";

        /// <summary>
        /// The dongle's folder
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TestDongle()
        {
            Directory.CreateDirectory(m_Dir);
            File.WriteAllText(Path.Combine(m_Dir, "haspid"), ID);
            Plug();
        }

        /// <summary>
        /// A path in the dongle's folder, for the tests' licence files
        /// </summary>
        public string PathOf(string name)
        {
            return Path.Combine(m_Dir, name);
        }

        public void Plug()
        {
            Environment.SetEnvironmentVariable("HASP_DONGLE_DIR", m_Dir);
        }

        public void Unplug()
        {
            Environment.SetEnvironmentVariable("HASP_DONGLE_DIR", null);
        }

        public void Dispose()
        {
            Unplug();
            Directory.Delete(m_Dir, true);
        }
    }
}
