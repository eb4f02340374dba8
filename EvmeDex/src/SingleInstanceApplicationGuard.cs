using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using EvmeDex.PInvoke;

namespace EvmeDex {
    /// <summary>
    /// Статичный класс проверяет, что в данной сессии в данный
    /// момент не запущено другого экземпляра с тем же именем.
    /// Показывает окно поверх всех окон и вывод его на передний
    /// план, если окно может быть найдено и если пользователь
    /// в текущей сессии имеет достаточно прав для его вывода
    /// на передний план.
    /// </summary>
    public static class SingleInstanceApplicationGuard {
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);


        private const int SW_RESTORE = 9;

        /// <summary>
        /// Проверяет, что в данной сессии в данный момент не запущено другого экземпляра с тем же именем.
        /// Показывает окно поверх всех окон и вывод его на передний план, если окно может быть найдено
        /// и если пользователь в текущей сессии имеет достаточно прав для его вывода на передний план.
        /// </summary>
        public static Mutex LaunchGuard() {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            string sid;
            try {
                sid = windowsIdentity != null
                    ? windowsIdentity.User.Value
                    : "unknown";
            } catch (NotImplementedException) {
                // Mono has no SIDs (and shares no Local\ mutexes between processes).
                sid = "unknown";
            }
            // The Local\ prefix limits the mutex to this session. Adding the user SID and the
            // assembly full name lets different users and different builds run side by side.
            var appName = string.Format(@"Local\{0}-{1}", sid, Assembly.GetEntryAssembly().FullName);
            bool createdNew;
            // initiallyOwned is true, so this thread owns the mutex. The caller must keep the
            // returned object alive, or the guard can be released early.
            var appMutex = new Mutex(true, appName, out createdNew);

            if (!createdNew) {
                var thisProcess = Process.GetCurrentProcess();
                var allOtherProcesses = Process.GetProcessesByName(thisProcess.ProcessName);
                foreach (var process in allOtherProcesses.Where(process => process.Id != thisProcess.Id))
                    if (sid.Equals(ProcessInfo.GetOwnerSid(process))) {
                        // A minimized window is restored first, because bringing an iconic window
                        // to the foreground alone would leave it minimized.
                        if (IsIconic(process.MainWindowHandle))
                            ShowWindow(process.MainWindowHandle, SW_RESTORE);
                        SetForegroundWindow(process.MainWindowHandle);
                        break;
                    }
                // The duplicate process ends here whether or not a window was found, so code after
                // LaunchGuard runs only in the first instance.
                thisProcess.Kill();
            }
            return appMutex;
        }
    }
}
