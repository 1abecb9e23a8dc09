/*
 * Builds 26-character license keys tied to the dongle's HASP ID and reads back the 4 info
 * characters placed in them. MakeKey22 mixes the ID with the vendor code and runs the result
 * through Encrypt, MakeKey inserts the info characters and shuffles sections, GetInfo undoes the
 * shuffle, and CheckKey regenerates a key from the extracted info and compares. Generating a key
 * logs in to the dongle through GetHASPID.
 */
using System;

namespace LicenseLib
{
    public sealed class KeyGeneration
    {
        private static string MakeKey22(string info)
        {
            string key = string.Empty;
            string s = string.Empty;
            string strVCode = ALREDORVendorCode.CodeToString;

            string strHId = DongleLicense.GetHASPID();

            if (strHId == string.Empty)
                return string.Empty;

            // IDs are left-padded with 'f' to at least 10 characters, so a shorter ID still drives
            // 10 steps.
            while (strHId.Length < 10)
                strHId = "f" + strHId;

            int index = 0;
            int vc = 0;
            for (index = 0; index < strHId.Length; index++)
            {
                string t = strHId.Substring(index, 1);
                // Hex letters map in reverse, f to 10 up to a to 15, and digits map to their own
                // value.
                if (t == "f")
                    vc = 10;
                else if (t == "e")
                    vc = 11;
                else if (t == "d")
                    vc = 12;
                else if (t == "c")
                    vc = 13;
                else if (t == "b")
                    vc = 14;
                else if (t == "a")
                    vc = 15;
                else
                    vc = Convert.ToInt32(strHId.Substring(index, 1));

                // Each step drops vc more characters from the remaining vendor code and records vc
                // plus the next character, so ID "ffffffff1a" skips 10 eight times, then 1, then
                // 15, and needs a vendor code longer than 96.
                strVCode = strVCode.Substring(vc);
                s += vc.ToString() + strVCode.Substring(0, 1);
            }

            s = Encrypt.EncryptString(s);

            // Reads 22 characters backwards from the third-to-last, so s must be at least 24 long.
            for (int i = 0; i < 22; i++)
            {
                key += s.Substring(s.Length - 3 - i, 1);
            }

            if (key.Length == 22)
                return key;
            else
                return string.Empty;
        }

        /// <summary>
        /// Make a key
        /// </summary>
        /// <param name="info">S57 or SENC of Ship or NIS</param>
        /// <returns>Key</returns>
        public static string MakeKey(string info)
        {
            if (info.Length != 4)
                return string.Empty;

            string key = MakeKey22(info);

            if (key.Length != 22)
                return string.Empty;

            try
            {
                // Positions rise, so each insert leaves earlier ones in place and the info ends at
                // 8, 14, 16 and 20, where GetInfo reads it.
                key = key.Insert(8, info[0].ToString());
                key = key.Insert(14, info[1].ToString());
                key = key.Insert(16, info[2].ToString());
                key = key.Insert(20, info[3].ToString());

                // Convert.ToInt32 of a char gives its code, so 'A' (65) gives a = 5; with b = 6
                // the order becomes 0-2, 15-25, 9-14, 4-8, then old 3 at the end.
                int a = Convert.ToInt32(key[2]) % 10;
                int b = Convert.ToInt32(key[3]) % 10;
                int ab = a + b + 4;
                string prefix = key.Substring(0, 2);
                string middle1 = key[2].ToString();
                string after1 = key.Substring(4, a);
                string middle2 = key[3].ToString();
                string after2 = key.Substring(4 + a, b);
                string after3 = key.Substring(ab, key.Length - ab);
                key = prefix + middle1 + after3 + after2 + after1 + middle2;

                return key;
            }
            catch { return string.Empty; }
        }

        private static bool CheckKey(string cdkey, int channel)
        {
            if (cdkey.Length < 26)
                return false;
            return cdkey.Equals(KeyGeneration.MakeKey(GetInfo(cdkey)));
        }

        /// <summary>
        /// Get cdkey information
        /// </summary>
        /// <param name="cdkey">the key</param>
        /// <returns>the info EX: "T42W"</returns>
        public static string GetInfo(string cdkey)
        {
            try
            {
                int a = Convert.ToInt32(cdkey[2]) % 10;
                // Position 25 holds the character MakeKey moved from position 3; keys shorter than
                // 26 throw and return empty.
                int b = Convert.ToInt32(cdkey[25]) % 10;
                int ab = a + b + 4;
                string prefix = cdkey.Substring(0, 2);
                string middle1 = cdkey[2].ToString();
                string after1 = cdkey.Substring(cdkey.Length - a - 1, a);
                string middle2 = cdkey[25].ToString();
                string after2 = cdkey.Substring(cdkey.Length - a - b - 1, b);
                string after3 = cdkey.Substring(3, cdkey.Length - ab);
                string key = prefix + middle1 + middle2 + after1 + after2 + after3;
                string info = string.Empty;

                info += key[8];
                info += key[14];
                info += key[16];
                info += key[20];

                return info;
            }
            catch { return string.Empty; }
        }
    }
}
