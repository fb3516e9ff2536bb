/*
 * Opens or creates registry keys and reads and writes string and DWORD values through P/Invoke to
 * coredll.dll, with zero options and access mask. Each read queries twice, first with no buffer to
 * learn the byte size, then into a buffer of that size. The open, create, close and write wrappers
 * return no status code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GalleBex
{
    /// <summary>
    /// Thin wrappers over the Windows CE registry functions in coredll.dll. The handles are raw
    /// uint values that the caller must close with CloseKey.
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// Return code of the sizing query that makes a read give its default.
        /// </summary>
        private const int NotSet = 87;

        [DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        static extern int RegOpenKeyEx(RootKey hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);

        [DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
        static extern int RegCreateKeyEx(RootKey hKey, string lpSubKey, int lpReserved, string lpClass, int dwOptions, int samDesired, IntPtr lpSecurityAttributes, ref uint phkResult, ref uint lpdwDisposition);

        [DllImport("coredll.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        static extern int RegCloseKey(uint hKey);

        [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
        static extern int RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, ref ValueKind lpType, byte[] lpData, ref int lpcbData);

        [DllImport("coredll.dll", EntryPoint = "RegSetValueExW", SetLastError = true)]
        static extern int RegSetValueEx(uint hKey, string lpValueName, int lpReserved, ValueKind lpType, byte[] lpData, int lpcbData);

        public static UInt32 OpenKey(RootKey root, string subKey)
        {
            UInt32 key = 0;
            RegOpenKeyEx(root, subKey, 0, 0, ref key);
            return key;
        }

        public static UInt32 CreateKey(RootKey root, string subKey)
        {
            UInt32 key = 0;
            UInt32 disposition = 0;
            RegCreateKeyEx(root, subKey, 0, null, 0, 0, IntPtr.Zero, ref key, ref disposition);
            return key;
        }

        public static void CloseKey(UInt32 key)
        {
            RegCloseKey(key);
        }

        public static String ReadString(UInt32 key, String name)
        {
            ValueKind type = 0;
            int cbData = 0;

            int rc = RegQueryValueEx(key, name, 0, ref type, null, ref cbData);
            // Either a NotSet code or a zero byte size from the sizing query ends the read with an
            // empty string, before any buffer is made.
            if (rc == NotSet) return "";

            if (cbData == 0) return "";

            Byte[] pBuffer = new Byte[cbData];
            RegQueryValueEx(key, name, 0, ref type, pBuffer, ref cbData);
            // The bytes are decoded as UTF-16 and trailing NULs removed: "ab" stored with its
            // terminator is 6 bytes, decoded to "ab\0" and returned as "ab".
            String str = Encoding.Unicode.GetString(pBuffer, 0, cbData);
            return str.TrimEnd(new char[] { '\0' });
        }

        public static Int32 ReadInt(UInt32 key, String name)
        {
            ValueKind type = 0;
            int cbData = 0;

            int rc = RegQueryValueEx(key, name, 0, ref type, null, ref cbData);
            // Same early exits as ReadString, returning -1; a stored -1 reads the same, so -1
            // cannot tell these cases from that value.
            if (rc == NotSet) return -1;

            if (cbData == 0) return -1;

            Byte[] pBuffer = new Byte[cbData];
            type = ValueKind.DWord;
            RegQueryValueEx(key, name, 0, ref type, pBuffer, ref cbData);
            // BitConverter reads the first four bytes in machine byte order and throws when fewer
            // than four came back.
            return BitConverter.ToInt32(pBuffer, 0);
        }


        public static void WriteString(UInt32 key, String name, String value)
        {
            // The terminator is stored too, so the byte count is 2 per character plus 2: "ab"
            // writes 6 bytes.
            Byte[] pBuffer = Encoding.Unicode.GetBytes(value + '\0');
            int cbData = pBuffer.Length;
            RegSetValueEx(key, name, 0, ValueKind.String, pBuffer, cbData);
        }

        public static void WriteInt(UInt32 key, String name, Int32 value)
        {
            // Four bytes in machine byte order, the layout ReadInt decodes.
            Byte[] pBuffer = BitConverter.GetBytes(value);
            int cbData = pBuffer.Length;
            RegSetValueEx(key, name, 0, ValueKind.DWord, pBuffer, cbData);
        }

        /// <summary>
        /// Predefined root handle values of the Windows registry API, passed in place of an opened
        /// key.
        /// </summary>
        public enum RootKey: uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        }

        /// <summary>
        /// Value type codes of the Windows registry API; only String and DWord are written here.
        /// </summary>
        public enum ValueKind
        {
            String = 1,
            ExpandString = 2,
            Binary = 3,
            DWord = 4,
            MultiString = 7
        }

    }
}
