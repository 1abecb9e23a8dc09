/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV derived from one fixed password,
 * and carries the ciphertext as text in a custom base-32 form. EncryptString turns UTF-16 text
 * into cipher bytes and then into base-32 characters, and DecryptString reverses both steps
 * through FromBase32String. DongleLicense applies each direction twice to license files, and
 * KeyGeneration runs dongle-derived strings through EncryptString.
 */
using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography;
using System.IO;

namespace LicenseLib
{
    public sealed class Encrypt
    {
        private static readonly string key = "YOUR_ENCRYPTION_KEY";
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="InputText">需要加密的字符串</param>
        /// <returns>已加密的字符串</returns>
        public static string EncryptString(string InputText)
        {
            return EncryptString(InputText, key);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="InputText">需要解密的字符串</param>
        /// <returns>已解密的字符串</returns>
        public static string DecryptString(string InputText)
        {
            return DecryptString(InputText, key);
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="InputText">加密后的字符串</param>
        /// <param name="Password">密钥</param>
        /// <returns></returns>
        private static string EncryptString(string InputText, string Password)
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            byte[] PlainText = System.Text.Encoding.Unicode.GetBytes(InputText);
            // The salt is the ASCII digits of the password length, so a 20-character password
            // gives the bytes of "20"; both directions must build it the same way.
            byte[] Salt = Encoding.ASCII.GetBytes(Password.Length.ToString());

            PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);

            // Successive GetBytes calls continue one derived stream, so the 32-byte key and the
            // 16-byte IV differ, and DecryptString must request them in the same order; the same
            // input therefore always encrypts to the same text, which KeyGeneration's
            // regenerate-and-compare relies on.
            ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));

            string EncryptedString = string.Empty;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(PlainText, 0, PlainText.Length);
                    // FlushFinalBlock writes the last padded block, so the buffer is read only
                    // after it; a 26-character key is 52 bytes and becomes 64.
                    cryptoStream.FlushFinalBlock();

                    byte[] CipherBytes = memoryStream.ToArray();

                    EncryptedString = ToBase32String(CipherBytes);
                }
            }
            return EncryptedString;
        }

        /// <summary>
        /// Thirty-two symbols indexed by 5-bit values, shared by both base-32 methods, so
        /// reordering it breaks all existing encoded text.
        /// </summary>
        static string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
        public static String ToBase32String(Byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            byte index;
            // hi minus 5 is the bit offset in the current byte where the next 5-bit group starts;
            // bits are taken from the low end upward, so five bytes yield eight characters.
            int hi = 5;
            int currentByte = 0;

            while (currentByte < bytes.Length)
            {
                // The group straddles two bytes: the high bits of this byte plus the low bits of
                // the next, moved up; at the last byte the missing bits stay zero, so one byte
                // 0xFF gives indexes 31 then 7.
                if (hi > 8)
                {
                    index = (byte)(bytes[currentByte++] >> (hi - 5));
                    if (currentByte != bytes.Length)
                        index = (byte)(((byte)(bytes[currentByte] << (16 - hi)) >> 3) | index);
                    hi -= 3;
                }
                else if (hi == 8)
                {
                    index = (byte)(bytes[currentByte++] >> 3);
                    hi -= 3;
                }
                else
                {
                    index = (byte)((byte)(bytes[currentByte] << (8 - hi)) >> 3);
                    hi += 5;
                }
                sb.Append(ValidChars[index]);
            }

            // Length is ceil(8n/5): 64 bytes give 103 characters, and a 26-character key encrypted
            // twice ends as 333.
            return sb.ToString();
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="InputText">待解密的字符串</param>
        /// <param name="Password">密钥</param>
        /// <returns></returns>
        private static string DecryptString(string InputText, string Password)
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            byte[] EncryptedData = FromBase32String(InputText);
            byte[] Salt = Encoding.ASCII.GetBytes(Password.Length.ToString());

            PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);
            ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));

            string DecryptedString = string.Empty;

            // Create a MemoryStream that is going to accept the decrypted bytes 
            using (MemoryStream memoryStream = new MemoryStream(EncryptedData))
            {
                //Create a CryptoStream through which we are going to be processing our data. CryptoStreamMode.Read means that we are going to be reading data out of the stream to decrypt  the stream.
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read))
                {
                    // output stream
                    byte[] output = new byte[EncryptedData.Length];
                    
                    // Read the data out of the crypto stream.
                    int decryptedCount = cryptoStream.Read(output, 0, output.Length);
                    // Unicode matches the UTF-16 used in EncryptString.
                    DecryptedString = System.Text.Encoding.Unicode.GetString(output, 0, decryptedCount);
                }
            }
            return DecryptedString;
        }

        /// <summary>
        /// 解码Base32字符串为Byte数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Byte[] FromBase32String(String str)
        {
            // Rounds down, dropping the filler bits of the last character, so 103 characters give
            // 64 bytes.
            int numBytes = str.Length * 5 / 8;
            Byte[] bytes = new Byte[numBytes];


            // all UPPERCASE chars
            str = str.ToUpper();

            // Two characters make one byte, the second shifted up 5 bits and the result truncated
            // to 8; shorter input throws IndexOutOfRangeException.
            if (str.Length < 3)
            {
                bytes[0] = (byte)(ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5);
                return bytes;
            }

            int start = ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5;
            int currentCharIndex;
            // start is a bit buffer seeded with 10 bits; each pass emits its low 8 bits and tops
            // it up 5 bits at a time until at least 8 remain or the characters run out.
            int bitsLeft = 10;
            currentCharIndex = 2;
            for (int bytesIndex = 0; bytesIndex < bytes.Length; bytesIndex++)
            {
                bytes[bytesIndex] = (byte)start;
                start >>= 8;
                bitsLeft -= 8;
                while (bitsLeft < 8 && currentCharIndex < str.Length)
                {
                    start |= (ValidChars.IndexOf(str[currentCharIndex++]) << bitsLeft);
                    bitsLeft += 5;
                }
            }

            return bytes;
        }
    }
}
