using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BeldaRel.Core;
using BeldaRel.Installer;
using CryptUSB.Distribution;
using RenleNo.Utils;
using RenleNo.Utils.Logging;

namespace EncryptUSBInstaller.Tests
{
    /// <summary>
    /// The installer window with a folder standing for the USB drive, driven through its drive list
    /// and button. Only the exit hook differs from the program's: it counts instead of ending the
    /// test run.
    /// </summary>
    internal sealed class InstallerUnderTest : FormInstaller, IAppExitFunctionality
    {
        public int ExitCalls;

        public InstallerUnderTest(InstallerLaunchingAction action)
        {
            LaunchingAction = action;
            _appUpdateManager = new AppUpdateManager(Environment.GetCommandLineArgs()[0], AppUpdateManager.ActionAfterDriveUpdated_.NoAction, this, LogManager.Logger);
            Show();
            Ui.PumpUntil(() => Ui.Control<ComboBox>(this, "cbDrives").Visible);
        }

        public void AppExit()
        {
            ExitCalls++;
        }

        public string Status { get { return Ui.Control<Label>(this, "lbSelectDriveAndUpdateStatus").Text; } }

        public string Outcome { get { return Ui.Control<Label>(this, "lblInstallationComplete").Text; } }

        public Button Button { get { return Ui.Control<Button>(this, "btnOk"); } }

        /// <summary>
        /// Picks the folder in the drive list and clicks Install, then waits for the outcome.
        /// </summary>
        public void InstallTo(string driveFolder)
        {
            var drives = Ui.Control<ComboBox>(this, "cbDrives");
            drives.Items.Clear();
            drives.Items.Add(new KeyValuePair<string, string>(driveFolder, "TESTDRIVE"));
            drives.SelectedIndex = 0;
            drives.Enabled = Button.Enabled = true;
            Button.PerformClick();
            Ui.PumpUntil(() => Ui.Control<Label>(this, "lblInstallationComplete").Visible && Outcome.Length > 0);
        }

        /// <summary>
        /// What lands outside the drive folder under Mono: the drive of any folder is "/", so the
        /// shortcut goes to its root.
        /// </summary>
        public static void RemoveShortcut()
        {
            IOUtils.DeleteFileIfExists("/EncryptUSB.lnk");
        }
    }
}
