// Stand-in for OpenNETCF.Win32.Win32Window: only the type that NMHDR names.
namespace OpenNETCF.Win32
{
    public class Win32Window
    {
        public enum NotificationMessage
        {
        }
    }
}
