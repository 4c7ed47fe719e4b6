/*
 * Checks the update check against a local server offering a given version. Also checks that
 * arguments built for the external launcher, handed to the installer executable, are read back as
 * the AppUpdate action for drive E, as shown by the installer's log.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BeldaRel.Core;
using CryptUSB.Distribution;
using RenleNo.Utils;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class AppUpdateManagerTests
    {
        /// <summary>
        /// A caller of the update check that records its answer.
        /// </summary>
        private sealed class CheckingCaller : IAppUpdateCheckingForm, IAppExitFunctionality
        {
            /// <summary>
            /// The check ends asynchronously, so the test waits on this event instead of reading
            /// UpdateAvailable at once.
            /// </summary>
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();
            public bool UpdateAvailable;

            public void UpdateCheckStarted() { }

            public void UpdateCheckCompleted(bool updateAvailable)
            {
                UpdateAvailable = updateAvailable;
                Completed.Set();
            }

            /// <summary>
            /// Runs the delegate at once on the calling thread; there is no UI thread to hand it to
            /// here.
            /// </summary>
            public object Invoke(Delegate method) { return method.DynamicInvoke(); }

            public object Invoke(Delegate method, params object[] args) { return method.DynamicInvoke(args); }

            public CultureInfo LanguageCultureInfo { get { return CultureInfo.InvariantCulture; } }

            public void AppExit() { }
        }

        private static bool CheckForUpdate()
        {
            var caller = new CheckingCaller();
            var manager = new AppUpdateManager("installer", AppUpdateManager.ActionAfterDriveUpdated_.NoAction, caller, new NoLoggingLogger());
            Assert.Equal(new Version(7, 1, 5, 0), manager.GetThisAppVersion());
            manager.CallCheckUpdateAndNotifyResultAsync("E:\\", caller);
            // Thirty seconds at most, so a check that never reports fails the test instead of
            // hanging it.
            Assert.True(caller.Completed.Wait(30000));
            return caller.UpdateAvailable;
        }

        [Fact]
        public void UpdateCheckComparesTheServersVersionWithThisOne()
        {
            using (new TestServer("7.1.6.0"))
            {
                Assert.True(CheckForUpdate());
            }
            using (new TestServer("7.1.5.0"))
            {
                Assert.False(CheckForUpdate());
            }
            Assert.False(CheckForUpdate());
        }

        [Fact]
        public void ExternalLauncherArgumentsAreReadBackByTheInstallersCommandLineRules()
        {
            var args = new ExternalLauncherCore.Parameters { DriveLetter = 'E' }.ToArgs();
            using (var temp = new TempFolder())
            {
                var startInfo = new ProcessStartInfo(Path.Combine(Repo.TestOutput, "EncryptUSBInstaller.exe"), string.Join(" ", args))
                {
                    UseShellExecute = false,
                    WorkingDirectory = temp.Path
                };
                // Its temp folder, with the log, in this test's folder; no drive-letter mapping, so
                // drive E stays a name that leads nowhere.
                startInfo.EnvironmentVariables["TMPDIR"] = temp.Path;
                startInfo.EnvironmentVariables.Remove("MONO_IOMAP");
                using (var installer = Process.Start(startInfo))
                {
                    try
                    {
                        // The test expects the installer's log in its temp folder, inside a folder
                        // named after its process id.
                        var logFolder = Path.Combine(temp.Path, "elsaTor_install_" + installer.Id);
                        Func<string> log = () => Directory.Exists(logFolder)
                            ? string.Concat(Directory.GetFiles(logFolder, "CryptUSBInstaller*.log").Select(f => File.ReadAllText(f)))
                            : "";
                        Ui.PumpUntil(() => log().Contains("launchingAction="), 30000);
                        Assert.Contains("Installing EncryptUSB: launchingAction=AppUpdate driveLetter=E", log());
                    }
                    finally
                    {
                        // Killed and awaited before the temp folder is disposed, so nothing there
                        // is still held open by the installer.
                        installer.Kill();
                        installer.WaitForExit();
                    }
                }
            }
        }
    }
}
