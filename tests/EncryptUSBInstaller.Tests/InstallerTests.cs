/*
 * Checks the licence step that InitAndGetInstaller runs before handing back the installer window.
 * Clicker presses the named buttons as their forms appear. Also checks what the window shows when
 * no USB drive is found.
 */
using System.Linq;
using System.IO;
using System.Windows.Forms;
using BeldaRel.Installer;
using CryptUSB.Distribution;
using RenleNo.Utils;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void LicenceDecisionsAsInitAndGetInstallerMakesThem()
        {
            // Restored in finally, since the working directory is shared by the whole process.
            var previousDirectory = Directory.GetCurrentDirectory();
            using (var folder = new TempFolder())
            {
                try
                {
                    // Under Mono drive E's root is the folder E below the current one.
                    Directory.SetCurrentDirectory(folder.Path);
                    Directory.CreateDirectory("E");
                    // A relative path, so it lands in the folder E under the working directory.
                    var marker = Path.Combine("E", ULA.DoNotInstallCryptUSBFileRelativePathAndName);
                    var log = new NoLoggingLogger();

                    using (new Clicker("ULAForm.btnAccept"))
                    {
                        var form = InstallerHelper.InitAndGetInstaller(InstallerLaunchingAction.Run, true, 'E', false, log);
                        Assert.NotNull(form);
                        Assert.Equal('E', form.PresetDriveLetter);
                    }

                    // The confirmation's No goes back to the licence.
                    using (var clicker = new Clicker("ULAForm.btnDecline", "DeclineConfirmationForm.btnCancel", "ULAForm.btnAccept"))
                    {
                        // Declining, then cancelling the confirmation, returns to the licence,
                        // where accepting still yields a window and writes no marker.
                        Assert.NotNull(InstallerHelper.InitAndGetInstaller(InstallerLaunchingAction.Run, true, 'E', false, log));
                        Assert.Contains("DeclineConfirmationForm", clicker.FormsSeen);
                    }
                    Assert.False(File.Exists(marker));

                    using (new Clicker("ULAForm.btnDecline", "DeclineConfirmationForm.btnYes"))
                    {
                        // Declining and confirming gives null and leaves the marker that the next
                        // case finds.
                        Assert.Null(InstallerHelper.InitAndGetInstaller(InstallerLaunchingAction.Run, true, 'E', false, log));
                    }
                    Assert.True(File.Exists(marker));

                    // A marker found on the drive quits without asking.
                    using (var clicker = new Clicker())
                    {
                        Assert.Null(InstallerHelper.InitAndGetInstaller(InstallerLaunchingAction.Run, true, 'E', false, log));
                        Assert.Empty(clicker.FormsSeen);
                    }
                }
                finally
                {
                    Directory.SetCurrentDirectory(previousDirectory);
                }
            }
        }

        [Fact]
        public void NoUsbDriveFoundLeavesInstallDisabled()
        {
            var form = new FormInstaller();
            form.Init(new NoLoggingLogger());
            form.Show();
            try
            {
                var drives = Ui.Control<ComboBox>(form, "cbDrives");
                // Waits until the drive list is visible before reading it.
                Ui.PumpUntil(() => drives.Visible);

                // The only entry is a placeholder. The list and Install stay disabled, while
                // refresh is still offered.
                Assert.Equal(new object[] { "No USB drive found" }, drives.Items.Cast<object>());
                Assert.False(drives.Enabled);
                Assert.False(Ui.Control<Button>(form, "btnOk").Enabled);
                Assert.Equal("Install", Ui.Control<Button>(form, "btnOk").Text);
                Assert.True(Ui.Control<Button>(form, "btnRefreshDrives").Visible);
            }
            finally
            {
                form.Hide();
            }
        }
    }
}
