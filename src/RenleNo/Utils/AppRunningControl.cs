using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RenleNo.Utils.Logging;

namespace RenleNo.Utils
{
    public static class AppRunningControl
    {
        private const int ProcessExitWaitMS = 5000;

        /// <summary>
        /// Closes the USB-to-Cloud app started from that drive, if it runs.
        /// </summary>
        public static void CloseRenleNoAppIfRunning(string driveRootPath)
        {
            StopApp(WinSys.APP_EXE_NAME, WinSys.APP_ID, driveRootPath);
        }

        /// <summary>
        /// Ends the processes of that name started from that drive (from any drive when
        /// driveRootPath is null). True when none of them is left.
        /// </summary>
        public static bool StopApp(string appName, string mutexWord, string driveRootPath)
        {
            bool allStopped = true;
            foreach (var process in GetRunningAppProcesses(appName, driveRootPath))
            {
                try
                {
                    process.Kill();
                    allStopped &= process.WaitForExit(ProcessExitWaitMS);
                }
                catch (Exception ex)
                {
                    allStopped = IsExited(process) && allStopped;
                    LogManager.Logger.Log("AppRunningControl.StopApp: could not stop {0}: {1}", appName, ex.Message);
                }
                finally
                {
                    process.Dispose();
                }
            }
            return allStopped;
        }

        /// <summary>
        /// True when the app runs: its mutex exists or a process of that name is found. Null on
        /// error.
        /// </summary>
        public static bool? CheckIfAppRunning(string appName, string mutexWord)
        {
            try
            {
                Mutex mutex;
                if (!string.IsNullOrEmpty(mutexWord) && Mutex.TryOpenExisting(mutexWord, out mutex))
                {
                    mutex.Dispose();
                    return true;
                }
                return GetRunningAppProcesses(appName, null).Length > 0;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Log("AppRunningControl.CheckIfAppRunning exception");
                LogManager.Logger.Log(ex);
                return null;
            }
        }

        /// <summary>
        /// The first process of that name started from that drive, or null.
        /// </summary>
        public static Process GetRunningAppProcess(string appName, string driveRootPath)
        {
            return GetRunningAppProcesses(appName, driveRootPath).FirstOrDefault();
        }

        private static Process[] GetRunningAppProcesses(string appName, string driveRootPath)
        {
            var processName = appName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? appName.Substring(0, appName.Length - 4) : appName;
            return Process.GetProcesses()
                .Where(p => IsNamed(p, processName) && !IsExited(p) && IsStartedFrom(p, driveRootPath))
                .ToArray();
        }

        private static bool IsNamed(Process process, string processName)
        {
            try
            {
                var monoProgramPath = GetMonoProgramPath(process);
                return string.Equals(monoProgramPath != null ? Path.GetFileNameWithoutExtension(monoProgramPath) : process.ProcessName, processName, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsExited(Process process)
        {
            try
            {
                return process.HasExited;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private static bool IsStartedFrom(Process process, string driveRootPath)
        {
            if (driveRootPath == null)
            {
                return true;
            }
            try
            {
                var programPath = GetMonoProgramPath(process) ?? process.MainModule.FileName;
                return programPath.StartsWith(Path.GetFullPath(driveRootPath), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A managed program that Mono runs has mono as its process name and main module; its own
        /// file is the first argument of its command line that ends in .exe. Null for any other
        /// process, and where there is no /proc.
        /// </summary>
        private static string GetMonoProgramPath(Process process)
        {
            var cmdlinePath = "/proc/" + process.Id + "/cmdline";
            if (!File.Exists(cmdlinePath))
            {
                return null;
            }
            var arguments = File.ReadAllText(cmdlinePath).Split('\0');
            if (!Path.GetFileName(arguments[0]).StartsWith("mono", StringComparison.Ordinal))
            {
                return null;
            }
            var exe = arguments.Skip(1).FirstOrDefault(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
            return exe == null ? null : Path.GetFullPath(exe);
        }
    }
}
