using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Zenlefen.Utilities;

namespace Zenlefen.Patcher.Data
{
    /// <summary>
    /// Convert username and password to the forms used by the server and the launch command line
    /// </summary>
    public static class ZenleFenPasswordHash
    {
        public static byte[] MakeServerHash(string username, string password)
        {
            MD5 cp = new MD5CryptoServiceProvider();

            // Username and password are joined with no separator and hashed as UTF-16 bytes, and
            // the server must build the string the same way.
            String combined = username + password + "SERVER_HASH_SALT_PLACEHOLDER";
            UnicodeEncoding ue = new UnicodeEncoding();
            return cp.ComputeHash(ue.GetBytes(combined));
        }

        /// <summary>
        /// Obfuscates a password for the launch command line by mixing it with a key,
        /// the machine name and the given MAC address, as 32 bytes of hex.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string EncryptPasswordForCommandLine(string password, byte[] mac)
        {
            byte[] hardCoded = ZenlefenUtils.GetMACAddress();
            string cipher = "PLACEHOLDER_KEY_0123456789ABCDEF";
            string machineName = System.Environment.MachineName;
            string toReturn = "";

            // A missing or short MAC becomes six zero bytes, which keeps mac[i % 6] in range.
            if (mac == null || mac.Length < 6)
                mac = new byte[6];

            // Characters outside ASCII become '?'. The trailing zero separates repeats when the
            // password cycles over the 32 steps, and characters beyond the 32nd have no effect.
            byte[] bPass = new ASCIIEncoding().GetBytes(password);    // add a trailing 0
            byte[] bPassZero = new byte[bPass.Length + 1];
            bPass.CopyTo(bPassZero, 0);

            // cipher must hold at least 32 characters. The output is always 64 hex characters.
            for (int i = 0; i < 32; i++)
            {
                int ord = cipher[i];
                ord ^= machineName[i % machineName.Length];
                ord ^= mac[i % 6];
                ord ^= (787 * i);
                ord ^= bPassZero[i % bPassZero.Length];

                // Only the low byte is kept, so 787 * i matters only modulo 256 and each step
                // gives two hex digits.
                ord = ord & 255;        // min byte
                toReturn += ord.ToString("X02");
            }
            return toReturn;
        }

        /// <summary>
        /// Uses this machine's MAC address
        /// </summary>
        public static string EncryptPasswordForCommandLine(string password)
        {
            byte[] bMac = ZenlefenUtils.GetMACAddress();
            return EncryptPasswordForCommandLine(password, bMac);
        }
    }
}
