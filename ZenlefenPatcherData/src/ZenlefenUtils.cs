using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Zenlefen.Utilities
{
    /// <summary>
    /// Byte, file and version helpers shared by the patcher parts.
    /// </summary>
    public static class ZenlefenUtils
    {
        public delegate void PauseDelegate(int param);

        public static string BytesToHexString(byte[] bytes)
        {
            StringBuilder b = new StringBuilder(bytes.Length * 2);
            foreach (byte x in bytes)
                b.Append(x.ToString("X2"));
            return b.ToString();
        }

        /// <summary>
        /// Throws FormatException on an odd length or a character that is not a hex digit.
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("Hex string has an odd length");

            byte[] toReturn = new byte[hex.Length / 2];
            for (int i = 0; i < toReturn.Length; i++)
                toReturn[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return toReturn;
        }

        public static bool AreByteArraysEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        public static void WriteBytesToFile(string filename, byte[] bytes)
        {
            File.WriteAllBytes(filename, bytes);
        }

        public static byte[] ReadFileBytes(string filename)
        {
            return File.ReadAllBytes(filename);
        }

        /// <summary>
        /// Clears the read-only flag first so the delete cannot be refused for it; a missing file
        /// is no error.
        /// </summary>
        public static void DeleteFileIgnoreRO(string filename)
        {
            if (!File.Exists(filename))
                return;
            File.SetAttributes(filename, FileAttributes.Normal);
            File.Delete(filename);
        }

        /// <summary>
        /// Creates the directory, emptied of everything it held if it already exists.
        /// </summary>
        public static void CreateDirectoryClean(string dir)
        {
            if (Directory.Exists(dir))
                DeleteDirectoryTree(dir);
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Copies only the files directly in src, overwriting; throws when src is missing.
        /// </summary>
        public static void CopyTopLevelFilesOnly(string src, string dst)
        {
            foreach (string file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Copies the whole tree of src into dst, overwriting; other files in dst are left alone.
        /// Throws on the first failure.
        /// </summary>
        public static void RecursiveDirCopyNotClean(string src, string dst)
        {
            RecursiveDirCopy(src, dst, false);
        }

        /// <summary>
        /// Like RecursiveDirCopyNotClean, but goes on past a file or folder that fails.
        /// </summary>
        public static void RecursiveDirCopyNoFail(string src, string dst)
        {
            RecursiveDirCopy(src, dst, true);
        }

        static void RecursiveDirCopy(string src, string dst, bool noFail)
        {
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
            {
                try
                {
                    string target = Path.Combine(dst, Path.GetFileName(file));
                    DeleteFileIgnoreRO(target);
                    File.Copy(file, target);
                }
                catch
                {
                    if (!noFail)
                        throw;
                }
            }
            foreach (string dir in Directory.GetDirectories(src))
            {
                try
                {
                    RecursiveDirCopy(dir, Path.Combine(dst, Path.GetFileName(dir)), noFail);
                }
                catch
                {
                    if (!noFail)
                        throw;
                }
            }
        }

        /// <summary>
        /// Deletes the directory with everything in it, read-only files included.
        /// </summary>
        public static void DeleteDirectoryTree(string dir)
        {
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Reads the decimal fields of a packed version number: major * 10^12 + minor * 10^9 +
        /// build * 10^5 + revision, so 1000247800001 is 1.0.2478.1.
        /// </summary>
        public static Version GetVersionFrom64BitNumber(ulong number)
        {
            int major = (int)(number / 1000000000000UL);
            int minor = (int)(number / 1000000000UL % 1000UL);
            int build = (int)(number / 100000UL % 10000UL);
            int revision = (int)(number % 100000UL);
            return new Version(major, minor, build, revision);
        }

        public static byte[] MD5FileHash(string filename)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(filename))
            {
                return md5.ComputeHash(fs);
            }
        }

        public static bool CompareMD5s(byte[] a, byte[] b)
        {
            return AreByteArraysEqual(a, b);
        }

        public static byte[] SerializeToBytes(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static object DeserializeFromBytes(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        /// <summary>
        /// Index of the n-th (1 based) occurrence of c in s, or -1 when there are fewer.
        /// </summary>
        public static int GetIndexOfNthCharacter(string s, char c, int n)
        {
            int index = -1;
            for (int i = 0; i < n; i++)
            {
                index = s.IndexOf(c, index + 1);
                if (index < 0)
                    return -1;
            }
            return index;
        }

        /// <summary>
        /// The physical address of the first network adapter that has one, or null.
        /// </summary>
        public static byte[] GetMACAddress()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Length >= 6)
                    return mac;
            }
            return null;
        }
    }
}
