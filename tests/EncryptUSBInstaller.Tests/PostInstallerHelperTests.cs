using System;
using System.IO;
using BeldaRel.Core.Installation;
using Microsoft.Win32;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class PostInstallerHelperTests : IDisposable
    {
        private const string ProgId = "{89D8D7D7-B052-41fd-88B3-05028BE39550}";
        private readonly TempFolder _localAppData = new TempFolder();
        private readonly TempFolder _drive = new TempFolder();
        private readonly PostInstallerHelper _helper = new PostInstallerHelper();

        public PostInstallerHelperTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _localAppData.Path);
        }

        public void Dispose()
        {
            _helper.DeassociateElsatorExtensionWithApp(ProgId);
            _drive.Dispose();
            _localAppData.Dispose();
        }

        [Fact]
        public void PostInstallCopiesAndLinksTheAppAndPostUninstallRemovesBoth()
        {
            var bin = Path.Combine(_drive.Path, ".ElsaTor/EncryptUSB/Windows/app/bin");
            Directory.CreateDirectory(Path.Combine(bin, "lang"));
            File.WriteAllText(Path.Combine(bin, "EncryptUSB.exe"), "app");
            File.WriteAllText(Path.Combine(bin, "lang", "de.txt"), "de");
            var local = Path.Combine(_localAppData.Path, ".ElsaTor/EncryptUSB");
            Assert.False(_helper.CheckAppAlreadyExistsInLocalAppData());

            _helper.DoPostInstall(_drive.Path + "\\");

            Assert.Equal("de", File.ReadAllText(Path.Combine(local, "lang", "de.txt")));
            Assert.True(_helper.CheckAppAlreadyExistsInLocalAppData());
            Assert.True(_helper.CheckAppInSystemRegisteredLatest(bin));
            Assert.True(_helper.CheckAppInSystemRegisteredLatest(local));
            File.WriteAllText(Path.Combine(bin, "EncryptUSB.exe"), "newer app");
            Assert.False(_helper.CheckAppInSystemRegisteredLatest(bin));
            using (var extension = Registry.ClassesRoot.OpenSubKey(".elsator"))
            {
                Assert.Equal(ProgId, extension.GetValue(""));
            }

            _helper.DoPostUninstall(_drive.Path + "\\");

            Assert.False(Directory.Exists(local));
            Assert.False(_helper.CheckAppAlreadyExistsInLocalAppData());
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".elsator"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(ProgId));
        }
    }
}
