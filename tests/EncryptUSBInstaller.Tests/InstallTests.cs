/*
 * Drives the installer window end to end. One temporary folder from the base class stands in for
 * the USB drive and another for local application data. A local server serves the version info and
 * the installation zip. Each test picks a launching action, installs, reads the outcome and status
 * the window shows, then checks the files on the drive and, for a plain install, the local copy
 * and the registry.
 */
using System.IO;
using System.Linq;
using BeldaRel.Core.Installation;
using CryptUSB.Distribution;
using Microsoft.Win32;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class InstallTests : DriveAndLocalAppDataTest
    {
        /// <summary>
        /// Removes any shortcut the installer made before the base class cleans up.
        /// </summary>
        public override void Dispose()
        {
            InstallerUnderTest.RemoveShortcut();
            base.Dispose();
        }

        /// <summary>
        /// Relative paths here use forward slashes, and Path.Combine joins them onto the drive
        /// folder as they are.
        /// </summary>
        private string OnDrive(string relativePath)
        {
            return Path.Combine(Drive.Path, relativePath);
        }

        private void PutOnDrive(string relativePath, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(OnDrive(relativePath)));
            File.WriteAllText(OnDrive(relativePath), content);
        }

        [Fact]
        public void InstallPutsTheAppOnTheDriveAndRegistersIt()
        {
            // The server is needed only while installing; the checks after it look at files and
            // the registry alone.
            using (new TestServer())
            {
                var installer = new InstallerUnderTest(InstallerLaunchingAction.Run);
                installer.InstallTo(Drive.Path);

                Assert.Equal("Install complete", installer.Outcome);
                Assert.Equal(100, Ui.Control<System.Windows.Forms.ProgressBar>(installer, "progressInstalling").Value);
                // After a finished install, the action button turns into Run EncryptUSB and stays
                // enabled.
                Assert.Equal("Run EncryptUSB", installer.Button.Text);
                Assert.True(installer.Button.Enabled);
                installer.Hide();
            }
            // The launcher sits at the drive root, USB-to-Cloud under .ElsaTor, and the app itself
            // under Windows/app/bin, with a copy in local application data.
            Assert.True(File.Exists(OnDrive("EncryptUSB.exe")));
            Assert.True(File.Exists(OnDrive(".ElsaTor/USB-to-Cloud.exe")));
            Assert.True(File.Exists(OnDrive(".ElsaTor/EncryptUSB/Windows/app/bin/EncryptUSB.exe")));
            var localCopy = Path.Combine(LocalAppData.Path, ".ElsaTor/EncryptUSB/EncryptUSB.exe");
            Assert.True(File.Exists(localCopy));
            // The registration check is run against the bin folder on the drive.
            Assert.True(new PostInstallerHelper().CheckAppInSystemRegisteredLatest(OnDrive(".ElsaTor/EncryptUSB/Windows/app/bin")));
            // The .elsator extension names the ProgId, and that ProgId's open command starts
            // EncryptUSB.exe with -OpenShell and the opened file.
            using (var extension = Registry.ClassesRoot.OpenSubKey(".elsator"))
            using (var command = Registry.ClassesRoot.OpenSubKey(ProgId + @"\shell\open\command"))
            {
                Assert.Equal(ProgId, extension.GetValue(""));
                // Quoted, as the local application data folder may hold spaces.
                Assert.Matches("^\"[^\"]+EncryptUSB.exe\" -OpenShell \"%1\"$", (string)command.GetValue(""));
            }
        }

        [Fact]
        public void UpdateReplacesTheAppAndKeepsTheUsersFiles()
        {
            // An existing install whose files the update must tell apart: app files to replace or
            // remove, and a licence, logs and settings to keep.
            const string bin = ".ElsaTor/EncryptUSB/Windows/app/bin/";
            PutOnDrive("EncryptUSB.exe", "old launcher");
            PutOnDrive(bin + "EncryptUSB.exe", "old app");
            PutOnDrive(bin + "old.dll", "old");
            PutOnDrive(bin + "license.dat", "licence");
            PutOnDrive(bin + "logs/app.log", "log");
            // The user settings of a legacy install are kept and move to the current layout.
            PutOnDrive(".ElsaTor/EncryptUSB/EncryptUSB.exe", "legacy app");
            PutOnDrive(".ElsaTor/EncryptUSB/EncryptUSB_UserSettings.config.xml", "settings");

            using (new TestServer())
            {
                var installer = new InstallerUnderTest(InstallerLaunchingAction.AppUpdate);
                installer.InstallTo(Drive.Path);
                Assert.Equal("Update complete", installer.Outcome);
                installer.Hide();
            }

            Assert.NotEqual("old launcher", File.ReadAllText(OnDrive("EncryptUSB.exe")));
            Assert.NotEqual("old app", File.ReadAllText(OnDrive(bin + "EncryptUSB.exe")));
            // old.dll is gone after the update, while license.dat and the logs folder in bin
            // survive it.
            Assert.False(File.Exists(OnDrive(bin + "old.dll")));
            Assert.Equal("licence", File.ReadAllText(OnDrive(bin + "license.dat")));
            Assert.Equal("log", File.ReadAllText(OnDrive(bin + "logs/app.log")));
            Assert.Equal("settings", File.ReadAllText(OnDrive(bin + "EncryptUSB_UserSettings.config.xml")));
            Assert.False(File.Exists(OnDrive(".ElsaTor/EncryptUSB/EncryptUSB.exe")));
        }
    
        [Fact]
        public void FailuresReachTheWindowWithTheirMessage()
        {
            // The update server is down.
            var installer = new InstallerUnderTest(InstallerLaunchingAction.Run);
            // With no server, the install fails at the download step.
            installer.InstallTo(Drive.Path);
            Assert.Equal("Could not install", installer.Outcome);
            Assert.Equal("Could not download the installation files.", installer.Status);
            // Another drive can be picked, or the list refreshed.
            Assert.True(Ui.Control<System.Windows.Forms.ComboBox>(installer, "cbDrives").Visible);
            Assert.True(Ui.Control<System.Windows.Forms.Button>(installer, "btnRefreshDrives").Visible);
            installer.Hide();

            using (var server = new TestServer())
            {
                var versionInfo = Path.Combine(server.Folder, "EncryptUSB_VersionInfo.xml");
                var zip = Path.Combine(server.Folder, "EncryptUSB_Installation.zip");
                // Kept so a later case can restore a working version info.
                var goodVersionInfo = File.ReadAllText(versionInfo);

                // Its version info does not parse.
                File.WriteAllText(versionInfo, "<NoVersionInfo/>");
                installer = new InstallerUnderTest(InstallerLaunchingAction.Run);
                installer.InstallTo(Drive.Path);
                Assert.Equal("Could not install", installer.Outcome);
                Assert.Equal("Could not download the installation files.", installer.Status);
                installer.Hide();

                // Its installation zip is missing.
                File.WriteAllText(versionInfo, goodVersionInfo);
                File.Delete(zip);
                installer = new InstallerUnderTest(InstallerLaunchingAction.Run);
                installer.InstallTo(Drive.Path);
                Assert.Equal("Could not install", installer.Outcome);
                Assert.Equal("Could not download the installation files.", installer.Status);
                installer.Hide();
                // A failed fresh install leaves nothing behind on the drive.
                Assert.Empty(Directory.GetFileSystemEntries(Drive.Path));

                // Its installation zip is broken: an update keeps the installed app.
                File.WriteAllText(zip, "not a zip");
                PutOnDrive(".ElsaTor/EncryptUSB/Windows/app/bin/EncryptUSB.exe", "old app");
                installer = new InstallerUnderTest(InstallerLaunchingAction.AppUpdate);
                installer.InstallTo(Drive.Path);
                Assert.Equal("Could not update", installer.Outcome);
                Assert.Equal("Could not download the installation files.", installer.Status);
                installer.Hide();
                // The old app survives the failed update unchanged.
                Assert.Equal("old app", File.ReadAllText(OnDrive(".ElsaTor/EncryptUSB/Windows/app/bin/EncryptUSB.exe")));
            }
        }

        [Fact]
        public void DriveResetRemovesOnlyTheCurrentAppFiles()
        {
            const string bin = ".ElsaTor/EncryptUSB/Windows/app/bin/";
            PutOnDrive(bin + "old.dll", "old");
            PutOnDrive(bin + "license.dat", "licence");
            PutOnDrive(".ElsaTor/EncryptUSB/EncryptUSB.exe", "legacy app");

            using (new TestServer())
            {
                var installer = new InstallerUnderTest(InstallerLaunchingAction.DriveReset);
                installer.InstallTo(Drive.Path);
                Assert.Equal("Drive reset complete", installer.Outcome);
                installer.Hide();
            }

            Assert.False(File.Exists(OnDrive(bin + "old.dll")));
            Assert.Equal("licence", File.ReadAllText(OnDrive(bin + "license.dat")));
            Assert.Equal("legacy app", File.ReadAllText(OnDrive(".ElsaTor/EncryptUSB/EncryptUSB.exe")));
        }

        [Fact]
        public void RunAfterAnUpdateStartsTheDriveAppWithTheUpdateSwitchAndExits()
        {
            // The server is up only for the update; running afterwards needs none.
            var installer = new InstallerUnderTest(InstallerLaunchingAction.AppUpdate);
            using (new TestServer())
            {
                installer.InstallTo(Drive.Path);
            }
            var launcher = OnDrive("EncryptUSB.exe");
            var argsFile = OnDrive("launched-args.txt");
            try
            {
                // Without the app on the drive there is nothing to run.
                File.Move(launcher, launcher + ".away");
                // The button now runs the app. With the launcher moved away the run fails, and the
                // installer does not exit.
                installer.Button.PerformClick();
                Assert.Equal("Could not run", installer.Outcome);
                Assert.Equal("Could not run EncryptUSB. Please check the drive.", installer.Status);
                Assert.Equal(0, installer.ExitCalls);

                File.Move(launcher + ".away", launcher);
                installer.Button.PerformClick();
                Assert.Equal(1, installer.ExitCalls);
                // The stub drive app writes one argument line ending in a newline, so waiting for
                // that newline avoids reading a half-written line.
                Ui.PumpUntil(() => File.Exists(argsFile) && File.ReadAllText(argsFile).EndsWith("\n"), 20000);
                // Started exactly once, as EncryptUSB.exe, with the update switch only.
                Assert.Equal("EncryptUSB.exe: /AppUpdated", File.ReadAllLines(argsFile).Single());
            }
            finally
            {
                installer.Hide();
                // The stub app copies its input until that input ends, so it may still be running
                // and is stopped here.
                RenleNo.Utils.AppRunningControl.StopApp("EncryptUSB.exe", "", Drive.Path);
            }
        }
    }
}
