using System;
using System.Diagnostics;
using System.Threading;

using Xunit;

namespace LicenseLib.Tests
{
    public class LicenseServiceTests
    {
        private int m_nInits = 0;
        private int m_nReleases = 0;

        /// <summary>
        /// A service for the file whose delegates count the driver's starts and stops
        /// </summary>
        private LicenseService NewService(string licenseFile)
        {
            return new LicenseService(() => Interlocked.Increment(ref m_nInits),
                () => Interlocked.Increment(ref m_nReleases), licenseFile);
        }

        /// <summary>
        /// Write a T42W key to the plugged dongle and to a licence file
        /// </summary>
        /// <returns>the licence file's path</returns>
        private static string WriteLicense(TestDongle dongle)
        {
            string key = KeyGeneration.MakeKey("T42W");
            DongleLicense.SetLicenseToUSB(key);
            new DongleLicense().SetLicenseToFILE(key, dongle.PathOf("licence.dat"));
            return dongle.PathOf("licence.dat");
        }

        /// <summary>
        /// Wait past the service's next 30-second check for a condition
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(45))
                Thread.Sleep(200);
            return condition();
        }

        /// <summary>
        /// Close the service's window as its user would, which ends its checks
        /// </summary>
        private static void Close(LicenseService service)
        {
            service.Show();
            service.Close();
        }

        [Fact]
        public void RunLicenseService_FailsWithoutDongle()
        {
            using (TestDongle dongle = new TestDongle())
            {
                string licenseFile = WriteLicense(dongle);
                dongle.Unplug();

                LicenseService service = NewService(licenseFile);
                Assert.False(service.RunLicenseService());
                Close(service);
            }
        }

        [Fact]
        public void RunLicenseService_StopsAndStartsDriverWithDongle()
        {
            using (TestDongle dongle = new TestDongle())
            {
                LicenseService service = NewService(WriteLicense(dongle));
                try
                {
                    Assert.True(service.RunLicenseService());

                    dongle.Unplug();
                    Assert.True(WaitFor(() => m_nReleases == 1));
                    Assert.Equal(0, m_nInits);

                    dongle.Plug();
                    Assert.True(WaitFor(() => m_nInits == 1));
                    Assert.Equal(1, m_nReleases);
                }
                finally
                {
                    Close(service);
                }
            }
        }
    }
}
