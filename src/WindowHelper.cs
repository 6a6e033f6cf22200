using System;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Interop;

namespace Evritra.Voice.Common
{
    public class WindowHelper
    {
        #region win32 api

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.System32)]
        private static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.System32)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 65536;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        #endregion

        /// <summary>
        /// Reports only the native connected-state result. The flags written into description are
        /// not used.
        /// </summary>
        public static bool IsInternetConnected()
        {
            int description = 0;
            if (!NativeWrapper.InternetGetConnectedState(ref description, 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the Version property of the first Win32_ComputerSystemProduct instance. It
        /// returns an empty string if there is no instance or the query throws, including when the
        /// property is null.
        /// </summary>
        public static string GetMachineVersion()
        {
            string machineVersion = "";
            try
            {
                ManagementClass deviceinfo = new ManagementClass(WindowsAPIType.Win32_ComputerSystemProduct.ToString());

                ManagementObjectCollection moc = deviceinfo.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    machineVersion = mo[WindowsAPIKeys.Version.ToString()].ToString();
                    break;
                }

            }
            catch (Exception)
            {
                // ignored
            }
            return machineVersion;
        }

        /// <summary>
        /// Check if UWP app installed or not.
        /// </summary>
        /// <returns>true if installed, false otherwise</returns>
        public static bool IsUWPAppInstalled(string packageFamilyName)
        {
            bool isAppInstalled = false;
            try
            {
                // Matches by package family name, and any count above zero counts as installed.
                // Errors are logged and reported as false.
                var packages = new Windows.Management.Deployment.PackageManager().FindPackages(packageFamilyName);
                if (packages != null && packages.Count() > 0)
                {
                    isAppInstalled = true;
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(nameof(WindowHelper), nameof(IsUWPAppInstalled), "Exception=" + ex.Message + ".");
            }

            return isAppInstalled;
        }

        /// <summary>
        /// Reads the current style, clears the maximize-box bit and writes the result back. With
        /// hideInTaskView, the window is also hidden from task view through its extended style. The
        /// handle is zero until the window's source has been created.
        /// </summary>
        public static void DisableMaximize(Window window, bool hideInTaskView = false)
        {
            var hwnd = new WindowInteropHelper(window).Handle;

            var value = (int)GetWindowLong(hwnd, GWL_STYLE);
            value &= ~WS_MAXIMIZEBOX;
            if (hideInTaskView)
                HideInTaskView(window);

            SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX);

        }

        public static void HideInTaskView(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            // Index -20 is the extended style. The tool-window bit is added to the bits it has.
            SetWindowLong(hwnd, -20, (int)GetWindowLong(hwnd, -20) | WS_EX_TOOLWINDOW);
        }
    }
}
