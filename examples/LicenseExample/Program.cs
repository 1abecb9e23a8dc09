using System;
using System.Windows.Forms;

using LicenseLib;

namespace LicenseExample
{
    /// <summary>
    /// The host program's part: make and write a key on the key-generator machine, or guard a driver with the licence service
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "keygen")
                return KeyGen(args[1], args[2]);
            if (args.Length == 2 && args[0] == "run")
                return Run(args[1]);
            Console.WriteLine("usage: LicenseExample keygen INFO FILE | LicenseExample run FILE");
            return 2;
        }

        /// <summary>
        /// Make a key for the plugged dongle and write it to the dongle and to the licence file
        /// </summary>
        private static int KeyGen(string info, string file)
        {
            Console.WriteLine("dongle ID: " + DongleLicense.GetHASPID());
            string key = KeyGeneration.MakeKey(info);
            if (key == string.Empty)
            {
                Console.WriteLine("no key for this dongle and info: nothing written");
                return 1;
            }
            Console.WriteLine("key: " + key);
            Console.WriteLine("formatted: " + DongleLicense.IsFormattedKey(key));
            bool toUsb = DongleLicense.SetLicenseToUSB(key);
            Console.WriteLine("written to the dongle: " + toUsb);
            bool toFile = new DongleLicense().SetLicenseToFILE(key, file);
            Console.WriteLine("written to " + file + ": " + toFile);
            return toUsb && toFile ? 0 : 1;
        }

        /// <summary>
        /// Check the licence now and every 30 seconds until the window is closed
        /// </summary>
        private static int Run(string file)
        {
            LicenseService service = new LicenseService(
                () => Console.WriteLine("driver started"),
                () => Console.WriteLine("driver stopped"),
                file);
            Console.WriteLine("licence holds: " + service.RunLicenseService());
            Application.Run(service);
            return 0;
        }
    }
}
