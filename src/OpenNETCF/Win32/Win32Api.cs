/*
 * Win32 interop types: a notification header giving sender window, control id and code, plus mouse
 * and modifier flags combinable as bits.
 */
using System;

namespace OpenNETCF.Win32
{
    public struct NMHDR
    {
        public IntPtr hwndFrom;
        public int idFrom;
        public Win32Window.NotificationMessage code;
    }

    [Flags]
    public enum MK : int
    {
        LBUTTON    = 0x0001,
        RBUTTON    = 0x0002,
        SHIFT      = 0x0004,
        CONTROL    = 0x0008,
        MBUTTON    = 0x0010,
    }
}
