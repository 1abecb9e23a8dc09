/*
 * Round-trip tests for Encrypt: string encryption and Base32 encoding each give back their input.
 */
using Xunit;

namespace LicenseLib.Tests
{
    public class EncryptTests
    {
        [Fact]
        public void EncryptString_DecryptsBack()
        {
            string s = "AEBY2H7LW282FVVMR24DSQ4TZK";

            Assert.NotEqual(s, Encrypt.EncryptString(s));
            Assert.Equal(s, Encrypt.DecryptString(Encrypt.EncryptString(s)));
        }

        [Fact]
        public void Base32_DecodesBack()
        {
            // Seven bytes is not a multiple of five, so Base32's last group is partial.
            byte[] bytes = { 0x00, 0xff, 0x12, 0x80, 0x7f, 0x01, 0xa5 };

            Assert.Equal(bytes, Encrypt.FromBase32String(Encrypt.ToBase32String(bytes)));
        }
    }
}
