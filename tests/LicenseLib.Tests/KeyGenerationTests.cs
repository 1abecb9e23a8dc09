/*
 * Tests KeyGeneration.MakeKey with and without a plugged TestDongle: key length, reading the info
 * back, and the same key for repeated calls.
 */
using Xunit;

namespace LicenseLib.Tests
{
    public class KeyGenerationTests
    {
        [Fact]
        public void MakeKey_ForPluggedDongle_CarriesInfo()
        {
            using (new TestDongle())
            {
                string key = KeyGeneration.MakeKey("T42W");

                Assert.Equal(26, key.Length);
                Assert.Equal("T42W", KeyGeneration.GetInfo(key));
                Assert.Equal(key, KeyGeneration.MakeKey("T42W"));
                // Three-character info gives no key here, so the result is the empty string, the
                // same as with no dongle.
                Assert.Equal(string.Empty, KeyGeneration.MakeKey("T42"));
            }
        }

        [Fact]
        public void MakeKey_WithoutDongle_GivesEmptyKey()
        {
            Assert.Equal(string.Empty, KeyGeneration.MakeKey("T42W"));
        }
    }
}
