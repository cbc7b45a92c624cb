using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Obnorio.Licensing
{
    /// <summary>
    /// Helper 
    /// </summary>
    public class LicenseUtility
    {
        /// <summary>
        /// Path to the registry key that holds license information.
        /// </summary>
        public const string RegistryKeyFenlerioLicense = @"SOFTWARE\Sample Vendor\Obnorio\License";
        /// <summary>
        /// Path to the company's registry key within HKLM.
        /// </summary>
        protected const string RegistrySubKey = @"SOFTWARE\Sample Vendor";
        /// <summary>
        /// Value name only; Read and Write upper-case value names, so its casing does not matter
        /// when passed to them.
        /// </summary>
        protected const string RegistryKeyRequestPath = @"RequestPath";

        /// <summary>
        /// Removes millesconds from the date provided.
        /// </summary>
        /// <param name="input">Date that should have the seconds removed.</param>
        /// <returns></returns>
        /// <remarks>
        /// This bit of code is required as .NET DateTime structures sometimes 
        /// record down into the milliseconds internally. As such, re-loading
        /// a date from the registry causes us to have a completely different hash
        /// value each time (which doesn't match the license key, causing us to 
        /// sometimes invalidate the license).
        /// </remarks>
        public static DateTime RemoveMilliseconds(DateTime input)
        {
            // Subtracts only the millisecond component, e.g. 12:00:00.750 becomes 12:00:00.000;
            // any ticks finer than one millisecond are left in place.
            return input.AddMilliseconds(input.Millisecond * -1);
        }

        /// <summary>
        /// Generates an MD5 hash string based on the string provided.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string GetMD5Hash(string input)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // ASCIIEncoding.UTF8 is the inherited Encoding.UTF8, so non-ASCII characters are
            // encoded as UTF-8. A null input throws here.
            byte[] originalBytes = ASCIIEncoding.UTF8.GetBytes(input);
            byte[] encodedBytes = md5.ComputeHash(originalBytes);

            // Convert the new bytes back to string
            StringBuilder sb = new StringBuilder();
            foreach (byte b in encodedBytes)
            {
                // Each byte gives two lowercase hex digits, so the 16-byte digest always becomes a
                // 32-character lowercase string. Keys are compared with ==, which is
                // case-sensitive.
                sb.Append(b.ToString("x2").ToLower());
            }
            
            return sb.ToString();
        }

        public enum RegistryHiveEnum
        {
            HKLocalMachine,
            HKClassesRoot,
            HKCurrentUser,
            HKCurrentConfig
        }

        /// <summary>
        /// Any value outside the four defined members, such as a cast integer, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private RegistryKey ResolveHive(RegistryHiveEnum hive)
        {
            // Resolve the hive
            if (hive == RegistryHiveEnum.HKClassesRoot)
                return Registry.ClassesRoot;
            if (hive == RegistryHiveEnum.HKLocalMachine)
                return Registry.LocalMachine;
            if (hive == RegistryHiveEnum.HKCurrentUser)
                return Registry.CurrentUser;
            if (hive == RegistryHiveEnum.HKCurrentConfig)
                return Registry.CurrentConfig;
            // Should never happen
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Reads a string value from the registry.
        /// </summary>
        /// <param name="key">Name of the registry value to be returned.</param>
        /// <returns></returns>
        public string Read(RegistryHiveEnum hive, string subkey, string key)
        {
            // Resolve the hive
            RegistryKey rootKey = ResolveHive(hive);

            // Open the key
            RegistryKey workingKey = rootKey.OpenSubKey(subkey);
            // A missing subkey returns null instead of throwing. A missing value also yields null.
            if (workingKey == null)
                return null;
            // Value names are upper-cased here and in Write, so callers may pass any casing. A
            // value stored as a non-string type, e.g. DWORD, makes this cast throw.
            return (string)(workingKey.GetValue(key.ToUpper()));
        }

        /// <summary>
        /// Writes a string to the registry.
        /// </summary>
        /// <param name="key">Name of the registry value to be saved.</param>
        /// <param name="value">Value to be saved.</param>
        /// <returns>True if the operation succeeded, false if not.</returns>
        public bool Write(RegistryHiveEnum hive, string subkey, string key, object value)
        {
            // Resolve the hive
            RegistryKey rootKey = ResolveHive(hive);

            // Open the key
            RegistryKey workingKey = rootKey.CreateSubKey(subkey);

            // Write the value
            workingKey.SetValue(key.ToUpper(), value);
            // Always true; failures such as lacking write access to HKLM surface as exceptions
            // instead.
            return true;
        }

        internal bool DeleteKey(RegistryHiveEnum hive, string subkey, string key)
        {
            // Resolve the hive
            RegistryKey rootKey = ResolveHive(hive);

            RegistryKey workingKey = rootKey.CreateSubKey(subkey);
            if (workingKey == null) return true;

            // DeleteValue throws ArgumentException when no value with exactly this name exists.
            workingKey.DeleteValue(key);

            return true;
        }

        /// <summary>
        /// Parses a date and removes milliseconds from the date to ensure
        /// the date is consistently valid.
        /// </summary>
        /// <param name="installDate"></param>
        /// <returns></returns>
        public static DateTime CleanDate(DateTime installDate)
        {
            // The ToString/Parse round trip uses the current culture's default format, which
            // prints whole seconds only. All sub-second ticks are dropped and Kind becomes
            // Unspecified.
            return DateTime.Parse(RemoveMilliseconds(installDate).ToString());
        }
    }
}
