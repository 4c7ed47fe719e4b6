/*
 * Downloads a newer version of the EncryptUSB app from the update server and installs it onto a
 * USB drive, or hands the update to an installer exe copied off the drive. The public Call...
 * methods store the drive root, options and calling form in instance fields and start a worker
 * thread that reads those fields. A successful version check caches its result in
 * _availableVersionInfo, and a later update reuses it instead of checking again. The update path
 * runs under a lock in this order: fetch version info, download the archive into a per-process
 * temp folder, unzip it, check free space, clean or format the drive, copy the payload into
 * .ElsaTor, then optionally start the app from the drive and exit. Progress and outcome go to the
 * calling form through its Invoke, or to the tray notifier when no form is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using BeldaRel.IO;
using BeldaRel.Core;
using BeldaRel.Core.Installation;
using BeldaRel.Core.UI;
using BeldaRel.Installer;
using CryptUSB.Distribution.Properties;
using IWshRuntimeLibrary;
using Ionic.Zip;
using RenleNo.Utils;
using RenleNo.Utils.General;
using RenleNo.Utils.Logging;
using RenleNo.Utils.Web;
using RenleNo.Utils.Xml;
using File = System.IO.File;

namespace CryptUSB.Distribution
{
	/// <summary>
	/// Instance state is shared by every Call... method and the threads they start. Only
	/// RunAppUpdateInternal takes a lock, so a check started while an update runs overwrites the
	/// drive root and callers that the update reads.
	/// </summary>
	public class AppUpdateManager : IAppUpdateManager
	{
		/// <summary>
		/// One temp folder per process, e.g. %TEMP%\elsaTor_install_4312 for process 4312, so two
		/// running copies do not download into the same folder. Read it through InstallerTmpDir
		/// when it must already exist.
		/// </summary>
		private static string _installerTmpDir = Path.Combine(Path.GetTempPath(), string.Format(INSTALLER_TMP_DIR_TMPL, Process.GetCurrentProcess().Id));

		/// <summary>
		/// Outcome set by RunAppUpdateInternal; RunAppUpdate maps any exception to InternalError.
		/// </summary>
		protected enum AppUpdateResult
		{
			Ok,
			CouldNotDownloadAvailableVersionInfo,
			CouldNotDownloadAppUpdate,
			CouldNotCleanAppInstallationFiles,
			CouldNotExtractAppUpdate,
			CouldNotRunLauncherToCompleteUpdate,
			InternalError
		}

		private const string INSTALLER_TMP_DIR_TMPL = "elsaTor_install_{0}";

		/// <summary>
		/// Five minutes, in milliseconds, that XCopy waits for xcopy to exit before reporting
		/// failure.
		/// </summary>
		private const int ProcessWaitForExitTimeout = 300000;

		/// <summary>
		/// Set by the two check calls; receives the start and the completion of a version check.
		/// </summary>
		private IAppUpdateCheckingForm _updateCheckCaller;

		/// <summary>
		/// Set by CallUpdateAsync and CallUpdateExternalLauncher; receives progress, status text
		/// and the result of an update. When it is null, failures go to the tray notifier instead.
		/// </summary>
		private IAppUpdateCallingForm _updateCaller;

		/// <summary>
		/// Chooses which of the three file names in the version XML is downloaded; see
		/// GetInstallationFileNameForInstallationType.
		/// </summary>
		public enum InstallationType
		{
			LightWeight,
			FullWoDotNet,
			Full
		}

		/// <summary>
		/// How the drive is cleared before the new files are copied; every mode first stops
		/// DriveSecurityManager on the drive.
		/// </summary>
		public enum RemoveBeforeUpdating
		{
			OnlyNetAppFiles,
			EntireBINFolder,
			FormatDrive,
			No
		}

		/// <summary>
		/// What RunAppUpdateInternal does after a successful copy: nothing, or start the app from
		/// the drive and exit this process, with extra command-line arguments in the silent case.
		/// </summary>
		public enum ActionAfterDriveUpdated_
		{
			NoAction,
			StartDriveLauncherApp,
			SilentNetAppUpdate
		}

		/// <summary>
		/// Passed to CryptUSBFromDriveHelper to choose restart arguments, but only when the action
		/// after update is SilentNetAppUpdate.
		/// </summary>
		public enum SilentNetAppUpdateType
		{
			DefaultNotification,
			NotifyAppUpdated,
			NotifyDriveResetCompleted
		}

		/// <summary>
		/// Ends with '/' because the version XML and archive names are appended to it directly.
		/// </summary>
		public const string AppInstallationFolderUrl = "https://www.apps.example/SW_UPDATE/ENCRYPTUSB/";

		public const string AppCurrentVersionXmlFileName = "EncryptUSB_VersionInfo.xml";

		public const string U2C_Launcher_exe_fileName = "EncryptUSB.exe";

		/// <summary>
		/// Starts with a backslash so it can be appended to a root such as "E:\"; the doubled
		/// separator is then collapsed by Replace.
		/// </summary>
		public const string FolderOnDriveToSetHiddenAfterUpdate = @"\.ElsaTor";

		/// <summary>
		/// Added once to the app's arguments when it is started from a secure drive.
		/// </summary>
		public const string RunFromSecureDriveParameter = "/SecureDrive";

		/// <summary>
		/// Set by the WebClient completion handler and polled once a second by
		/// DownloadInstallationVersionFromHTTPToAppFolder.
		/// </summary>
		private bool _bDownloadCompleted;

		/// <summary>
		/// True only when the finished download had neither an error nor a cancellation.
		/// </summary>
		private bool _bInstallationDownloadedSuccessfully;

		private PostInstallerHelper _postInstallerHelper = new PostInstallerHelper();

		private AppUpdateManager.RemoveBeforeUpdating _removeBeforeUpdating;

		private ILog _log;

		private bool _skipVersionCheckDuringUpdateCall;

		private AppUpdateManager.InstallationType _installationType;

		private AppUpdateManager.ActionAfterDriveUpdated_ _actionAfterDriveUpdated;

		private AppUpdateManager.SilentNetAppUpdateType _silentNetAppUpdateType;

		/// <summary>
		/// The range that the download's 0 to 100 percent is mapped onto; set before each download
		/// and read by the progress handler.
		/// </summary>
		private int _installationDownloadingProgressStart;

		private int _installationDownloadingProgressEnd;

		/// <summary>
		/// Held for the whole of RunAppUpdateInternal, so two updates on this instance run one
		/// after the other.
		/// </summary>
		private object installationLockObject = new object();

		/// <summary>
		/// Filled by a check that found a newer version; RunAppUpdateInternal then skips its own
		/// version check.
		/// </summary>
		private EncryptUSB_VersionInfo _availableVersionInfo;

		/// <summary>
		/// Root of the target drive, e.g. "E:\"; every Call... method and
		/// StartTargetAppFromDriveAndExit overwrite it.
		/// </summary>
		private string _driveRootPath;

		private IAppTrayNotifier _appTrayNotifier;

		private IAppExitFunctionality _appExitFunctionality;

		/// <summary>
		/// Each removal helper makes up to seven attempts, 500 ms apart: the loop tests attempt
		/// before incrementing it, so attempts 0 through 6 all run.
		/// </summary>
		private const int directoryRemovingTrySleepMS = 500;

		private const int directoryRemovingTriesCount = 6;

		private const int fileRemovingTrySleepMS = 500;

		private const int fileRemovingTriesCount = 6;

		/// <summary>
		/// Copied from the drive's bin folder to the temp folder and started by
		/// CallUpdateExternalLauncher.
		/// </summary>
		protected const string ExternalLauncherExeName = "EncryptUSB-Installer.exe";

		/// <summary>
		/// Only the post-update action, exit hook, log and optional tray notifier are fixed here;
		/// appPath is not stored, and the drive and update options arrive later through the Call...
		/// methods.
		/// </summary>
		public AppUpdateManager(string appPath, AppUpdateManager.ActionAfterDriveUpdated_ actionAfterDriveUpdated, IAppExitFunctionality appExitFunctionality, ILog log, IAppTrayNotifier appTrayNotifier = null)
		{
			this._actionAfterDriveUpdated = actionAfterDriveUpdated;
			this._appTrayNotifier = appTrayNotifier;
			this._appExitFunctionality = appExitFunctionality;
			this._log = log;
		}

		public static string InstallerTmpDir
		{
			get
			{
				// Creates the folder on every read, so callers can write into it straight away.
				IOUtils.EnsureDirectoryExists(_installerTmpDir);
				return _installerTmpDir;
			}
		}

		public string BIN_TargetApp_Folder
		{
			get
			{
				// For root "E:\" the concatenation gives "E:\\.ElsaTor\..." and Replace collapses
				// the pair, giving "E:\.ElsaTor\EncryptUSB\Windows\app\bin"; the root "E:" gives
				// the same path.
				return (this._driveRootPath + @"\.ElsaTor\EncryptUSB\Windows\app\bin").Replace(@"\\", @"\");
			}
		}

		public string BIN_Folder
		{
			get
			{
				// Same collapsing as BIN_TargetApp_Folder, giving e.g. "E:\.ElsaTor".
				return (this._driveRootPath + @"\.ElsaTor").Replace(@"\\", @"\");
			}
		}

		/// <summary>
		/// The update server's folder: the program's .config may name another one under the
		/// appSettings key AppInstallationFolderUrl.
		/// </summary>
		private static string InstallationFolderUrl
		{
			get
			{
				// The built-in URL is used only when the key is absent; a configured value must
				// also end with '/' because names are appended without a separator.
				return ConfigurationManager.AppSettings["AppInstallationFolderUrl"] ?? AppInstallationFolderUrl;
			}
		}

		private string GetCurrentVersionXmlFileUrl()
		{
			return InstallationFolderUrl + AppCurrentVersionXmlFileName;
		}

		public Version GetThisAppVersion()
		{
			return AppVersionHelper.Version;
		}

		private EncryptUSB_VersionInfo GetVersionInfofromHTTP(out string updateCheckMessage)
		{
			// An empty or whitespace body counts as a failed download, the same as no response.
			string stringContentFromHttp = WebImplementation.GetStringContentFromHttp(this.GetCurrentVersionXmlFileUrl());
			if (string.IsNullOrWhiteSpace(stringContentFromHttp))
			{
				updateCheckMessage = "Could not download available version info";
				return null;
			}
			string msg;
			// msg carries the parser's reason and is copied into the returned message on failure.
			EncryptUSB_VersionInfo objectFromXml = XmlHelper.GetObjectFromXml<EncryptUSB_VersionInfo>(stringContentFromHttp, out msg);
			if (objectFromXml == null)
			{
				updateCheckMessage = string.Format("Could not parse available version info: {0}", msg);
				return null;
			}
			updateCheckMessage = "";
			return objectFromXml;
		}

		/// <summary>
		/// Returns true only when the server's CurrentVersion parses and is greater than this app's
		/// version. versionInfo is still filled when the version is not newer or does not parse, so
		/// callers can tell a reachable server from a failed download.
		/// </summary>
		private bool CheckAvailableAppVersion(out EncryptUSB_VersionInfo versionInfo)
		{
			string updateCheckMessage;
			versionInfo = this.GetVersionInfofromHTTP(out updateCheckMessage);
			if (versionInfo == null)
			{
				return false;
			}
			Version availableVersion;
			if (!Version.TryParse(versionInfo.CurrentVersion ?? "", out availableVersion))
			{
				return false;
			}
			Version thisAppVersion = this.GetThisAppVersion();
			// System.Version compares numerically, component by component: 1.10.0 is newer than
			// 1.9.3, and 1.2 counts as older than 1.2.0 because an absent build number ranks below
			// 0.
			return thisAppVersion < availableVersion;
		}

		/// <summary>
		/// Reports the outcome either way: to the checking form when set, otherwise as a tray
		/// message saying that an update is available or that this version is current.
		/// </summary>
		public void CheckIfAppNewerVersionAvailableAndNotifyResult()
		{
			if (this._updateCheckCaller != null)
			{
				this._updateCheckCaller.Invoke(new UpdateCheckStarted(this._updateCheckCaller.UpdateCheckStarted));
			}
			EncryptUSB_VersionInfo versionInfo;
			bool newerVersionAvailable = this.CheckAvailableAppVersion(out versionInfo);
			if (newerVersionAvailable)
			{
				// Cached so that a later RunAppUpdateInternal uses this info instead of checking
				// again.
				this._availableVersionInfo = versionInfo;
				if (this._updateCheckCaller != null)
				{
					this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), newerVersionAvailable);
					return;
				}
				if (this._appTrayNotifier != null)
				{
					this._appTrayNotifier.ShowGeneralNotificationLongerTimeout(Resource.UpdateIsAvailableDisplayText, false, null);
					return;
				}
			}
			else
			{
				if (this._updateCheckCaller != null)
				{
					this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), newerVersionAvailable);
					return;
				}
				if (this._appTrayNotifier != null)
				{
					this._appTrayNotifier.ShowGeneralNotificationLongerTimeout(Resource.YourVersionIsCurrentDisplayText, false, null);
				}
			}
		}

		/// <summary>
		/// Like the result variant, but the tray is used only when an update exists; with no form
		/// set, an up-to-date version produces no message.
		/// </summary>
		public void CheckIfAppNewerVersionAvailableAndNotifyIfAvailable()
		{
			if (this._updateCheckCaller != null)
			{
				this._updateCheckCaller.Invoke(new UpdateCheckStarted(this._updateCheckCaller.UpdateCheckStarted));
			}
			EncryptUSB_VersionInfo versionInfo;
			bool newerVersionAvailable = this.CheckAvailableAppVersion(out versionInfo);
			if (newerVersionAvailable)
			{
				this._availableVersionInfo = versionInfo;
				if (this._updateCheckCaller != null)
				{
					this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), newerVersionAvailable);
					return;
				}
				if (this._appTrayNotifier != null)
				{
					this._appTrayNotifier.ShowGeneralNotificationLongerTimeout(Resource.UpdateIsAvailableDisplayText, false, null);
					return;
				}
			}
			else if (this._updateCheckCaller != null)
			{
				this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), newerVersionAvailable);
			}
		}

		private static string GetCurrentVersionInstallationFileUrl(string installationFileName)
		{
			return InstallationFolderUrl + installationFileName;
		}

		private void installation_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if (this._updateCaller != null)
			{
				// With start 5 and end 50, a 40 percent report gives 5 + (int)(0.01 * 40 * 45) = 5
				// + 18 = 23.
				int progress = this._installationDownloadingProgressStart + (int)(0.01 * e.ProgressPercentage * (this._installationDownloadingProgressEnd - this._installationDownloadingProgressStart));
				this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), progress);
			}
		}

		/// <summary>
		/// Any exception from Invoke, a null caller included, is swallowed and reported as false,
		/// so a closed form cannot abort the update.
		/// </summary>
		private bool TryInvokeUpdateCaller(Delegate targetMethod, params object[] args)
		{
			try
			{
				if (this._updateCaller == null)
				{
					throw new NullReferenceException("_updateCaller is null.");
				}
				this._updateCaller.Invoke(targetMethod, args);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Runs when the async download ends, whether it succeeded or not; the polling loop in the
		/// download method waits for the flag set last here.
		/// </summary>
		private void installation_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			this._bInstallationDownloadedSuccessfully = (e.Error == null && !e.Cancelled);
			this._bDownloadCompleted = true;
		}

		/// <summary>
		/// Downloads the chosen archive from the update folder to installationFilePath and blocks
		/// the calling thread until the completion handler runs or about an hour of one-second
		/// polls passes. Progress is mapped onto progressStart..progressEnd through the two fields
		/// set first.
		/// </summary>
		private bool DownloadInstallationVersionFromHTTPToAppFolder(string installationFileName, string installationFilePath, int progressStart, int progressEnd)
		{
			this._installationDownloadingProgressStart = progressStart;
			this._installationDownloadingProgressEnd = progressEnd;
			string currentVersionInstallationFileUrl = AppUpdateManager.GetCurrentVersionInstallationFileUrl(installationFileName);
			if (this._log != null)
			{
				this._log.Log(string.Format("DownloadInstallationVersionFromHTTPToAppFolder: download arguments: installationUrl: {0}, installationFilePath: {1}", currentVersionInstallationFileUrl, installationFilePath));
			}
			try
			{
				this._log.Log("Downloading with timeout 1 hour");
				using (TimeoutWebClient timeoutWebClient = new TimeoutWebClient())
				{
					timeoutWebClient.Timeout = (int)TimeSpan.FromHours(1.0).TotalMilliseconds;
					timeoutWebClient.DownloadProgressChanged += this.installation_DownloadProgressChanged;
					timeoutWebClient.DownloadFileCompleted += this.installation_DownloadFileCompleted;
					// Cleared before the download starts so a flag left from an earlier download
					// cannot end this wait early.
					this._bDownloadCompleted = false;
					this._bInstallationDownloadedSuccessfully = false;
					timeoutWebClient.DownloadFileAsync(new Uri(currentVersionInstallationFileUrl), installationFilePath);
					// Timeout / 1000 gives 3600 one-second polls for the one-hour timeout. Leaving
					// the loop disposes the client; if the handler has not run by then, the
					// success flag is still false.
					for (int i = 0; i < timeoutWebClient.Timeout / 1000; i++)
					{
						Thread.Sleep(1000);
						if (this._bDownloadCompleted)
						{
							break;
						}
					}
				}
			}
			catch (WebException ex)
			{
				this._log.Log("DownloadInstallationVersionFromHTTPToAppFolder web error: " + ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				this._log.Log("DownloadInstallationVersionFromHTTPToAppFolder error: " + ex.ToString());
				return false;
			}
			return this._bInstallationDownloadedSuccessfully;
		}

		private static ILog CurrentLog
		{
			get
			{
				return LogManager.Logger;
			}
		}

		/// <summary>
		/// Runs xcopy without a window. When bRemoveDstBeforeCopying is set, destPath is first
		/// passed to IOUtils.DeleteFileIfExists, and a failure there ends the copy with false.
		/// </summary>
		private static bool XCopy(string sourcePath, string destPath, bool bRemoveDstBeforeCopying)
		{
			if (bRemoveDstBeforeCopying && !IOUtils.DeleteFileIfExists(destPath))
			{
				return false;
			}
			// /Y overwrites without asking, /F lists full source and destination names, and /I
			// treats a missing destination as a directory.
			string arguments = string.Format("\"{0}\" \"{1}\" /Y /F /I", sourcePath, destPath);
			AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy: xcopy {0}", arguments);
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo("xcopy", arguments)
				{
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden
				};
				using (Process process = Process.Start(startInfo))
				{
					AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy: HasExited: {0}", process.HasExited);
					// Gives up waiting after ProcessWaitForExitTimeout; xcopy may still be running
					// when false is returned.
					if (!process.WaitForExit(AppUpdateManager.ProcessWaitForExitTimeout))
					{
						AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy: WaitForExit timeout: {0}", AppUpdateManager.ProcessWaitForExitTimeout);
						return false;
					}
					// xcopy signals failure through a nonzero exit code, which counts as a failed
					// copy.
					if (process.ExitCode != 0)
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy error: " + ex.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Extracts every entry, overwriting existing files, and spreads progress evenly over the
		/// entries. Any exception ends extraction with false, and entries already written stay in
		/// place.
		/// </summary>
		private static bool Unzip(string sourcePath, string destPath, int progressStart, int progressEnd, IAppUpdateCallingForm updateCaller)
		{
			try
			{
				using (ZipFile zipFile = ZipFile.Read(sourcePath))
				{
					int progress = progressStart;
					double progressStep = zipFile.Count > 0 ? (1.0 / zipFile.Count) : 1.0;
					double completedShare = 0.0;
					foreach (ZipEntry zipEntry in zipFile)
					{
						zipEntry.Extract(destPath, ExtractExistingFileAction.OverwriteSilently);
						completedShare += progressStep;
						// With 4 entries, start 60 and end 80, each entry adds 0.25, so progress
						// reads 65, 70, 75 and 80; an empty archive reports nothing.
						progress = progressStart + (int)(completedShare * (progressEnd - progressStart));
						if (updateCaller != null)
						{
							updateCaller.Invoke(new AppUpdateProgress(updateCaller.AppUpdateProgress), progress);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Logger.Log("AppUpdateManager.Unzip error: " + ex.ToString());
				return false;
			}
			return true;
		}

		private static string GetDriveNameFromDriveRootPath(string driveRootPath)
		{
			// Accepts only a letter followed by a colon, so "E:\" gives "E:" while an empty string
			// or "\\server\share" gives an empty string, which the FormatDrive case treats as
			// failure.
			if (string.IsNullOrWhiteSpace(driveRootPath) || driveRootPath.Length < 2 || !char.IsLetter(driveRootPath[0]) || driveRootPath[1] != ':')
			{
				return "";
			}
			return driveRootPath.Left(2);
		}

		/// <summary>
		/// Deletes the directory with everything under it, retrying on IOException;
		/// DirectoryNotFoundException is an IOException and counts as removed. Other exception
		/// types, such as UnauthorizedAccessException, are not caught and reach the caller.
		/// </summary>
		private static bool RemoveDirectory_RetryAfterSleep(string directoryPath, ILog log)
		{
			bool removed = false;
			int attempt = 0;
			do
			{
				try
				{
					Directory.Delete(directoryPath, true);
					removed = true;
				}
				catch (IOException ex)
				{
					log.Log("RemoveFilesBeforeUpdating: Failed to remove directory " + directoryPath + " at " + (attempt + 1).ToString() + " attempt:");
					log.Log(ex);
					removed = (ex is DirectoryNotFoundException);
				}
				if (removed)
				{
					return removed;
				}
				// Also sleeps after the last failed attempt, so a folder that stays locked costs
				// about 3.5 seconds before false is returned.
				Thread.Sleep(directoryRemovingTrySleepMS);
			}
			while (attempt++ < directoryRemovingTriesCount);
			return removed;
		}

		/// <summary>
		/// Same retry scheme as RemoveDirectory_RetryAfterSleep for a single file;
		/// FileNotFoundException counts as removed.
		/// </summary>
		private static bool RemoveFile_RetryAfterSleep(string filePath, ILog log)
		{
			bool removed = false;
			int attempt = 0;
			do
			{
				try
				{
					File.Delete(filePath);
					removed = true;
				}
				catch (IOException ex)
				{
					log.Log("RemoveFilesBeforeUpdating: Failed to remove file " + filePath + " at " + (attempt + 1).ToString() + " attempt:");
					log.Log(ex);
					removed = (ex is FileNotFoundException);
				}
				if (removed)
				{
					return removed;
				}
				Thread.Sleep(fileRemovingTrySleepMS);
			}
			while (attempt++ < fileRemovingTriesCount);
			return removed;
		}

		/// <summary>
		/// Deletes the top-level subfolders and files of the app folder except those matched by the
		/// omit list, then the launcher exe at the drive root. Returns false at the first entry
		/// that cannot be removed, leaving the rest in place; a missing app folder skips straight
		/// to the launcher.
		/// </summary>
		private bool RemoveAppFiles(string driveRootPath, bool legacySetup = false)
		{
			// GetAppDirPath resolves from the _driveRootPath field; RunAppUpdateInternal passes
			// that same field as driveRootPath.
			string appDirPath = this.GetAppDirPath(driveRootPath);
			string[] omittedPaths = this._postInstallerHelper.GetUserPathsToOmitDuringCleanUpdate();
			// Legacy installs kept the app directly under .ElsaTor\EncryptUSB and have their own
			// omit list.
			if (legacySetup)
			{
				appDirPath = Path.Combine(driveRootPath, ".ElsaTor\\EncryptUSB");
				omittedPaths = this._postInstallerHelper.GetUserPathsToOmitDuringCleanUpdateLegacy();
			}
			bool appDirExists;
			try
			{
				appDirExists = Directory.Exists(appDirPath);
			}
			catch (IOException ex)
			{
				this._log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + appDirPath + " exists:");
				this._log.Log(ex);
				return false;
			}
			if (appDirExists)
			{
				this._log.Log("AppUpdateManager.RemoveFilesBeforeUpdating: omit paths during delete: {0}", string.Join(";", omittedPaths));
				string[] directories;
				try
				{
					directories = Directory.GetDirectories(appDirPath);
				}
				catch (IOException ex)
				{
					this._log.Log("RemoveFilesBeforeUpdating: Failed to get subdirectories for " + appDirPath + ":");
					this._log.Log(ex);
					return false;
				}
				// Each subfolder is removed whole. It is kept only when its full path starts with
				// the drive root plus an omit entry, compared case-insensitively, so an omit entry
				// naming something inside a subfolder does not keep that subfolder.
				foreach (string directory in directories)
				{
					bool omitted = omittedPaths.Any(delegate (string p)
					{
						// Compared with one separator: Mono lists the entries with "/" before their names.
						return directory.Replace('/', '\\').StartsWith((this._driveRootPath + p).Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase);
					});
					if (omitted)
					{
						this._log.Log("AppUpdateManager.RemoveFilesBeforeUpdating: directory {0} is excluded from delete", directory);
					}
					else if (!AppUpdateManager.RemoveDirectory_RetryAfterSleep(directory, this._log))
					{
						return false;
					}
				}
				string[] files;
				try
				{
					files = Directory.GetFiles(appDirPath);
				}
				catch (IOException ex)
				{
					this._log.Log("RemoveFilesBeforeUpdating: Failed to get files in " + appDirPath + ":");
					this._log.Log(ex);
					return false;
				}
				foreach (string file in files)
				{
					bool omitted = omittedPaths.Any(delegate (string p)
					{
						// Compared with one separator: Mono lists the entries with "/" before their names.
						return file.Replace('/', '\\').StartsWith((this._driveRootPath + p).Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase);
					});
					if (omitted)
					{
						this._log.Log("AppUpdateManager.RemoveFilesBeforeUpdating: file {0} is excluded from delete", file);
					}
					else if (!AppUpdateManager.RemoveFile_RetryAfterSleep(file, this._log))
					{
						return false;
					}
				}
			}
			// The launcher sits at the drive root and is removed here so that
			// UpdateAppFilesOnUSBDrive, which copies it without overwrite, can write the new one.
			string launcherPath = Path.Combine(driveRootPath, U2C_Launcher_exe_fileName);
			bool launcherExists;
			try
			{
				launcherExists = File.Exists(launcherPath);
			}
			catch (IOException ex)
			{
				this._log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + launcherPath + " exists:");
				this._log.Log(ex);
				return false;
			}
			return !launcherExists || AppUpdateManager.RemoveFile_RetryAfterSleep(launcherPath, this._log);
		}

		/// <summary>
		/// Treats the drive as a legacy install when the old exe or license.dat is found in
		/// .ElsaTor\EncryptUSB; any error reads as not legacy.
		/// </summary>
		private bool isLegacySetup(string driveRoot)
		{
			bool result = false;
			try
			{
				result = (File.Exists(Path.Combine(driveRoot, ".ElsaTor\\EncryptUSB\\EncryptUSB.exe")) || File.Exists(Path.Combine(driveRoot, ".ElsaTor\\EncryptUSB\\license.dat")));
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Returns true when the drive is ready for the new files. No returns true without touching
		/// files, and an enum value outside the four cases throws.
		/// </summary>
		private bool RemoveFilesBeforeUpdating(string driveRootPath, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating)
		{
			// Runs for every mode, No included, before any file is touched.
			DriveSecurityManager.Stop(driveRootPath);
			switch (removeBeforeUpdating)
			{
			case AppUpdateManager.RemoveBeforeUpdating.OnlyNetAppFiles:
				return this.RemoveAppFiles(driveRootPath, false);
			case AppUpdateManager.RemoveBeforeUpdating.EntireBINFolder:
			{
				bool removed = true;
				// Legacy files are cleared first; a failure there short-circuits the && and the
				// current layout is not cleared.
				if (isLegacySetup(driveRootPath))
				{
					removed = RemoveAppFiles(driveRootPath, true);
				}
				return removed && RemoveAppFiles(driveRootPath, false);
			}
			case AppUpdateManager.RemoveBeforeUpdating.FormatDrive:
			{
				// FormatDrive copies config.txt from .ElsaTor to the temp folder, formats the
				// drive, then writes config.txt back into a recreated .ElsaTor. The restore is
				// tried whether or not the format succeeded, and only the format result is
				// returned, so a failed restore is just logged.
				string driveName = GetDriveNameFromDriveRootPath(driveRootPath);
				if (string.IsNullOrWhiteSpace(driveName))
				{
					return false;
				}
				DriveInfo driveInfo = new DriveInfo(driveName);
				string configFilePath = (driveRootPath + FolderOnDriveToSetHiddenAfterUpdate + @"\config.txt").Replace(@"\\", @"\");
				// With no config.txt on the drive, nothing is backed up or restored.
				bool configBackedUp = File.Exists(configFilePath);
				if (configBackedUp)
				{
					try
					{
						File.Copy(configFilePath, Path.Combine(InstallerTmpDir, "config.txt"), true);
					}
					catch (IOException)
					{
						this._log.Log("RemoveFilesBeforeUpdating: Failed to backup config.txt");
						configBackedUp = false;
					}
				}
				string formatError;
				bool formatted = DriveFormatter.FormatRemovableDrive(driveInfo, out formatError);
				if (!formatted)
				{
					this._log.Log("RemoveFilesBeforeUpdating: Failed to format drive: " + formatError);
				}
				if (configBackedUp)
				{
					try
					{
						Directory.CreateDirectory((driveRootPath + FolderOnDriveToSetHiddenAfterUpdate).Replace(@"\\", @"\"));
						File.Copy(Path.Combine(InstallerTmpDir, "config.txt"), configFilePath, true);
						File.Delete(Path.Combine(InstallerTmpDir, "config.txt"));
					}
					catch (IOException)
					{
						this._log.Log("RemoveFilesBeforeUpdating: Failed to restore config.txt");
					}
				}
				return formatted;
			}
			case AppUpdateManager.RemoveBeforeUpdating.No:
				return true;
			default:
				throw new NotImplementedException(string.Format("RemoveFilesBeforeUpdating for {0}", removeBeforeUpdating));
			}
		}

		/// <summary>
		/// BIN_TargetApp_Folder is a rooted path, so Path.Combine returns it as it is and
		/// driveRootPath does not change the result.
		/// </summary>
		private string GetAppDirPath(string driveRootPath)
		{
			return Path.Combine(driveRootPath, this.BIN_TargetApp_Folder);
		}

		private static void SetDirectoriesFilesHidden(string driveRootPath)
		{
			string path = Path.Combine(driveRootPath, FolderOnDriveToSetHiddenAfterUpdate);
			try
			{
				if (Directory.Exists(path))
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(path);
					directoryInfo.Attributes |= FileAttributes.Hidden;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Adds Hidden while keeping the folder's other attributes; a missing folder or any error
		/// is ignored.
		/// </summary>
		private static void SetDirectoryHidden(string dirPath)
		{
			try
			{
				if (Directory.Exists(dirPath))
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(dirPath);
					directoryInfo.Attributes |= FileAttributes.Hidden;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Copies the files of srcDirInfo into dstDirInfo, overwriting and creating the target,
		/// then recurses into subfolders. Each file adds progressStep of the range; the value
		/// reached is returned and becomes the start for the next subfolder, so progress keeps
		/// rising across the whole tree.
		/// </summary>
		private int CopyFSTree(DirectoryInfo srcDirInfo, DirectoryInfo dstDirInfo, int progressStart, int progressEnd, double progressStep, bool copySubDirs = true)
		{
			if (!srcDirInfo.Exists)
			{
				throw new DirectoryNotFoundException(string.Format("Source directory '{0}' does not exist or can't be found.", srcDirInfo.FullName));
			}
			DirectoryInfo[] directories = srcDirInfo.GetDirectories();
			if (!dstDirInfo.Exists)
			{
				dstDirInfo.Create();
			}
			FileInfo[] files = srcDirInfo.GetFiles();
			double completedShare = 0.0;
			int progress = progressStart;
			foreach (FileInfo fileInfo in files)
			{
				string destFileName = Path.Combine(dstDirInfo.FullName, fileInfo.Name);
				fileInfo.CopyTo(destFileName, true);
				completedShare += progressStep;
				// With 10 files in the tree, step 0.1, start 60 and end 79, the first file reports
				// 60 + (int)(0.1 * 19) = 61. Each recursive call starts its share at 0 from the
				// value it receives, so truncation repeats per folder and the end can fall short
				// of progressEnd.
				progress = progressStart + (int)(completedShare * (progressEnd - progressStart));
				if (this._updateCaller != null)
				{
					this._updateCaller.Invoke(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), progress);
				}
			}
			if (copySubDirs)
			{
				foreach (DirectoryInfo directoryInfo in directories)
				{
					string path = Path.Combine(dstDirInfo.FullName, directoryInfo.Name);
					progress = this.CopyFSTree(directoryInfo, new DirectoryInfo(path), progress, progressEnd, progressStep, copySubDirs);
				}
			}
			return progress;
		}

		/// <summary>
		/// Installs the unzipped archive: its payload folder becomes the contents of .ElsaTor, its
		/// launcher exe goes to the drive root, legacy user files move into bin, and a root
		/// shortcut is prepared. Copy errors throw to the caller; only a failed legacy move returns
		/// false.
		/// </summary>
		private bool UpdateAppFilesOnUSBDrive(string srcPath, string destDirPath, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, int progressStart, int progressEnd, IAppUpdateCallingForm updateCaller, bool createShortcut = true)
		{
			string hiddenDirPath = Path.Combine(destDirPath, ".ElsaTor");
			string appDirPath = Path.Combine(hiddenDirPath, "EncryptUSB");
			string appBinDirPath = Path.Combine(appDirPath, "Windows", "app", "bin");
			// A newly made .ElsaTor is hidden at once; an existing one keeps its attributes until
			// RunAppUpdateInternal hides it after the copy.
			if (!Directory.Exists(hiddenDirPath))
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(hiddenDirPath);
				directoryInfo.Create();
				directoryInfo.Attributes |= FileAttributes.Hidden;
			}
			IOUtils.EnsureDirectoryExists(appDirPath);
			IOUtils.EnsureDirectoryExists(appBinDirPath);
			DirectoryInfo srcDirInfo = new DirectoryInfo(Path.Combine(srcPath, "payload"));
			DirectoryInfo dstDirInfo = new DirectoryInfo(hiddenDirPath);
			// Counts the files of the whole payload tree so that CopyFSTree's steps add up to the
			// full range; an empty payload uses a step of 1.0.
			double fileCount = srcDirInfo.GetFiles("*", SearchOption.AllDirectories).Length;
			double progressStep = (fileCount > 0.0) ? (1.0 / fileCount) : 1.0;
			this.CopyFSTree(srcDirInfo, dstDirInfo, progressStart, progressEnd, progressStep, true);
			// Without overwrite this throws while a launcher is still at the root; the clean and
			// format modes remove it first.
			File.Copy(Path.Combine(srcPath, U2C_Launcher_exe_fileName), Path.Combine(destDirPath, U2C_Launcher_exe_fileName));
			try
			{
				// A legacy install kept license.dat and the settings file in .ElsaTor\EncryptUSB;
				// they move into bin so the new layout finds them. File.Move throws when the
				// target exists, which ends this method with false.
				string[] userFileNames = new string[]
				{
					"license.dat",
					"EncryptUSB_UserSettings.config.xml"
				};
				foreach (string userFileName in userFileNames)
				{
					string legacyFilePath = Path.Combine(appDirPath, userFileName);
					if (File.Exists(legacyFilePath))
					{
						File.Move(legacyFilePath, Path.Combine(appBinDirPath, userFileName));
					}
				}
			}
			catch (Exception ex)
			{
				this._log.Log(string.Format("Failed restoring files from legacy setup. {0}", ex));
				return false;
			}
			string launcherPath = Path.Combine(destDirPath, U2C_Launcher_exe_fileName);
			// DriveInfo.Name is the root with a trailing backslash, e.g. "E:\", so the link path
			// becomes "E:\EncryptUSB.lnk".
			string driveName = new DriveInfo(destDirPath).Name;
			if (createShortcut)
			{
				string linkPath = (driveName + "EncryptUSB.lnk").Replace(@"\\", @"\");
				// The old shortcut is deleted even when no new one is made, since
				// CreateLinkToAppExecutable runs only when InitLauncherApp returns false.
				if (File.Exists(linkPath))
				{
					File.Delete(linkPath);
				}
				if (!AppUpdateManager.InitLauncherApp(driveName, launcherPath))
				{
					AppUpdateManager.CreateLinkToAppExecutable(driveName, launcherPath);
				}
			}
			return true;
		}

		/// <summary>
		/// Ensures a launcher exe exists in linkDirPath: true if it is already there, otherwise
		/// copies BeldaRel.Launcher.oneFile.exe from the folder of appExecutablePath; false when
		/// neither exists.
		/// </summary>
		private static bool InitLauncherApp(string linkDirPath, string appExecutablePath)
		{
			string directoryName = Path.GetDirectoryName(appExecutablePath);
			string launcherPath = Path.Combine(linkDirPath, U2C_Launcher_exe_fileName);
			if (File.Exists(launcherPath))
			{
				return true;
			}
			string oneFileLauncherPath = Path.Combine(directoryName, "BeldaRel.Launcher.oneFile.exe");
			if (!File.Exists(oneFileLauncherPath))
			{
				return false;
			}
			File.Copy(oneFileLauncherPath, launcherPath, true);
			return true;
		}

		private static bool RemoveInstallationFile(string installationFilePath)
		{
			try
			{
				if (File.Exists(installationFilePath))
				{
					File.Delete(installationFilePath);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Any value other than the three named types throws instead of returning a name.
		/// </summary>
		private static string GetInstallationFileNameForInstallationType(EncryptUSB_VersionInfo installationInfo, AppUpdateManager.InstallationType installationType)
		{
			switch (installationType)
			{
			case AppUpdateManager.InstallationType.LightWeight:
				return installationInfo.InstallationFileName;
			case AppUpdateManager.InstallationType.FullWoDotNet:
				return installationInfo.InstallationDotNetInstallExcludedFileName;
			case AppUpdateManager.InstallationType.Full:
				return installationInfo.FullInstallationFileName;
			}
			throw new NotImplementedException(string.Format("Internal logic error: installationType {0} is not supported by GetInstallationFileNameForInstallationType", installationType));
		}

		/// <summary>
		/// Thread entry for CallUpdateAsync; every exception from the update is logged and mapped
		/// to InternalError so none escapes the worker thread.
		/// </summary>
		private void RunAppUpdate()
		{
			AppUpdateManager.AppUpdateResult result = AppUpdateManager.AppUpdateResult.Ok;
			try
			{
				this.RunAppUpdateInternal(out result);
			}
			catch (Exception ex)
			{
				this._log.Log("AppUpdateManager.RunAppUpdate: exception");
				this._log.Log(ex);
				result = AppUpdateManager.AppUpdateResult.InternalError;
			}
		}

		/// <summary>
		/// Writes a Windows Script Host shortcut named after the exe, e.g. "E:\EncryptUSB.lnk",
		/// pointing at it with its own icon and its folder as working directory. Any COM or file
		/// error returns false.
		/// </summary>
		private static bool CreateLinkToAppExecutable(string linkDirPath, string appExecutablePath)
		{
			try
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(appExecutablePath);
				string pathToShortcutFile = (linkDirPath + string.Format("\\{0}.lnk", fileNameWithoutExtension)).Replace(@"\\", @"\");
				string directoryName = Path.GetDirectoryName(appExecutablePath);
				WshShellClass shell = new WshShellClass();
				IWshShortcut wshShortcut = shell.CreateShortcut(pathToShortcutFile) as IWshShortcut;
				wshShortcut.Arguments = "";
				wshShortcut.TargetPath = appExecutablePath;
				// 1 opens the target in a normal window with focus.
				wshShortcut.WindowStyle = 1;
				wshShortcut.WorkingDirectory = directoryName;
				wshShortcut.IconLocation = appExecutablePath;
				wshShortcut.Save();
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Deletes the per-process temp folder with the same seven-attempt retry used on the drive.
		/// </summary>
		public bool RemoveInstallerTmpFolder()
		{
			this.WriteLog("Removing installation files...");
			return AppUpdateManager.RemoveDirectory_RetryAfterSleep(_installerTmpDir, this._log);
		}

		/// <summary>
		/// Runs the whole update under installationLockObject with fixed progress points: 5 before
		/// downloading, 5 to 50 while downloading, 50 after it, 60 to 79 while copying, 98 while
		/// completing and 100 at the end. Each failure notifies the form or tray once, sets result
		/// and returns false; an exception is reported with the generic text and rethrown to
		/// RunAppUpdate.
		/// </summary>
		private bool RunAppUpdateInternal(out AppUpdateManager.AppUpdateResult result)
		{
			lock (this.installationLockObject)
			{
				bool success;
				try
				{
					if (this._updateCaller != null)
					{
						this.TryInvokeUpdateCaller(new AppUpdateStarted(this._updateCaller.AppUpdateStarted));
						this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), "Initilysing installation...");
					}
					// Skipped when an earlier check already cached newer version info.
					if (this._availableVersionInfo == null)
					{
						EncryptUSB_VersionInfo versionInfo;
						bool newerVersionAvailable = this.CheckAvailableAppVersion(out versionInfo);
						this._availableVersionInfo = versionInfo;
						// With the check skipped, any downloaded version info is enough, even one
						// that is not newer or whose version does not parse; only a failed
						// download stops here.
						if (this._skipVersionCheckDuringUpdateCall)
						{
							if (this._availableVersionInfo == null)
							{
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotDownloadInstallationDisplayText);
								}
								else if (this._appTrayNotifier != null)
								{
									this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false, null);
								}
								result = AppUpdateManager.AppUpdateResult.CouldNotDownloadAvailableVersionInfo;
								return false;
							}
						}
						else if (!newerVersionAvailable)
						{
							if (this._updateCaller != null)
							{
								this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.YourVersionIsCurrentDisplayText);
							}
							else if (this._appTrayNotifier != null)
							{
								this._appTrayNotifier.ShowGeneralNotification(Resource.YourVersionIsCurrentDisplayText, false, null);
							}
							result = AppUpdateManager.AppUpdateResult.Ok;
							return true;
						}
					}
					// Without a drive root there is nowhere to install.
					if (string.IsNullOrWhiteSpace(this._driveRootPath))
					{
						if (this._updateCaller != null)
						{
							this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotUpdateDisplayTextDueException);
						}
						else if (this._appTrayNotifier != null)
						{
							this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayTextDueException, false, null);
						}
						result = AppUpdateManager.AppUpdateResult.InternalError;
						success = false;
					}
					else
					{
						if (this._updateCaller != null)
						{
							this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), 5);
							this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), "Downloading installation files...");
						}
						if (this._log != null)
						{
							this._log.Log(string.Format("RunAppUpdate: ready to download, getting pathes (folder for installation file: {0}, availableVersion: {1}/{2}/{3}/{4}, installation: {5}", _installerTmpDir, this._availableVersionInfo.CurrentVersion, this._availableVersionInfo.InstallationFileName, this._availableVersionInfo.InstallationDotNetInstallExcludedFileName, this._availableVersionInfo.FullInstallationFileName, this._installationType));
						}
						string installationFileNameForInstallationType = AppUpdateManager.GetInstallationFileNameForInstallationType(this._availableVersionInfo, this._installationType);
						// InstallerTmpDir, unlike _installerTmpDir, creates the folder before the
						// path is used.
						string installationFilePath = Path.Combine(InstallerTmpDir, installationFileNameForInstallationType);
						if (this._log != null)
						{
							this._log.Log(string.Format("RunAppUpdate: ready to download, arguments: installationFileFolder: {0}, installationFileName: {1}", _installerTmpDir, installationFileNameForInstallationType));
						}
						if (!this.DownloadInstallationVersionFromHTTPToAppFolder(installationFileNameForInstallationType, installationFilePath, 5, 50))
						{
							this.WriteLog("RunAppUpdate: Failed to download installation version from HTTP to App folder.");
							if (this._updateCaller != null)
							{
								this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotDownloadInstallationDisplayText);
							}
							else if (this._appTrayNotifier != null)
							{
								this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false, null);
							}
							result = AppUpdateManager.AppUpdateResult.CouldNotDownloadAppUpdate;
							success = false;
						}
						else
						{
							this.WriteLog("RunAppUpdate: Installation version has been downloaded from HTTP to App folder.");
							if (this._updateCaller != null)
							{
								this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), 50);
								this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), "Cleaning previous installation...");
							}
							string archiveDirPath = Path.Combine(InstallerTmpDir, "Archive");
							IOUtils.EnsureDirectoryExists(archiveDirPath);
							// Unzips into the temp Archive folder without progress reports and
							// before the drive is touched, so a broken archive or too little space
							// ends the update with the installed app intact.
							if (AppUpdateManager.Unzip(installationFilePath, archiveDirPath, 0, 0, null))
							{
								DriveInfo driveInfo = new DriveInfo(this._driveRootPath);
								long directoryFilesTotalSize = IOUtil.GetDirectoryFilesTotalSize(archiveDirPath, "*", true);
								long availableFreeSpace = driveInfo.AvailableFreeSpace;
								// The whole extracted size must fit in the current free space;
								// space the later cleanup would free is not counted. With 120 MB
								// needed and 100 MB free the difference is -20 MB and the update
								// stops.
								if (availableFreeSpace - directoryFilesTotalSize < 0L)
								{
									this.WriteLog("RunAppUpdate: Failed to unzip files to {0}. Not enough available disk space (needed: {1} bytes, available: {2} bytes).", this._driveRootPath, directoryFilesTotalSize, availableFreeSpace);
									string notEnoughSpaceMessage = string.Format(Resource.NotEnoughAvailableDiskSpaceText, driveInfo.Name, directoryFilesTotalSize, availableFreeSpace);
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), notEnoughSpaceMessage);
									}
									else if (this._appTrayNotifier != null)
									{
										this._appTrayNotifier.ShowGeneralNotification(notEnoughSpaceMessage, false, null);
									}
									result = AppUpdateManager.AppUpdateResult.CouldNotExtractAppUpdate;
									return false;
								}
							}
							else
							{
								// A broken archive leaves the installed app and the drive as they are.
								this.WriteLog("RunAppUpdate: Failed to unzip {0}.", installationFilePath);
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotDownloadInstallationDisplayText);
								}
								else if (this._appTrayNotifier != null)
								{
									this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false, null);
								}
								result = AppUpdateManager.AppUpdateResult.CouldNotExtractAppUpdate;
								return false;
							}
							this.WriteLog("Removing files before updating...");
							// Cleaning starts only once the archive is known to unzip and to fit.
							bool filesRemoved = this.RemoveFilesBeforeUpdating(this._driveRootPath, this._removeBeforeUpdating);
							this.WriteLog("Files have been removed successfully: {0}", filesRemoved);
							if (!filesRemoved)
							{
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), (this._removeBeforeUpdating == AppUpdateManager.RemoveBeforeUpdating.FormatDrive) ? Resource.CouldNotFormatDriveDisplayText : Resource.CouldNotCleanDriveFilesDisplayText);
								}
								else if (this._appTrayNotifier != null)
								{
									this._appTrayNotifier.ShowGeneralNotification((this._removeBeforeUpdating == AppUpdateManager.RemoveBeforeUpdating.FormatDrive) ? Resource.CouldNotFormatDriveDisplayText : Resource.CouldNotCleanDriveFilesDisplayText, false, null);
								}
								result = AppUpdateManager.AppUpdateResult.CouldNotCleanAppInstallationFiles;
								success = false;
							}
							else
							{
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), 60);
									this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), "Extracting installation files...");
								}
								// Called only so the local app-data folder exists; the returned
								// path is discarded.
								AppUpdateManager.GetCryptUSBLocalAppDataDirPath();
								// DoPostUninstall before the copy and DoPostInstall after it
								// bracket the file update.
								this._postInstallerHelper.DoPostUninstall(this._driveRootPath);
								this.WriteLog("Updating app files on USB drive...");
								IOUtils.EnsureDirectoryExists(this._driveRootPath);
								bool appFilesUpdated = this.UpdateAppFilesOnUSBDrive(archiveDirPath, this._driveRootPath, this._removeBeforeUpdating, 60, 79, this._updateCaller, true);
								this.WriteLog("App files have been updated on USB drive successfully: {0}", appFilesUpdated);
								if (appFilesUpdated)
								{
									// Hides .ElsaTor only after a successful copy; Replace turns
									// "E:\\.ElsaTor" into "E:\.ElsaTor".
									string dirPath = (this._driveRootPath + FolderOnDriveToSetHiddenAfterUpdate).Replace(@"\\", @"\");
									AppUpdateManager.SetDirectoryHidden(dirPath);
								}
								this._postInstallerHelper.DoPostInstall(this._driveRootPath);
								// The USB listener is restarted after every update that reached
								// the copy step, failed or not.
								USBListenerManager.Default.StartUSBListener();
								if (!appFilesUpdated)
								{
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotUpdateDisplayText);
									}
									else if (this._appTrayNotifier != null)
									{
										this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayText, false, null);
									}
									result = AppUpdateManager.AppUpdateResult.CouldNotExtractAppUpdate;
									success = false;
								}
								else
								{
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), 98);
										this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), "Completing installation...");
									}
									bool appStarted = true;
									if (this._actionAfterDriveUpdated != AppUpdateManager.ActionAfterDriveUpdated_.NoAction)
									{
										// Only the silent action adds arguments;
										// StartDriveLauncherApp starts the app with none, and
										// StartTargetAppFromDriveAndExit may still add the
										// secure-drive flag.
										string[] u2cFromDriveCommandLineArgs = (this._actionAfterDriveUpdated == AppUpdateManager.ActionAfterDriveUpdated_.SilentNetAppUpdate) ? CryptUSBFromDriveHelper.GetU2CFromDriveCommandLineArgsForAction(this._silentNetAppUpdateType) : new string[0];
										this.WriteLog("Starting EncryptUSB from drive and exiting...");
										// On success this calls AppExit before the 100 percent
										// report below is sent.
										appStarted = this.StartTargetAppFromDriveAndExit(this._driveRootPath, u2cFromDriveCommandLineArgs);
										this.WriteLog("EncryptUSB has been launched and the installer has been exited successfully: {0}", appStarted);
									}
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), 100);
										this.TryInvokeUpdateCaller(new AppUpdateCompleted(this._updateCaller.AppUpdateCompleted));
									}
									// The form receives AppUpdateCompleted even when starting the
									// app failed; only result records that case.
									if (!appStarted)
									{
										result = AppUpdateManager.AppUpdateResult.CouldNotRunLauncherToCompleteUpdate;
										success = false;
									}
									else
									{
										result = AppUpdateManager.AppUpdateResult.Ok;
										success = true;
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (this._updateCaller != null)
					{
						this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotUpdateDisplayTextDueException);
					}
					else if (this._appTrayNotifier != null)
					{
						this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayTextDueException, false, null);
					}
					throw ex;
				}
				return success;
			}
		}

		private static string GetCryptUSBLocalAppDataDirPath()
		{
			// TrimEnd drops a trailing backslash before Combine, giving
			// LocalApplicationData\.ElsaTor\EncryptUSB, which is then created if needed.
			string dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).TrimEnd('\\'), ".ElsaTor\\EncryptUSB");
			IOUtils.EnsureDirectoryExists(dirPath);
			return dirPath;
		}

		private void WriteLog(string msg, params object[] args)
		{
			if (this._log != null)
			{
				// msg is always a format string, so literal braces in a message without matching
				// args would make string.Format throw.
				this._log.Log(string.Format(msg, args));
			}
		}

		/// <summary>
		/// Stores driveRootPath, deletes the temp installer folder while ignoring errors, then
		/// starts the app from the drive. Only when the start succeeds does it exit this app
		/// through _appExitFunctionality.
		/// </summary>
		public bool StartTargetAppFromDriveAndExit(string driveRootPath, string[] u2cFromDriveCommandLineArgs)
		{
			this._driveRootPath = driveRootPath;
			// On a secure drive /SecureDrive is appended unless already present in any letter
			// case, so it is never passed twice.
			if (SecureDriveUtil.IsSecureDrive && u2cFromDriveCommandLineArgs.All(delegate (string a)
			{
				return string.Compare(a, RunFromSecureDriveParameter, StringComparison.OrdinalIgnoreCase) != 0;
			}))
			{
				List<string> list = u2cFromDriveCommandLineArgs.ToList<string>();
				list.Add(RunFromSecureDriveParameter);
				u2cFromDriveCommandLineArgs = list.ToArray();
			}
			try
			{
				// The getter recreates the folder, so the check passes and the delete removes the
				// downloaded archive and extracted files.
				if (Directory.Exists(InstallerTmpDir))
				{
					Directory.Delete(InstallerTmpDir, true);
				}
			}
			catch
			{
			}
			if (!CryptUSBFromDriveHelper.StartTargetAppFromDrive(driveRootPath, u2cFromDriveCommandLineArgs))
			{
				if (this._updateCaller != null)
				{
					this._updateCaller.Invoke(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotRunDisplayText);
				}
				else if (this._appTrayNotifier != null)
				{
					this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotRunDisplayText, false, null);
				}
				return false;
			}
			this._appExitFunctionality.AppExit();
			return true;
		}

		public static bool StartExternalAppAndExit(string path, string[] args, IAppExitFunctionality appExitFunctionality)
		{
			// This app exits only when the external program actually started.
			if (!CryptUSBFromDriveHelper.StartApp(path, args, true))
			{
				return false;
			}
			appExitFunctionality.AppExit();
			return true;
		}

		/// <summary>
		/// Stores the drive root and checking form and clears the skip flag, then runs the check on
		/// a new thread with the form's culture.
		/// </summary>
		public void CallCheckUpdateAndNotifyIfAvailableAsync(string driveRootPath, IAppUpdateCheckingForm caller)
		{
			this._driveRootPath = driveRootPath;
			this._skipVersionCheckDuringUpdateCall = false;
			this._updateCheckCaller = caller;
			ThreadManager.Instance.CreateAndStartThread(new Action(this.CheckIfAppNewerVersionAvailableAndNotifyIfAvailable), caller.LanguageCultureInfo);
		}

		/// <summary>
		/// Same setup as CallCheckUpdateAndNotifyIfAvailableAsync, but the thread reports the
		/// result either way.
		/// </summary>
		public void CallCheckUpdateAndNotifyResultAsync(string driveRootPath, IAppUpdateCheckingForm caller)
		{
			this._driveRootPath = driveRootPath;
			this._skipVersionCheckDuringUpdateCall = false;
			this._updateCheckCaller = caller;
			ThreadManager.Instance.CreateAndStartThread(new Action(this.CheckIfAppNewerVersionAvailableAndNotifyResult), caller.LanguageCultureInfo);
		}

		/// <summary>
		/// Stores every update option in fields before starting RunAppUpdate on a new thread with
		/// the form's culture; that thread reads the fields as it goes, so another Call... method
		/// used meanwhile changes what it sees.
		/// </summary>
		public void CallUpdateAsync(string driveRootPath, bool skipVersionCheck, AppUpdateManager.InstallationType installationType, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, AppUpdateManager.SilentNetAppUpdateType silentNetAppUpdateType, IAppUpdateCallingForm caller)
		{
			this._driveRootPath = driveRootPath;
			this._skipVersionCheckDuringUpdateCall = skipVersionCheck;
			this._installationType = installationType;
			this._removeBeforeUpdating = removeBeforeUpdating;
			this._silentNetAppUpdateType = silentNetAppUpdateType;
			this._updateCaller = caller;
			ThreadManager.Instance.CreateAndStartThread(new Action(this.RunAppUpdate), caller.LanguageCultureInfo);
		}

		protected string GetExternalLauncherSrcPath(string driveRootPath)
		{
			// BIN_TargetApp_Folder is rooted, so Path.Combine ignores driveRootPath and yields the
			// bin folder followed by EncryptUSB-Installer.exe.
			return Path.Combine(driveRootPath, this.BIN_TargetApp_Folder + Path.DirectorySeparatorChar.ToString(), ExternalLauncherExeName);
		}

		protected static string GetExternalLauncherDstFolder()
		{
			// GetTempPath normally ends with a backslash; appending another and collapsing pairs
			// gives e.g. "C:\Temp\" in both cases.
			return (Path.GetTempPath() + Path.DirectorySeparatorChar).Replace(@"\\", @"\");
		}

		protected static string GetExternalLauncherDstPath()
		{
			return Path.Combine(AppUpdateManager.GetExternalLauncherDstFolder(), ExternalLauncherExeName);
		}

		/// <summary>
		/// Copies EncryptUSB-Installer.exe from the drive's bin folder to the temp folder with
		/// xcopy, starts it with the given parameters and exits this app. Failures notify the form
		/// or tray, exceptions are only logged, and all of it runs on the calling thread.
		/// </summary>
		public void CallUpdateExternalLauncher(ExternalLauncherCore.Parameters parameters, IAppUpdateCallingForm caller)
		{
			try
			{
				// Builds the root from the drive letter, e.g. 'E' gives "E:\", so
				// BIN_TargetApp_Folder and the source path point at that drive.
				this._driveRootPath = parameters.DriveLetter.ToString() + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString();
				this._updateCaller = caller;
				this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: begin with drive: {0}", this._driveRootPath);
				if (this._updateCaller != null)
				{
					this._updateCaller.Invoke(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), "Initializing...");
				}
				string externalLauncherDstFolder = AppUpdateManager.GetExternalLauncherDstFolder();
				string externalLauncherDstPath = AppUpdateManager.GetExternalLauncherDstPath();
				string externalLauncherSrcPath = this.GetExternalLauncherSrcPath(this._driveRootPath);
				bool copied = AppUpdateManager.XCopy(externalLauncherSrcPath, externalLauncherDstFolder, true);
				this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: xcopy from {0} to {1} success: {2}", externalLauncherSrcPath, externalLauncherDstFolder, copied);
				if (!copied)
				{
					if (this._updateCaller != null)
					{
						this._updateCaller.Invoke(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotUpdateDisplayText);
					}
					else if (this._appTrayNotifier != null)
					{
						this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayText, false, null);
					}
				}
				else
				{
					// The parameters are turned back into command-line arguments for the
					// installer.
					string[] args = parameters.ToArgs();
					bool started = AppUpdateManager.StartExternalAppAndExit(externalLauncherDstPath, args, this._appExitFunctionality);
					this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: run {0} process with {1} args:  success: {2}", externalLauncherDstPath, string.Join(" ", args), started);
					if (!started)
					{
						if (this._updateCaller != null)
						{
							this._updateCaller.Invoke(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), Resource.CouldNotRunDisplayText);
						}
						else if (this._appTrayNotifier != null)
						{
							this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotRunDisplayText, false, null);
						}
					}
					else
					{
						this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: end");
					}
				}
			}
			catch (Exception ex)
			{
				this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: exception");
				this._log.Log(ex);
			}
		}
	}
}
