/*
 * Drives the installer window through one pass: pick or receive a removable drive, install or
 * update the app on it, then launch it. Without a preset drive letter, a background worker fills
 * the drive list and the Install button starts RunInstall. With a preset letter, the form installs
 * straight away on Shown. The update manager reports back through the IAppUpdateCallingForm
 * methods, which flip InstallIsCompleted so the same button runs the app instead. _driveRootPath
 * is written by RunInstall and read by AppUpdateStarted, so an install must always begin through
 * RunInstall.
 */
using BeldaRel.Core.UI;
using BeldaRel.Removable;
using CryptUSB.Core.UI;
using CryptUSB.Distribution;
using CryptUSB.Distribution.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenleNo;
using RenleNo.Removable;
using RenleNo.Utils;
using RenleNo.Utils.AppControl;
using WinUSBManager = BeldaRel.Removable.WinUSBManager;

namespace BeldaRel.Installer
{
    public partial class FormInstaller : RoundedFormBase, IAppUpdateCallingForm
    {
        public const string RunFromSecureDriveParameter = "/SecureDrive";
        private string _driveRootPath;
        protected bool InstallIsCompleted = false;
        /// <summary>
        /// Built before the constructor body runs; it uses the static _logger, which the type
        /// initialiser has already set.
        /// </summary>
        protected readonly USBManager _usbManager = new WinUSBManager(_logger);
        protected IDictionary<string, string> _supportedDrives = new Dictionary<string, string>();

        protected static readonly ILog _logger = new NoLoggingLogger();
        protected static string _tempPath;

        public char PresetDriveLetter = ' ';
        public InstallerLaunchingAction LaunchingAction = InstallerLaunchingAction.Run;
        public bool _bRunFromSecureDrive = false;
        /// <summary>
        /// Default manager logs to a timestamped file in the installer temp folder; Init replaces
        /// it when a caller supplies its own log.
        /// </summary>
        protected IAppUpdateManager _appUpdateManager = new AppUpdateManager(Environment.GetCommandLineArgs()[0], CryptUSB.Distribution.AppUpdateManager.ActionAfterDriveUpdated_.NoAction, new AppExitImplementation(), new MultiLogger(new TextFileLogger(AppUpdateManager.InstallerTmpDir + string.Format("CryptUSBInstaller{0}.log", DateTimeOffset.Now.ToString("yyyy_MM_dd_HH_mm_ss")))));
        const int WM_NCLBUTTONDOWN = 0xA1;
        const int HT_CAPTION = 0x2;

        /// <summary>
        /// Makes sure the temp path ends with a separator so file names can be appended directly,
        /// e.g. "C:\Temp" becomes "C:\Temp\"; an empty path becomes just the separator.
        /// </summary>
        static FormInstaller()
        {
            _tempPath = Path.GetTempPath() ?? "";
            if (_tempPath.Length <= 0 || _tempPath[_tempPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                _tempPath += Path.DirectorySeparatorChar.ToString();
            }
        }

        public FormInstaller()
        {
            InitializeComponent();
            Branding.SetUpForm(this);
            lbSelectDriveAndUpdateStatus.Text = Resource.SelectDriveAndUpdateStatus_PickYourDriveForInstallation;
            btnOk.Text = Resource.ButtonInstall_Install;
        }

        /// <summary>
        /// Must run after construction and before any install, since RunInstall and RunNetApp both
        /// use whichever manager is stored here.
        /// </summary>
        public void Init(ILog log)
        {
            _appUpdateManager =  new AppUpdateManager(Environment.GetCommandLineArgs()[0], CryptUSB.Distribution.AppUpdateManager.ActionAfterDriveUpdated_.NoAction, new AppExitImplementation(), log);
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        private static extern bool ReleaseCapture();

        /// <summary>
        /// The window has no border, so a left press anywhere on it is handed to Windows as a
        /// caption press, letting the user drag the form.
        /// </summary>
        private void FormInstaller_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }

        protected const string LauncherSecureDriveArg = "/SecureDrive";
        /// <summary>
        /// With a preset drive the Install button is not needed, and the label and progress bar
        /// move down by a fifth of their offset, e.g. a Top of 97 becomes 116.
        /// </summary>
        private void FormInstaller_Load(object sender, EventArgs e)
        {
            if (IsDriveLetterPreset)
            {
                btnOk.Visible = false;
                lbSelectDriveAndUpdateStatus.Top = (int)(1.2 * lbSelectDriveAndUpdateStatus.Top);
                progressInstalling.Top = (int)(1.2 * progressInstalling.Top);
            }
        }

        /// <summary>
        /// Work starts on Shown rather than Load so the window is already visible while the install
        /// or the drive scan runs.
        /// </summary>
        private void FormInstaller_Shown(object sender, EventArgs e)
        {
            if (IsDriveLetterPreset)
            {
                lblInstallationComplete.Text = "";
                RunInstall(PresetDriveName);
            }
            else
            {
                RefreshDrivesList();
            }
        }

        #region IAppUpdateCallingForm implementation

        /// <summary>
        /// Lets the update manager marshal its callbacks onto this form's UI thread through
        /// Control.Invoke.
        /// </summary>
        object IAppUpdateCallingForm.Invoke(Delegate method)
        {
            return this.Invoke(method);
        }

        /// <summary>
        /// Locks every control that could start a second install, then closes any running copy of
        /// the app on the target drive on its own thread so the UI is not blocked.
        /// </summary>
        public void AppUpdateStarted()
        {
            btnOk.Enabled = false;
            btnOk.BackgroundImage = Resource.button_restore_hover;
            btnRefreshDrives.Enabled = false;
            btnRefreshDrives.Visible = false;
            cbDrives.Enabled = false;
            cbDrives.Visible = false;
            lbSelectDriveAndUpdateStatus.Text =
                LaunchingAction == InstallerLaunchingAction.AppUpdate ? Resource.SelectDriveAndUpdateStatus_Updating :
                LaunchingAction == InstallerLaunchingAction.DriveReset ? Resource.SelectDriveAndUpdateStatus_PerformingDriveReset :
                Resource.SelectDriveAndUpdateStatus_Installing;
            lbSelectDriveAndUpdateStatus.Visible = true;
            progressInstalling.Value = 0;
            progressInstalling.Visible = true;

            // _driveRootPath is the root that RunInstall stored just before the update began.
            var th = new Thread(() => AppRunningControl.CloseRenleNoAppIfRunning(_driveRootPath));
            th.Start();
        }

        /// <summary>
        /// The shown text depends only on LaunchingAction.
        /// </summary>
        public void AppUpdateStatusMessage(string statusMessage)
        {
            lbSelectDriveAndUpdateStatus.Text =
                LaunchingAction == InstallerLaunchingAction.AppUpdate ? Resource.SelectDriveAndUpdateStatus_UpdatingEncryptUSB :
                LaunchingAction == InstallerLaunchingAction.DriveReset ? Resource.SelectDriveAndUpdateStatus_PerformingDriveReset :
                Resource.SelectDriveAndUpdateStatus_InstallingEncryptUSB;
        }

        /// <summary>
        /// The progress bar keeps its default 0 to 100 range, and a value outside it makes the
        /// setter throw.
        /// </summary>
        public void AppUpdateProgress(int progress)
        {
            progressInstalling.Value = progress;
        }

        /// <summary>
        /// Undoes AppUpdateStarted so the user can retry; a non-empty message replaces the status
        /// text.
        /// </summary>
        public void AppUpdateNotCompleted(string message)
        {
            _logger.Log("FormInstaller.AppUpdateNotCompleted: {0}", message);
            try
            {
                progressInstalling.Value = 0;
                progressInstalling.Visible = false;
                btnOk.Enabled = true;
                btnOk.BackgroundImage = Resource.button_restore_1;
                btnRefreshDrives.Enabled = true;
                // An install started from the drive list may go on with another drive.
                btnRefreshDrives.Visible = !IsDriveLetterPreset;
                cbDrives.Enabled = true;
                cbDrives.Visible = !IsDriveLetterPreset;
                lblInstallationComplete.Text =
                    LaunchingAction == InstallerLaunchingAction.AppUpdate ? Resource.InstallationComplete_CouldNotUpdate :
                    LaunchingAction == InstallerLaunchingAction.DriveReset ? Resource.InstallationComplete_CouldNotCompleteDriveReset :
                    Resource.InstallationComplete_CouldNotInstall;
                lblInstallationComplete.ForeColor = Color.Red;
                lblInstallationComplete.Visible = true;
                if (!string.IsNullOrEmpty(message))
                {
                    lbSelectDriveAndUpdateStatus.Text = message;
                }
                // A preset-drive install or reset has no drive list to fall back on, so the
                // process ends; an update instead stays open and shows the error.
                if (LaunchingAction != InstallerLaunchingAction.AppUpdate && IsDriveLetterPreset)
                {
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                _logger.Log("FormInstaller.AppUpdateNotCompleted exception");
                _logger.Log(ex);
            }

        }

        /// <summary>
        /// Setting InstallIsCompleted turns the OK button from install into run, and it stops
        /// cbDrives_SelectedIndexChanged from rewriting the button text.
        /// </summary>
        public void AppUpdateCompleted()
        {
            try
            {
                InstallIsCompleted = true;
                progressInstalling.Value = 100;
                progressInstalling.Visible = true;
                lbSelectDriveAndUpdateStatus.Text = "";
                lbSelectDriveAndUpdateStatus.Visible = false;
                btnOk.Enabled = true;
                btnOk.Text = Resource.ButtonInstall_RunEncryptUSB;
                btnOk.BackgroundImage = Resource.button_restore_1;
                lblInstallationComplete.Text =
                    LaunchingAction == InstallerLaunchingAction.AppUpdate ? Resource.InstallationComplete_UpdateComplete :
                    LaunchingAction == InstallerLaunchingAction.DriveReset ? Resource.InstallationComplete_DriveResetComplete :
                    Resource.InstallationComplete_InstallComplete;
                lblInstallationComplete.Visible = true;
                if (IsDriveLetterPreset)
                {
                    RunNetApp(PresetDriveName);
                }
            }
            catch (Exception ex)
            {
                _logger.Log("FormInstaller.AppUpdateCompleted exception");
                _logger.Log(ex);
            }
        }

        #endregion IAppUpdateCallingForm implementation

        public CultureInfo LanguageCultureInfo
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Runs on the background worker's thread, so it only fills _supportedDrives and touches no
        /// control; keys are drive names and values are display labels, matching the combo box's
        /// ValueMember and DisplayMember.
        /// </summary>
        private void GetDrivesList()
        {
            _supportedDrives = _usbManager.GetSupportedDrives();
            var virtualDrives = new List<string>();
            foreach (var d in virtualDrives)
            {
                _supportedDrives.Remove(d);
            }
        }

        /// <summary>
        /// The refresh button is hidden first because RunWorkerAsync throws if the worker is still
        /// busy.
        /// </summary>
        private void RefreshDrivesList()
        {
            btnRefreshDrives.Visible = false;
            btnOk.Enabled = false;
            btnOk.BackgroundImage = Resource.button_restore_hover;
            cbDrives.Visible = false;
            lbLoading.Visible = true;
            cbDrives.Items.Clear();
            bwGetSupportedDrives.RunWorkerAsync();
        }

        /// <summary>
        /// Called from RunWorkerCompleted, which runs on the UI thread here, so controls can be
        /// updated directly.
        /// </summary>
        private void FillDrivesListToUI()
        {
            foreach (var drv in _supportedDrives.ToList())
            {
                // Each item is a KeyValuePair, which is what btnOk_Click and
                // cbDrives_SelectedIndexChanged cast back.
                cbDrives.Items.Add(drv);
            };
            var bOK = _supportedDrives.Count > 0;
            if (bOK)
            {
                // Setting the index raises SelectedIndexChanged, which already sets the button
                // text for the first drive.
                cbDrives.SelectedIndex = 0;
                cbDrives.Enabled = true;
            }
            else
            {
                // With no drives a plain string is shown instead of a pair, and the combo box and
                // OK button are both disabled so it cannot be picked.
                cbDrives.Items.Add(Resource.NoUSBDriveFound);
                cbDrives.SelectedIndex = 0;
                cbDrives.Enabled = false;
            }
            lbLoading.Visible = false;
            cbDrives.Visible = true;
            btnRefreshDrives.Visible = true;
            if (bOK)
            {
                btnOk.Enabled = true;
                UpdateInstallAppText(((KeyValuePair<string, string>)cbDrives.SelectedItem).Value);
                btnOk.BackgroundImage = Resource.button_restore_1;
            }
            else
            {
                btnOk.Enabled = false;
                UpdateInstallAppText("");
                btnOk.BackgroundImage = Resource.button_restore_hover;
            }
        }

        /// <summary>
        /// A label over 15 characters keeps its first 14, e.g. "ABCDEFGHIJKLMNOPQ" gives
        /// "ABCDEFGHIJKLMN..."; shorter labels are kept whole but still get "...", and a blank
        /// label falls back to the plain Install text.
        /// </summary>
        private void UpdateInstallAppText(string driveName)
        {
            var buttonText = !string.IsNullOrWhiteSpace(driveName) ? Resource.ButtonInstall_InstallTo + (driveName.Length > 15 ? driveName.Substring(0, 14) : driveName) + "..." : Resource.ButtonInstall_Install;
            btnOk.Text = buttonText;
        }

        /// <summary>
        /// PresetDriveLetter starts as a space and may be set to '\0'; neither is a letter, so both
        /// mean no preset drive.
        /// </summary>
        public bool IsDriveLetterPreset
        {
            get
            {
                return char.IsLetter(PresetDriveLetter);
            }
        }

        /// <summary>
        /// A preset letter E gives "E:", which IOUtils turns into a root path.
        /// </summary>
        public string PresetDriveName
        {
            get
            {
                if (!this.IsDriveLetterPreset)
                {
                    return "";
                }
                return ((char)PresetDriveLetter) + System.IO.Path.VolumeSeparatorChar.ToString();
            }
        }

        /// <summary>
        /// The root is stored in _driveRootPath before the call, because AppUpdateStarted reads it
        /// once the manager reports that the update has begun.
        /// </summary>
        private void RunInstall(string driveName)
        {
            var driveRootPath = _driveRootPath = IOUtils.FromDriveNameToDriveRootPath(driveName);
            // Action mapping: AppUpdate removes all and updates. DriveReset removes just the app
            // and resets. A fresh install (Run) removes nothing. Keep this in step with the mapping in
            // RunNetApp.
            _appUpdateManager.CallUpdateAsync(driveRootPath, true, AppUpdateManager.InstallationType.FullWoDotNet,
                LaunchingAction == InstallerLaunchingAction.AppUpdate ? AppUpdateManager.RemoveBeforeUpdating.EntireBINFolder :
                LaunchingAction == InstallerLaunchingAction.DriveReset ? AppUpdateManager.RemoveBeforeUpdating.OnlyNetAppFiles : AppUpdateManager.RemoveBeforeUpdating.No,
                LaunchingAction == InstallerLaunchingAction.AppUpdate ? AppUpdateManager.SilentNetAppUpdateType.NotifyAppUpdated :
                LaunchingAction == InstallerLaunchingAction.DriveReset ? AppUpdateManager.SilentNetAppUpdateType.NotifyDriveResetCompleted : AppUpdateManager.SilentNetAppUpdateType.DefaultNotification,
                this);
        }

        /// <summary>
        /// Uses the same action-to-notification mapping as RunInstall, and adds the secure-drive
        /// switch when the installer itself was started with it.
        /// </summary>
        private void RunNetApp(string driveName)
        {
            var driveRootPath = IOUtils.FromDriveNameToDriveRootPath(driveName);
            var args = new List<string>();
            args.AddRange(CryptUSBFromDriveHelper.GetU2CFromDriveCommandLineArgsForAction(
                LaunchingAction == InstallerLaunchingAction.AppUpdate ? AppUpdateManager.SilentNetAppUpdateType.NotifyAppUpdated :
                LaunchingAction == InstallerLaunchingAction.DriveReset ? AppUpdateManager.SilentNetAppUpdateType.NotifyDriveResetCompleted : AppUpdateManager.SilentNetAppUpdateType.DefaultNotification));

            if (_bRunFromSecureDrive)
            {
                args.Add(RunFromSecureDriveParameter);
            }
            // A false result leaves the form open with messages asking the user to check the
            // drive.
            if (!_appUpdateManager.StartTargetAppFromDriveAndExit(driveRootPath, args.ToArray()))
            {

                lblInstallationComplete.Text = Resource.CouldNotRun;
                lbSelectDriveAndUpdateStatus.Visible = true;
                lbSelectDriveAndUpdateStatus.Text = Resource.CouldNotRunCheckDrive;
            }
        }

        /// <summary>
        /// The label colour goes back to green because a failed attempt turned it red.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            lblInstallationComplete.ForeColor = Color.FromArgb(63, 162, 36);
            lblInstallationComplete.Text = "";
            if (cbDrives.Items.Count < 1)
            {
                return;
            }
            var drive = ((KeyValuePair<string, string>)cbDrives.SelectedItem);
            // The key is the drive name that RunInstall and RunNetApp expect; the value is only
            // the label.
            var driveName = drive.Key;
            if (!InstallIsCompleted)
            {
                RunInstall(driveName);
            }
            else
            {
                RunNetApp(driveName);
            }
        }

        private void btnRefreshDrives_Click(object sender, EventArgs e)
        {
            RefreshDrivesList();
        }

        /// <summary>
        /// Removes the installer temp folder on a best-effort basis, then ends the whole process.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                if (Directory.Exists(AppUpdateManager.InstallerTmpDir)) Directory.Delete(AppUpdateManager.InstallerTmpDir, true);
            }
            catch { }

            Environment.Exit(0);
            Close();
        }

        private void btnClose_MouseEnter(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = Resource.close_btn_topright_hover;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = Resource.close_btn_topright;
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            InstallerHelper.OpenHelpPage();
        }

        private void btnHelp_MouseEnter(object sender, EventArgs e)
        {
            btnHelp.BackgroundImage = Resource.help_btn_topright_hover;
        }

        private void btnHelp_MouseLeave(object sender, EventArgs e)
        {
            btnHelp.BackgroundImage = Resource.help_btn_topright;
        }

        private void cbDrives_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!InstallIsCompleted)
            {
                // The "no drive" placeholder is a string rather than a pair, so it is checked for
                // before casting.
                UpdateInstallAppText((cbDrives.SelectedIndex < 0 || cbDrives.SelectedItem is KeyValuePair<string, string> == false) ? "" : ((KeyValuePair<string, string>)cbDrives.SelectedItem).Value);
            }
        }

        private void bwGetSupportedDrives_DoWork(object sender, DoWorkEventArgs e)
        {
            GetDrivesList();
        }

        private void bwGetSupportedDrives_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            FillDrivesListToUI();
        }

        private void FormInstaller_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            btnHelp_Click(sender, e);
        }

        /// <summary>
        /// Every way of closing the form goes through the same cleanup and process exit as the
        /// close button.
        /// </summary>
        private void FormInstaller_FormClosing(object sender, FormClosingEventArgs e)
        {
            btnClose_Click(sender, e);
        }
    }
}
