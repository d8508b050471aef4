/*
 * Windows Installer custom actions that add or remove a firewall exception for an executable, and
 * that end running processes of a fixed name. FirewallOpen and FirewallClose read a '|'-separated
 * CustomActionData value holding a native DLL path and then an executable path. They pass both
 * paths to SetWindowsFirewallApplication, which loads the DLL, calls the export matching the
 * requested setting and frees the library. KillPrintFinishNotice calls AppExit. All three custom
 * actions return Success whatever happens inside them.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace MinoMex
{
    public class CustomActions
    {
        private const string FenveNiaFinishNoticeName = "FenveNiaFinishNotice";

        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "LoadLibrary")]
        private static extern System.IntPtr LoadLibrary(string lpFileName);
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(System.IntPtr hModule);
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetProcAddress")]
        private static extern System.IntPtr GetProcAddress(System.IntPtr hModule, string lpProcName);
        private delegate int WindowsFirewallApplicationOpen(string name, string proc, int type);
        private delegate int WindowsFirewallApplicationClose(string name);
        private enum FirewallSetting { DoClose = 0, DoOpen = 1 };

        /// <summary>
        /// Custom action that adds a firewall exception for the application.
        /// </summary>
        [CustomAction]
        public static ActionResult FirewallOpen(Session session)
        {
            // For a value such as "C:\x.dll|C:\y.exe", index 0 is the DLL path and index 1 the
            // executable path; a value with no '|' makes the index-1 read throw.
            string[] customActionData = session["CustomActionData"].Split('|');

            string dllPath = customActionData[0];
            string exePath = customActionData[1];

            // If either path is empty the firewall call is skipped, yet the action still returns
            // Success; the native result is not checked.
            if ((dllPath != "") && (exePath != ""))
            {
                SetWindowsFirewallApplication(dllPath, exePath, FirewallSetting.DoOpen);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Resolves the export by name in the loaded module and calls it through a delegate from
        /// GetDelegateForFunctionPointer, so each delegate signature must match its native export;
        /// returns that export's int result.
        /// </summary>
        private static int SetWindowsFirewallApplication(string dllPath, string exePath, FirewallSetting firewallSetting)
        {
            int retVal = 1;
            IntPtr dllPointer = LoadLibrary(dllPath);
            if (firewallSetting == FirewallSetting.DoOpen)
            {
                WindowsFirewallApplicationOpen fwOpen;
                IntPtr fwOpenPointer = GetProcAddress(dllPointer, "WindowsFirewallApplicationOpen");
                fwOpen = (WindowsFirewallApplicationOpen)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(fwOpenPointer, typeof(CustomActions.WindowsFirewallApplicationOpen));

                // Passes the executable path, the process-name constant and 0 as the three
                // arguments of the open export.
                retVal = fwOpen(exePath, FenveNiaFinishNoticeName, 0);
            }
            else
            {
                WindowsFirewallApplicationClose fwClose;
                IntPtr fwClosePointer = GetProcAddress(dllPointer, "WindowsFirewallApplicationClose");
                fwClose = (WindowsFirewallApplicationClose)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(fwClosePointer, typeof(CustomActions.WindowsFirewallApplicationClose));

                retVal = fwClose(exePath);
            }

            // The library is freed only after the native call returns, so the delegate must not be
            // used past this point.
            FreeLibrary(dllPointer);

            return retVal;
        }

        /// <summary>
        /// Custom action that removes the firewall exception for the application.
        /// </summary>
        [CustomAction]
        public static ActionResult FirewallClose(Session session)
        {
            string[] customActionData = session["CustomActionData"].Split('|');

            string dllPath = customActionData[0];
            string exePath = customActionData[1];

            if ((dllPath != "") && (exePath != ""))
            {
                SetWindowsFirewallApplication(dllPath, exePath, FirewallSetting.DoClose);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult KillPrintFinishNotice(Session session)
        {
            AppExit();

            return ActionResult.Success;
        }


        /// <summary>
        /// Creates or opens a global named mutex, kills every process with the constant name, then
        /// closes the mutex handle; any exception is swallowed so the install step never fails
        /// here.
        /// </summary>
        private static void AppExit()
        {
            try
            {
                System.Threading.Mutex appMutex = new System.Threading.Mutex(false, @"Global\FenveNiaFinishNotice_{0661DD56-EF52-4571-A690-847FF22CC025}");
                // GetProcessesByName matches the process name without its ".exe" extension.
                foreach (System.Diagnostics.Process localProc in System.Diagnostics.Process.GetProcessesByName(FenveNiaFinishNoticeName))
                {
                    localProc.Kill();
                }
                appMutex.Close();
            }
            catch
            {
            }
        }
    }
}
