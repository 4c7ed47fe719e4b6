/*
 * Checks one install-then-uninstall round trip of PostInstallerHelper, using the drive folder and
 * the local application data folder that DriveAndLocalAppDataTest makes for each test. The test
 * lays out an app bin on the drive and runs DoPostInstall. It then checks the copied files, the
 * "registered latest" checks and the .elsator association. Finally it runs DoPostUninstall and
 * checks that the copy and both registry keys are gone.
 */
using System.IO;
using BeldaRel.Core.Installation;
using Microsoft.Win32;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class PostInstallerHelperTests : DriveAndLocalAppDataTest
    {
        private readonly PostInstallerHelper _helper = new PostInstallerHelper();

        [Fact]
        public void PostInstallCopiesAndLinksTheAppAndPostUninstallRemovesBoth()
        {
            var bin = Path.Combine(Drive.Path, ".ElsaTor/EncryptUSB/Windows/app/bin");
            Directory.CreateDirectory(Path.Combine(bin, "lang"));
            File.WriteAllText(Path.Combine(bin, "EncryptUSB.exe"), "app");
            File.WriteAllText(Path.Combine(bin, "lang", "de.txt"), "de");
            var local = Path.Combine(LocalAppData.Path, ".ElsaTor/EncryptUSB");
            Assert.False(_helper.CheckAppAlreadyExistsInLocalAppData());

            // The drive is passed with a trailing backslash, in the form of a drive root.
            _helper.DoPostInstall(Drive.Path + "\\");

            Assert.Equal("de", File.ReadAllText(Path.Combine(local, "lang", "de.txt")));
            Assert.True(_helper.CheckAppAlreadyExistsInLocalAppData());
            Assert.True(_helper.CheckAppInSystemRegisteredLatest(bin));
            Assert.True(_helper.CheckAppInSystemRegisteredLatest(local));
            // The path stays the same and only the exe's content changes, yet the bin check turns
            // false, so the check depends on the file itself and not only on its path.
            File.WriteAllText(Path.Combine(bin, "EncryptUSB.exe"), "newer app");
            Assert.False(_helper.CheckAppInSystemRegisteredLatest(bin));
            using (var extension = Registry.ClassesRoot.OpenSubKey(".elsator"))
            {
                Assert.Equal(ProgId, extension.GetValue(""));
            }

            _helper.DoPostUninstall(Drive.Path + "\\");

            Assert.False(Directory.Exists(local));
            Assert.False(_helper.CheckAppAlreadyExistsInLocalAppData());
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".elsator"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(ProgId));
        }
    }
}
