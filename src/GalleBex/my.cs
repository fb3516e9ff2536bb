using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GalleBex
{
    /// <summary>
    /// Thin wrappers over the Windows CE registry functions in coredll.dll. The handles are raw
    /// uint values that the caller must close with lk.
    /// </summary>
    public class my
    {
        /// <summary>
        /// When a query returns this code, the value is treated as absent.
        /// </summary>
        private const int NotSet = 87;

        [DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        static extern int RegOpenKeyEx(rk hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);

        [DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
        static extern int RegCreateKeyEx(rk hKey, string lpSubKey, int lpReserved, string lpClass, int dwOptions, int samDesired, IntPtr lpSecurityAttributes, ref uint phkResult, ref uint lpdwDisposition);

        [DllImport("coredll.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        static extern int RegCloseKey(uint hKey);

        [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
        static extern int RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, ref kt lpType, byte[] lpData, ref int lpcbData);

        [DllImport("coredll.dll", EntryPoint = "RegSetValueExW", SetLastError = true)]
        static extern int RegSetValueEx(uint hKey, string lpValueName, int lpReserved, kt lpType, byte[] lpData, int lpcbData);

        /// <summary>
        /// Opens an existing key. If the open fails, this returns 0, which callers must check
        /// before using the key.
        /// </summary>
        public static UInt32 ok(my.rk rk, string sk)
        {
            UInt32 k = 0;
            my.RegOpenKeyEx(rk, sk, (Int32)0, (Int32)0, ref k);
            return k;
        }

        /// <summary>
        /// Creates the key or opens it if it already exists. The disposition is ignored.
        /// </summary>
        public static UInt32 ck(my.rk k, string sk)
        {
            UInt32 k1 = 0;
            UInt32 klpd = 0;
            my.RegCreateKeyEx(k, sk, (Int32)0, (String)null, (Int32)0, (Int32)0, IntPtr.Zero, ref k1, ref klpd);
            return k1;
        }

        public static void lk(UInt32 k)
        {
            RegCloseKey(k);
        }

        public static String rs(UInt32 k, String n)
        {
            kt type = (kt)0;
            int cbData = 0;

            // The first call passes a null buffer only to learn the size needed.
            int rc = my.RegQueryValueEx(k, n, (Int32)0, ref type, null, ref cbData);
            if (rc == NotSet) return "";

            if (cbData == 0) return "";

            Byte[] pBuffer = new Byte[cbData];
            my.RegQueryValueEx(k, n, (Int32)0, ref type, pBuffer, ref cbData);
            // Registry strings are stored as UTF-16, and the stored terminator is trimmed. For
            // example, "ab" is 6 bytes with its terminator and comes back as "ab".
            String str = Encoding.Unicode.GetString(pBuffer, 0, cbData);
            return str.TrimEnd(new char[] { '\0' });
        }

        public static Int32 ri(UInt32 k, String n)
        {
            kt type = (kt)0;
            int cbData = 0;

            int rc = my.RegQueryValueEx(k, n, (Int32)0, ref type, null, ref cbData);
            // A missing value returns -1, so a stored -1 cannot be told apart from an absent
            // value.
            if (rc == NotSet) return -1;

            if (cbData == 0) return -1;

            Byte[] pBuffer = new Byte[cbData];
            type = kt.DWord;
            my.RegQueryValueEx(k, n, (Int32)0, ref type, pBuffer, ref cbData);
            // This reads the first 4 bytes as a little-endian integer and does not check the
            // stored type.
            return BitConverter.ToInt32(pBuffer, 0);
        }


        public static void ws(UInt32 k, String n, String v)
        {
            // The terminator is written with the string. For example, "ab" becomes 6 bytes.
            Byte[] pBuffer = Encoding.Unicode.GetBytes(v + '\0');
            int cbData = pBuffer.Length;
            my.RegSetValueEx(k, n, (Int32)0, kt.String, pBuffer, cbData);
        }

        public static void wi(UInt32 k, String n, Int32 v)
        {
            // A DWord is always 4 bytes.
            Byte[] pBuffer = BitConverter.GetBytes(Convert.ToInt32(v));
            int cbData = pBuffer.Length;
            my.RegSetValueEx(k, n, (Int32)0, kt.DWord, pBuffer, cbData);
        }

        public enum rk: uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        }

        public enum kt
        {
            String = 1,
            ExpandString = 2,
            Binary = 3,
            DWord = 4,
            MultiString = 7
        }

    }
}
