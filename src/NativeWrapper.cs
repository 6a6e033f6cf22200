using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    public static class NativeWrapper
    {
        /// <summary>
        /// True when the machine has a connection; the connection flags are written into
        /// description.
        /// </summary>
        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(ref int description, int reservedValue);
    }

    /// <summary>
    /// WMI classes that WindowHelper queries.
    /// </summary>
    public enum WindowsAPIType
    {
        Win32_ComputerSystemProduct
    }

    /// <summary>
    /// WMI properties that WindowHelper reads.
    /// </summary>
    public enum WindowsAPIKeys
    {
        Version
    }
}
