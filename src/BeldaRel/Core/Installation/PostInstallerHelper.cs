/*
 * Sets up and tears down a local copy of the app that a drive carries. DoPostInstall copies the
 * drive's app folder into a folder under local app data, binds .elsator to the copied
 * EncryptUSB.exe and sends shell change notifications. DoPostUninstall reverses this, and
 * ResetPostInstallation runs uninstall then install when a copy exists. The check methods inspect
 * the same folder, which GetCryptUSBLocalAppDataDirPath derives. Shell extensions are registered
 * through an elevated srm.exe plus a rename of their overlay registry keys, and Explorer is
 * restarted either by killing its processes or through its taskbar window. The only instance state
 * is one AssociationManager.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using BeldaRel.IO;
using BeldaRel.Shell;
using BeldaRel.Core.Win32;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using BrendanGrant.Helpers.FileAssociation;


namespace BeldaRel.Core.Installation
{
    /// <summary>
    /// Installs or removes the drive's companion app in the user's local app data, links the
    /// .elsator type to it, and manages shell extensions and the desktop shell.
    /// </summary>
    public class PostInstallerHelper
    {
        /// <summary>
        /// Win32 base value for application-defined window messages; the taskbar restart adds its
        /// offset to it.
        /// </summary>
        private const int WM_USER = 0x400;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool PostMessage(
        [In]IntPtr hWnd,
        [In, MarshalAs(UnmanagedType.U4)] UInt32 Msg,
        [In]IntPtr wParam,
        [In]IntPtr lParam);
        
        /// <summary>
        /// Returns IntPtr.Zero when no top-level window has the given class, which the taskbar
        /// restart loop uses to detect that the window is gone.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(
        [In, MarshalAs(UnmanagedType.LPTStr)]String lpClassName,
        [In, Optional]
        [MarshalAs(UnmanagedType.LPTStr)]String lpWindowName);

        /// <summary>
        /// Removes the .elsator binding, notifies the shell, then deletes the whole local app
        /// folder. The path is built with folder creation enabled, so a missing folder is first
        /// created and then deleted.
        /// </summary>
        public void DoPostUninstall(string drivePath)
        {
            string cryptUSBLocalAppDataDirPath = GetCryptUSBLocalAppDataDirPath();
            string progId = "{89D8D7D7-B052-41fd-88B3-05028BE39550}";
            // Uses the same progId as DoPostInstall so the removal matches the binding made there.
            DeassociateElsatorExtensionWithApp(progId);
            ShellChangeNotifyUtil.NotifyUPDATEIMAGE();
            ShellChangeNotifyUtil.NotifyASSOCCHANGED();
            ShellChangeNotifyUtil.NotifyALLEVENTS();
            IOUtil.DeleteDirectory(cryptUSBLocalAppDataDirPath, 20, 200);
        }
        
        /// <summary>
        /// Copies the app from the drive, points .elsator at the copied EncryptUSB.exe, then tells
        /// the shell to refresh.
        /// </summary>
        public void DoPostInstall(string drivePath)
        {
            string progId = "{89D8D7D7-B052-41fd-88B3-05028BE39550}";
            string cryptUSBLocalAppDataDirPath = GetCryptUSBLocalAppDataDirPath();
            // Collapses the doubled separator when drivePath ends with one, e.g. "E:\" gives
            // "E:\.ElsaTor\EncryptUSB\Windows\app\bin".
            string sourceAppDirPath = (drivePath + @"\.ElsaTor\EncryptUSB\Windows\app\bin").Replace(@"\\", @"\");
            // Falls back to a drive laid out with BIN at the root:
            // "E:\.ElsaTor\EncryptUSB\Windows\app\bin" becomes
            // "E:\BIN\EncryptUSB\Windows\app\bin". The fallback is not checked, so if it is
            // missing too, CopyAppDistribRecursive throws when it lists the source.
            if (!Directory.Exists(sourceAppDirPath)) 
            {
                sourceAppDirPath = sourceAppDirPath.Replace(@"\.ElsaTor", @"\BIN");
            }
            // Existing files in the destination are overwritten and files absent from the source
            // stay. ResetPostInstallation deletes the folder first when a copy already exists.
            CopyAppDistribRecursive(sourceAppDirPath, cryptUSBLocalAppDataDirPath);
            // Binds .elsator to the EncryptUSB.exe inside the local copy, not the one on the
            // drive.
            AssociateElsatorExtensionWithApp(progId, cryptUSBLocalAppDataDirPath);
            ShellChangeNotifyUtil.NotifyUPDATEIMAGE();
            ShellChangeNotifyUtil.NotifyASSOCCHANGED();
            ShellChangeNotifyUtil.NotifyALLEVENTS();
        }

        public void ResetPostInstallation(string drivePath)
        {
            // A copy counts only if the folder is non-empty and holds EncryptUSB.exe. Otherwise
            // stray files stay, and the install copies over them.
            var isExistentApp = this.CheckAppAlreadyExistsInLocalAppData();
            if (isExistentApp)
            {
                this.DoPostUninstall(drivePath);
            }

            this.DoPostInstall(drivePath);
        }

        /// <summary>
        /// Mirrors the source tree depth-first, creating each destination folder before its
        /// contents are copied, with overwrite on for files.
        /// </summary>
        public void CopyAppDistribRecursive(string sourceAppDirPath, string destAppDirPath)
        {
            IOUtil.EnsureDirectoryExists(destAppDirPath);
            var sourceAppDirInfo = new DirectoryInfo(sourceAppDirPath);
            var destAppDirInfo = new DirectoryInfo(destAppDirPath);
            foreach(var subFileSysInfo in sourceAppDirInfo.GetFileSystemInfos())
            {
                // Joining with a separator and collapsing doubles works whether or not FullName
                // ends in a backslash: "C:\App\" and "a.dll" give "C:\App\\a.dll", then
                // "C:\App\a.dll".
                var targetPath = (destAppDirInfo.FullName + @"\" + subFileSysInfo.Name).Replace(@"\\", @"\");
                // Entries are split by runtime type: a DirectoryInfo recurses, and anything else
                // is copied as a file.
                var subDirInfo = subFileSysInfo as DirectoryInfo;
                if (subDirInfo != null)
                {
                    CopyAppDistribRecursive(subFileSysInfo.FullName, targetPath);
                }
                else 
                {
                    IOUtil.CopyFile(subFileSysInfo.FullName, targetPath, true, 20, 200);
                }
            }
        }

        /// <summary>
        /// One manager per helper instance, shared by the associate and deassociate calls.
        /// </summary>
        AssociationManager assocManager = new AssociationManager(); 

        public void DeassociateElsatorExtensionWithApp(string progId)
        {
            // Any failure is swallowed, so DoPostUninstall still notifies the shell and deletes
            // the folder when the binding could not be removed.
            try
            {
                assocManager.Deassociate(progId, ".elsator");
            }
            catch { }
        }

        public void AssociateElsatorExtensionWithApp(string progId, string cryptUSBAppDataDirPath)
        {
            // Failures are swallowed here as well, so DoPostInstall cannot tell whether the
            // binding was made.
            try
            {
                String exePath = (cryptUSBAppDataDirPath + @"\" + "EncryptUSB.exe").Replace(@"\\", @"\");
                // The shell puts the opened file's path in place of %1. Both paths are quoted, as
                // either may hold spaces: "C:\Users\Ann Lee\...\EncryptUSB.exe" -OpenShell "D:\a.elsator".
                assocManager.Associate(
                    progId,
                    String.Format("\"{0}\" -OpenShell \"%1\"", exePath),
                    /* File extensions. */ ".elsator");
            }
            catch { }
        }        

        public bool CheckAppInSystemRegisteredLatest(string appDirPath)
        {
            // Passing true keeps this check from creating the folder as a side effect.
            var cryptUSBLocalAppDataDirPath = this.GetCryptUSBLocalAppDataDirPath(true);
            // This is an exact, case-sensitive string match; when the caller's folder is the
            // installed one, there is nothing to compare. A variant with a trailing backslash does
            // not match and falls through to the hash check.
            if (cryptUSBLocalAppDataDirPath == appDirPath)
            {
                return true;
            }
            var appIsInstalled = Directory.Exists(cryptUSBLocalAppDataDirPath) && Directory.GetFileSystemEntries(cryptUSBLocalAppDataDirPath).Length > 0;
            if (!appIsInstalled)
            {
                return false;
            }
            var appInstalledCryptUSBExePath = Path.Combine(cryptUSBLocalAppDataDirPath, "EncryptUSB.exe");
            if (!File.Exists(appInstalledCryptUSBExePath))
            {
                return false;
            }
            var appInstalledCryptUSBExeSHA = GetSHA256String(appInstalledCryptUSBExePath);
            // If appDirPath has no EncryptUSB.exe, File.ReadAllBytes throws and the exception
            // reaches the caller; only the installed side is checked above.
            var latestCryptUSBExeSHA = GetSHA256String(Path.Combine(appDirPath, "EncryptUSB.exe"));

            // Both strings come from GetSHA256String in the same dashed hex form, so equality
            // means the two executables have matching SHA-256 digests.
            var sameFiles = (string.Compare(appInstalledCryptUSBExeSHA, latestCryptUSBExeSHA) == 0);
            return sameFiles;
        }




        /// <summary>
        /// True only when the local folder exists, is non-empty and contains EncryptUSB.exe; other
        /// files alone do not count. The check never creates the folder.
        /// </summary>
        public bool CheckAppAlreadyExistsInLocalAppData()
        {
            // At first check if there is already an app instance in user's Local App Data folder (!!)
            var cryptUSBLocalAppDataDirPath = this.GetCryptUSBLocalAppDataDirPath(true);
            var appExists = Directory.Exists(cryptUSBLocalAppDataDirPath) && Directory.GetFileSystemEntries(cryptUSBLocalAppDataDirPath).Length > 0;
            if (!appExists)
            {
                return false;
            }
            var existentCryptUSBExePath = Path.Combine(cryptUSBLocalAppDataDirPath, "EncryptUSB.exe");
            if (!File.Exists(existentCryptUSBExePath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the whole file into memory and formats the 32-byte digest as dash-separated hex
        /// pairs, such as "3F-A0-..."; a missing or unreadable file throws.
        /// </summary>
        private static string GetSHA256String(string cryptUSBExePath)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] contents = File.ReadAllBytes(cryptUSBExePath);
                return BitConverter.ToString(sha256.ComputeHash(contents));
            }
        }

        /// <summary>
        /// Runs srm.exe from appDirPath elevated, to install the shell extension DLL from the same
        /// folder, then pads the overlay key names. For appDirPath "C:\App", the arguments are:
        /// install "C:\App\BeldaRel.ShellExtensions.dll" -codebase.
        /// </summary>
        public void RegisterShellExtensions(string appDirPath)
        {
            var srmExePath = this.GetServiceRegistrationManagerToolExePath(appDirPath);
            var argumentFormat = "install \"{0}\\BeldaRel.ShellExtensions.dll\" -codebase";
            var arguments = string.Format(argumentFormat, appDirPath);
            // The returned exit code is discarded, so the rename below runs whatever srm.exe
            // reports.
            this.RunCommandLineAsAdmin(srmExePath, arguments);
            this.AddSpacesStartCryptUSBShellIconOverlayRegistryKeyName();
        }

        private string GetServiceRegistrationManagerToolExePath(string appDirPath)
        {
            return appDirPath + @"\srm.exe";
        }

        /// <summary>
        /// Builds the .NET v4.0.30319 RegAsm path from the Windows folder, switching to Framework64
        /// on a 64-bit OS, e.g. "C:\Windows\Microsoft.NET\Framework64\v4.0.30319\Regasm.exe".
        /// </summary>
        private string GetRegAsmToolExePath()
        {
            var sysWindowsDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var regAsmExePath = string.Format(@"{0}\Microsoft.NET\Framework\v4.0.30319\Regasm.exe", sysWindowsDirPath);
            regAsmExePath = Environment.Is64BitOperatingSystem ? regAsmExePath.Replace(@"\Framework\", @"\Framework64\") : regAsmExePath;
            return regAsmExePath;
        }

        /// <summary>
        /// Undoes RegisterShellExtensions in reverse order: key names are trimmed back first, then
        /// srm.exe uninstalls the DLL, elevated.
        /// </summary>
        public void UnregisterShellExtensions(string appDirPath)
        {
            this.TrimStartCryptUSBShellIconOverlayRegistryKeyName();
            var srmExePath = this.GetServiceRegistrationManagerToolExePath(appDirPath);
            var argumentFormat = "uninstall \"{0}\\BeldaRel.ShellExtensions.dll\"";
            var arguments = string.Format(argumentFormat, appDirPath);
            this.RunCommandLineAsAdmin(srmExePath, arguments);
        }

        /// <summary>
        /// Prefixes five spaces to each overlay identifier key whose trimmed name starts with
        /// BeldaRelUSB. Padded names still match the filter, so each call adds five more spaces,
        /// and TrimStart in the reverse method removes them all. The key is opened under HKLM for
        /// writing, so a refused access or a missing key ends in an exception.
        /// </summary>
        private void AddSpacesStartCryptUSBShellIconOverlayRegistryKeyName()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers", true))
            {
                // GetSubKeyNames returns an array, so renaming keys while the filtered names are
                // enumerated does not disturb the enumeration.
                var ourIDSubKeyNames = key.GetSubKeyNames().Where(n => n.TrimStart().StartsWith("BeldaRelUSB"));
                foreach (var ourIDSubKeyName in ourIDSubKeyNames)
                {
                    RegistryUtilities.RenameSubKey(key, ourIDSubKeyName, "     " + ourIDSubKeyName);
                }
            }
        }
        
        /// <summary>
        /// Strips all leading whitespace from the same set of keys, restoring their unpadded names.
        /// </summary>
        private void TrimStartCryptUSBShellIconOverlayRegistryKeyName()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers", true))
            {
                var ourIDSubKeyNames = key.GetSubKeyNames().Where(n => n.TrimStart().StartsWith("BeldaRelUSB"));
                foreach (var ourIDSubKeyName in ourIDSubKeyNames)
                {
                    RegistryUtilities.RenameSubKey(key, ourIDSubKeyName, ourIDSubKeyName.TrimStart());
                }
            }
        }

        public void RestartExplorer()
        {
            this.RestartExplorerProcessKill();
        }

        public void RestartExplorerShellTrayWnd()
        {
            try
            {
                // Posts a WM_USER-based message to the taskbar window, then polls once a second
                // until no such window is found. The wait has no time limit.
                IntPtr handle = FindWindow("Shell_TrayWnd", null);
                PostMessage(handle, WM_USER + 0x1B4, (IntPtr) 0, (IntPtr) 0);
                while (true)
                {
                    handle = FindWindow("Shell_TrayWnd", null);
                    if (handle.ToInt32() == 0) {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                
            }
            catch (Exception)
            {

            }
            // Explorer is started even when posting or polling threw, as the catch above is empty.
            PostInstallerHelper.StartExplorer();
        }

        /// <summary>
        /// Starts %WINDIR%\explorer.exe directly rather than through the shell; a WINDIR of
        /// "C:\Windows" gives "C:\Windows\explorer.exe".
        /// </summary>
        private static void StartExplorer()
        {
            var explorerExePath = string.Format(@"{0}\{1}", 
                Environment.GetEnvironmentVariable("WINDIR"), "explorer.exe");
            var process = new Process();
            process.StartInfo = new ProcessStartInfo()
            {
                FileName = explorerExePath,
                UseShellExecute = false,
            };
            process.Start();
        }

        public void RestartExplorerProcessKill()
        {
            try
            {
                // All kills share one try block, so a Kill that throws skips the remaining
                // processes.
                var processes = Process.GetProcessesByName("explorer");
                if (processes != null) 
                {
                    foreach(var p in processes) 
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception)
            {
                
            }
            try 
            {
                // Explorer is launched only if no explorer process is found right after the kills;
                // if one is running, nothing is started.
                var processes = Process.GetProcessesByName("explorer");
                if (processes == null || processes.Length == 0)
                {
                    PostInstallerHelper.StartExplorer();
                }
            }
            catch (Exception)
            {
                
            }
        }


        /// <summary>
        /// Starts the program through the shell with the runas verb, which brings up the elevation
        /// prompt, then blocks until it exits and returns its exit code. Any exception, such as a
        /// declined prompt, yields int.MinValue instead.
        /// </summary>
        public int RunCommandLineAsAdmin(string exePath, string arguments)
        {
            try
            {
                // Construct a new process Start Info and set Arguments.
                var procStartInfo = new ProcessStartInfo();
                procStartInfo.CreateNoWindow = true;
                procStartInfo.FileName = exePath;
                procStartInfo.Arguments = arguments;
                procStartInfo.UseShellExecute = true;
                // runas is a shell verb, so it relies on UseShellExecute being true above.
                procStartInfo.Verb = "runas";

                // Run the command and return process Exit Code.
                using (Process proc = Process.Start(procStartInfo))
                {
                    proc.WaitForExit();
                    return proc.ExitCode;
                }

            }
            catch (Exception)
            {
                return int.MinValue;
            }
        }

        private string GetCryptUSBLocalAppDataDirPath(bool preventDirectoryCreation = false)
        {
            // Gives "<LocalAppData>\.ElsaTor\EncryptUSB", e.g.
            // "C:\Users\me\AppData\Local\.ElsaTor\EncryptUSB"; TrimEnd drops any trailing
            // backslash before Path.Combine joins the parts.
            var appDirPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).TrimEnd('\\'), 
                @".ElsaTor\EncryptUSB"
            );
            // By default the folder is created as a side effect; the check methods pass true to
            // avoid this.
            if (!preventDirectoryCreation)
            {
                IOUtil.EnsureDirectoryExists(appDirPath);
            }
            return appDirPath;
        }
        

        public string[] GetUserPathsToOmitDuringCleanUpdate() 
        {
            // Relative paths that match the drive layout DoPostInstall reads from, where the app
            // sits in EncryptUSB\Windows\app\bin. The osx folder and the key file are listed
            // whole, and each call returns a new array.
            return new string[]
            {
                                @".ElsaTor\EncryptUSB\Windows\app\bin\license.dat",
                                @".ElsaTor\EncryptUSB\Windows\app\bin\logs",
                                @".ElsaTor\EncryptUSB\Windows\app\bin\EncryptUSB_UserSettings.config.xml", 
                                @".ElsaTor\EncryptedFileKey.cxcrypc", 
                                @".ElsaTor\EncryptUSB\osx",
            };
        }

        public string[] GetUserPathsToOmitDuringCleanUpdateLegacy()
        {
            // Covers the older layout, where license and settings files sit directly in
            // EncryptUSB; there the whole Windows folder is listed rather than single files inside
            // it.
            return new string[]
            {
                // Specific exceptions for .NET EncryptUSB.
                @".ElsaTor\EncryptUSB\license.dat",
                @".ElsaTor\EncryptUSB\EncryptUSB_UserSettings.config.xml", 
                @".ElsaTor\EncryptedFileKey.cxcrypc", 
                @".ElsaTor\EncryptUSB\Windows",
                @".ElsaTor\EncryptUSB\osx",
            };
        }

    }
}
