/*
 * Tests DongleLicense against a temporary dongle that TestDongle plugs in through HASP_DONGLE_DIR.
 * They cover the key format, the dongle ID, writing a key to the dongle and checking it, the
 * licence file round trip, and clearing the dongle. Each test builds its own dongle, and tests run
 * one at a time because the dongle is process-wide.
 */
using Xunit;

namespace LicenseLib.Tests
{
    public class DongleLicenseTests
    {
        [Fact]
        public void IsFormattedKey_HoldsForT42WKeyOnly()
        {
            using (new TestDongle())
            {
                DongleLicense license = new DongleLicense();
                string key = KeyGeneration.MakeKey("T42W");
                // A key made from other info is the case that both the format check and the
                // licence check must reject.
                string other = KeyGeneration.MakeKey("A1B2");

                Assert.True(DongleLicense.IsFormattedKey(key));
                // The ForIS variants give the same answers as ints: 1 where the key holds, -1
                // where it fails.
                Assert.Equal(1, license.IsFormattedKeyForIS(key));
                Assert.False(DongleLicense.IsFormattedKey(other));
                Assert.Equal(-1, license.IsFormattedKeyForIS(other));
            }
        }

        [Fact]
        public void GetHASPID_GivesPluggedDongleID()
        {
            // No TestDongle exists yet and the previous one unplugged on dispose, so the ID is
            // empty.
            Assert.Equal(string.Empty, DongleLicense.GetHASPID());
            using (new TestDongle())
                Assert.Equal(TestDongle.ID, DongleLicense.GetHASPID());
        }

        [Fact]
        public void CheckLicense_HoldsForKeyOnDongleOnly()
        {
            using (TestDongle dongle = new TestDongle())
            {
                DongleLicense license = new DongleLicense();
                string key = KeyGeneration.MakeKey("T42W");

                Assert.True(DongleLicense.SetLicenseToUSB(key));
                Assert.True(license.CheckLicense(key));
                Assert.Equal(1, license.CheckLicenseForIS(key));
                Assert.False(license.CheckLicense(KeyGeneration.MakeKey("A1B2")));

                // Unplugging clears HASP_DONGLE_DIR, so checking and writing the key both fail.
                dongle.Unplug();
                Assert.False(license.CheckLicense(key));
                Assert.Equal(-1, license.CheckLicenseForIS(key));
                Assert.False(DongleLicense.SetLicenseToUSB(key));
            }
        }

        [Fact]
        public void LicenseFile_ReadsBackKey()
        {
            using (TestDongle dongle = new TestDongle())
            {
                string key = KeyGeneration.MakeKey("T42W");

                Assert.True(new DongleLicense().SetLicenseToFILE(key, dongle.PathOf("licence.dat")));
                Assert.Equal(key, DongleLicense.GetLicenseFromFile(dongle.PathOf("licence.dat")));
                // A licence file that does not exist reads as an empty key.
                Assert.Equal(string.Empty, DongleLicense.GetLicenseFromFile(dongle.PathOf("missing.dat")));
            }
        }

        [Fact]
        public void ClearUSB_RemovesKey()
        {
            using (TestDongle dongle = new TestDongle())
            {
                string key = KeyGeneration.MakeKey("T42W");
                DongleLicense.SetLicenseToUSB(key);

                Assert.True(DongleLicense.ClearUSB());
                // Once the dongle is cleared, the key written before no longer checks.
                Assert.False(new DongleLicense().CheckLicense(key));

                dongle.Unplug();
                Assert.False(DongleLicense.ClearUSB());
            }
        }
    }
}
