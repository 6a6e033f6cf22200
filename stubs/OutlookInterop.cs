// Stand-in for the desktop mail client's interop declarations
// (Microsoft.Office.Interop.Outlook), whose package isn't served: the members WinAppLauncher calls,
// as IUnknown-based COM interfaces. The native stand-in in stubs/native implements them.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateItem(OlItemType ItemType);
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MailItem
    {
        string To { set; }
        string Body { set; }
        string CC { set; }
        string Subject { set; }
        void Display();
    }
}
