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
	public class AppUpdateManager : IAppUpdateManager
	{
		private static string _installerTmpDir = Path.Combine(Path.GetTempPath(), string.Format("elsaTor_install_{0}", Process.GetCurrentProcess().Id));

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

		private const int ProcessWaitForExitTimeout = 300000;

		private IAppUpdateCheckingForm _updateCheckCaller;

		private IAppUpdateCallingForm _updateCaller;

		public enum InstallationType
		{
			LightWeight,
			FullWoDotNet,
			Full
		}

		public enum RemoveBeforeUpdating
		{
			OnlyNetAppFiles,
			EntireBINFolder,
			FormatDrive,
			No
		}

		public enum ActionAfterDriveUpdated_
		{
			NoAction,
			StartDriveLauncherApp,
			SilentNetAppUpdate
		}

		public enum SilentNetAppUpdateType
		{
			DefaultNotification,
			NotifyAppUpdated,
			NotifyDriveResetCompleted
		}

		public const string AppInstallationFolderUrl = "https://www.apps.example/SW_UPDATE/ENCRYPTUSB/";

		public const string AppCurrentVersionXmlFileName = "EncryptUSB_VersionInfo.xml";

		public const string U2C_Launcher_exe_fileName = "EncryptUSB.exe";

		public const string FolderOnDriveToSetHiddenAfterUpdate = @"\.ElsaTor";

		public const string RunFromSecureDriveParameter = "/SecureDrive";

		private bool _bDownloadCompleted;

		private bool _bInstallationDownloadedSuccessfully;

		private PostInstallerHelper _postInstallerHelper = new PostInstallerHelper();

		private AppUpdateManager.RemoveBeforeUpdating _removeBeforeUpdating;

		private ILog _log;

		private bool _skipVersionCheckDuringUpdateCall;

		private AppUpdateManager.InstallationType _installationType;

		private AppUpdateManager.ActionAfterDriveUpdated_ _actionAfterDriveUpdated;

		private AppUpdateManager.SilentNetAppUpdateType _silentNetAppUpdateType;

		private int _installationDownloadingProgressStart;

		private int _installationDownloadingProgressEnd;

		private object installationLockObject = new object();

		private EncryptUSB_VersionInfo _availableVersionInfo;

		private string _driveRootPath;

		private IAppTrayNotifier _appTrayNotifier;

		private IAppExitFunctionality _appExitFunctionality;

		private const int directoryRemovingTrySleepMS = 500;

		private const int directoryRemovingTriesCount = 6;

		private const int fileRemovingTrySleepMS = 500;

		private const int fileRemovingTriesCount = 6;

		protected const string ExternalLauncherExeName = "EncryptUSB-Installer.exe";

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
				IOUtils.EnsureDirectoryExists(_installerTmpDir);
				return _installerTmpDir;
			}
		}

		public string BIN_TargetApp_Folder
		{
			get
			{
				return (this._driveRootPath + @"\.ElsaTor\EncryptUSB\Windows\app\bin").Replace(@"\\", @"\");
			}
		}

		public string BIN_Folder
		{
			get
			{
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
			string stringContentFromHttp = WebImplementation.GetStringContentFromHttp(this.GetCurrentVersionXmlFileUrl());
			if (string.IsNullOrWhiteSpace(stringContentFromHttp))
			{
				updateCheckMessage = "Could not download available version info";
				return null;
			}
			string msg;
			EncryptUSB_VersionInfo objectFromXml = XmlHelper.GetObjectFromXml<EncryptUSB_VersionInfo>(stringContentFromHttp, out msg);
			if (objectFromXml == null)
			{
				updateCheckMessage = string.Format("Could not parse available version info: {0}", msg);
				return null;
			}
			updateCheckMessage = "";
			return objectFromXml;
		}

		private bool CheckAvailableAppVersion(out EncryptUSB_VersionInfo versionInfo)
		{
			string text;
			versionInfo = this.GetVersionInfofromHTTP(out text);
			if (versionInfo == null)
			{
				return false;
			}
			Version version;
			if (!Version.TryParse(versionInfo.CurrentVersion ?? "", out version))
			{
				return false;
			}
			Version thisAppVersion = this.GetThisAppVersion();
			return thisAppVersion < version;
		}

		public void CheckIfAppNewerVersionAvailableAndNotifyResult()
		{
			if (this._updateCheckCaller != null)
			{
				this._updateCheckCaller.Invoke(new UpdateCheckStarted(this._updateCheckCaller.UpdateCheckStarted), new object[0]);
			}
			EncryptUSB_VersionInfo encryptUSB_VersionInfo;
			bool flag = this.CheckAvailableAppVersion(out encryptUSB_VersionInfo);
			if (flag)
			{
				this._availableVersionInfo = encryptUSB_VersionInfo;
				if (this._updateCheckCaller != null)
				{
					this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), new object[]
					{
						flag
					});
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
					this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), new object[]
					{
						flag
					});
					return;
				}
				if (this._appTrayNotifier != null)
				{
					this._appTrayNotifier.ShowGeneralNotificationLongerTimeout(Resource.YourVersionIsCurrentDisplayText, false, null);
				}
			}
		}

		public void CheckIfAppNewerVersionAvailableAndNotifyIfAvailable()
		{
			if (this._updateCheckCaller != null)
			{
				this._updateCheckCaller.Invoke(new UpdateCheckStarted(this._updateCheckCaller.UpdateCheckStarted), new object[0]);
			}
			EncryptUSB_VersionInfo encryptUSB_VersionInfo;
			bool flag = this.CheckAvailableAppVersion(out encryptUSB_VersionInfo);
			if (flag)
			{
				this._availableVersionInfo = encryptUSB_VersionInfo;
				if (this._updateCheckCaller != null)
				{
					this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), new object[]
					{
						flag
					});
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
				this._updateCheckCaller.Invoke(new UpdateCheckCompleted(this._updateCheckCaller.UpdateCheckCompleted), new object[]
				{
					flag
				});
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
				int num = this._installationDownloadingProgressStart + (int)(0.01 * (double)e.ProgressPercentage * (double)(this._installationDownloadingProgressEnd - this._installationDownloadingProgressStart));
				this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
				{
					num
				});
			}
		}

		private bool TryInvokeUpdateCaller(Delegate targetMethod, params object[] args)
		{
			bool result;
			try
			{
				if (this._updateCaller == null)
				{
					throw new NullReferenceException("_updateCaller is null.");
				}
				this._updateCaller.Invoke(targetMethod, args);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		private void installation_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			this._bInstallationDownloadedSuccessfully = (e.Error == null && !e.Cancelled);
			this._bDownloadCompleted = true;
		}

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
					this._bDownloadCompleted = false;
					this._bInstallationDownloadedSuccessfully = false;
					timeoutWebClient.DownloadFileAsync(new Uri(currentVersionInstallationFileUrl), installationFilePath);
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
				if (ex.Response is HttpWebResponse)
				{
					HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
					return false;
				}
				return false;
			}
			catch (Exception ex2)
			{
				this._log.Log("DownloadInstallationVersionFromHTTPToAppFolder error: " + ex2.ToString());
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

		private static bool XCopy(string sourcePath, string destPath, bool bRemoveDstBeforeCopying)
		{
			if (bRemoveDstBeforeCopying && !IOUtils.DeleteFileIfExists(destPath))
			{
				return false;
			}
			string str = string.Format("\"{0}\" \"{1}\" /Y /F /I", sourcePath, destPath);
			AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy: xcopy {0}", new object[]
			{
				str
			});
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo("xcopy", str)
				{
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden
				};
				using (Process process = Process.Start(startInfo))
				{
					AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy: HasExited: {0}", new object[]
					{
						process.HasExited
					});
					if (!process.WaitForExit(AppUpdateManager.ProcessWaitForExitTimeout))
					{
						AppUpdateManager.CurrentLog.Log("AppUpdateManager.XCopy: WaitForExit timeout: {0}", new object[]
						{
							AppUpdateManager.ProcessWaitForExitTimeout
						});
						return false;
					}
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

		private static bool Unzip(string sourcePath, string destPath, int progressStart, int progressEnd, IAppUpdateCallingForm updateCaller)
		{
			try
			{
				using (ZipFile zipFile = ZipFile.Read(sourcePath))
				{
					int progress = progressStart;
					double num = zipFile.Count > 0 ? (1.0 / (double)zipFile.Count) : 1.0;
					double num2 = 0.0;
					foreach (ZipEntry zipEntry in zipFile)
					{
						zipEntry.Extract(destPath, ExtractExistingFileAction.OverwriteSilently);
						num2 += num;
						progress = progressStart + (int)(num2 * (double)(progressEnd - progressStart));
						if (updateCaller != null)
						{
							updateCaller.Invoke(new AppUpdateProgress(updateCaller.AppUpdateProgress), new object[]
							{
								progress
							});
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
			if (string.IsNullOrWhiteSpace(driveRootPath) || driveRootPath.Length < 2 || !char.IsLetter(driveRootPath[0]) || driveRootPath[1] != ':')
			{
				return "";
			}
			return driveRootPath.Left(2);
		}

		private static bool RemoveDirectory_RetryAfterSleep(string directoryPath, ILog log)
		{
			bool flag = false;
			int num = 0;
			int num2;
			do
			{
				try
				{
					Directory.Delete(directoryPath, true);
					flag = true;
				}
				catch (IOException ex)
				{
					log.Log(string.Concat(new string[]
					{
						"RemoveFilesBeforeUpdating: Failed to remove directory ",
						directoryPath,
						" at ",
						(num + 1).ToString(),
						" attempt:"
					}));
					log.Log(ex);
					flag = (ex is DirectoryNotFoundException);
				}
				if (flag)
				{
					return flag;
				}
				Thread.Sleep(500);
				num2 = num;
				num = num2 + 1;
			}
			while (num2 < 6);
			return flag;
		}

		private static bool RemoveFile_RetryAfterSleep(string filePath, ILog log)
		{
			bool flag = false;
			int num = 0;
			int num2;
			do
			{
				try
				{
					File.Delete(filePath);
					flag = true;
				}
				catch (IOException ex)
				{
					log.Log(string.Concat(new string[]
					{
						"RemoveFilesBeforeUpdating: Failed to remove file ",
						filePath,
						" at ",
						(num + 1).ToString(),
						" attempt:"
					}));
					log.Log(ex);
					flag = (ex is FileNotFoundException);
				}
				if (flag)
				{
					return flag;
				}
				Thread.Sleep(500);
				num2 = num;
				num = num2 + 1;
			}
			while (num2 < 6);
			return flag;
		}

		private bool RemoveAppFiles(string driveRootPath, bool legacySetup = false)
		{
			string appDirPath = this.GetAppDirPath(driveRootPath);
			string[] array = this._postInstallerHelper.GetUserPathsToOmitDuringCleanUpdate();
			if (legacySetup)
			{
				appDirPath = Path.Combine(driveRootPath, ".ElsaTor\\EncryptUSB");
				array = this._postInstallerHelper.GetUserPathsToOmitDuringCleanUpdateLegacy();
			}
			bool flag;
			try
			{
				flag = Directory.Exists(appDirPath);
			}
			catch (IOException ex)
			{
				this._log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + appDirPath + " exists:");
				this._log.Log(ex);
				return false;
			}
			if (flag)
			{
				this._log.Log("AppUpdateManager.RemoveFilesBeforeUpdating: omit paths during delete: {0}", new object[]
				{
					string.Join(";", array)
				});
				string[] directories;
				try
				{
					directories = Directory.GetDirectories(appDirPath);
				}
				catch (IOException ex2)
				{
					this._log.Log("RemoveFilesBeforeUpdating: Failed to get subdirectories for " + appDirPath + ":");
					this._log.Log(ex2);
					return false;
				}
				string[] array2 = directories;
				bool flag2;
				for (int i = 0; i < array2.Length; i++)
				{
					string directory = array2[i];
					flag2 = array.Any(delegate (string p)
					{
						// Compared with one separator: Mono lists the entries with "/" before their names.
						return directory.Replace('/', '\\').StartsWith((this._driveRootPath + p).Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase);
					});
					if (flag2)
					{
						this._log.Log("AppUpdateManager.RemoveFilesBeforeUpdating: directory {0} is excluded from delete", new object[]
						{
							directory
						});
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
				catch (IOException ex3)
				{
					this._log.Log("RemoveFilesBeforeUpdating: Failed to get files in " + appDirPath + ":");
					this._log.Log(ex3);
					return false;
				}
				array2 = files;
				for (int j = 0; j < array2.Length; j++)
				{
					string file = array2[j];
					flag2 = array.Any(delegate (string p)
					{
						// Compared with one separator: Mono lists the entries with "/" before their names.
						return file.Replace('/', '\\').StartsWith((this._driveRootPath + p).Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase);
					});
					if (flag2)
					{
						this._log.Log("AppUpdateManager.RemoveFilesBeforeUpdating: file {0} is excluded from delete", new object[]
						{
							file
						});
					}
					else if (!AppUpdateManager.RemoveFile_RetryAfterSleep(file, this._log))
					{
						return false;
					}
				}
			}
			string path = Path.Combine(driveRootPath, "EncryptUSB.exe");
			bool flag3;
			try
			{
				flag3 = File.Exists(path);
			}
			catch (IOException ex4)
			{
				this._log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + path + " exists:");
				this._log.Log(ex4);
				return false;
			}
			return !flag3 || AppUpdateManager.RemoveFile_RetryAfterSleep(path, this._log);
		}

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

		private bool RemoveFilesBeforeUpdating(string driveRootPath, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating)
		{
			DriveSecurityManager.Stop(driveRootPath);
			switch (removeBeforeUpdating)
			{
			case AppUpdateManager.RemoveBeforeUpdating.OnlyNetAppFiles:
				return this.RemoveAppFiles(driveRootPath, false);
			case AppUpdateManager.RemoveBeforeUpdating.EntireBINFolder:
			{
				bool flag = true;
				if (isLegacySetup(driveRootPath))
				{
					flag = RemoveAppFiles(driveRootPath, true);
				}
				flag = (flag && RemoveAppFiles(driveRootPath, false));
				return flag;
			}
			case AppUpdateManager.RemoveBeforeUpdating.FormatDrive:
			{
				string driveNameFromDriveRootPath = GetDriveNameFromDriveRootPath(driveRootPath);
				if (string.IsNullOrWhiteSpace(driveNameFromDriveRootPath))
				{
					return false;
				}
				DriveInfo driveInfo = new DriveInfo(driveNameFromDriveRootPath);
				bool flag2 = false;
				string text = (driveRootPath + FolderOnDriveToSetHiddenAfterUpdate + @"\config.txt").Replace(@"\\", @"\");
				bool flag3 = File.Exists(text);
				if (flag3)
				{
					try
					{
						File.Copy(text, Path.Combine(InstallerTmpDir, "config.txt"), true);
					}
					catch (IOException)
					{
						this._log.Log("RemoveFilesBeforeUpdating: Failed to backup config.txt");
						flag3 = false;
					}
				}
				string text2;
				flag2 = DriveFormatter.FormatRemovableDrive(driveInfo, out text2);
				if (!flag2)
				{
					this._log.Log("RemoveFilesBeforeUpdating: Failed to format drive: " + text2);
				}
				if (flag3)
				{
					try
					{
						Directory.CreateDirectory((driveRootPath + FolderOnDriveToSetHiddenAfterUpdate).Replace(@"\\", @"\"));
						File.Copy(Path.Combine(InstallerTmpDir, "config.txt"), text, true);
						File.Delete(Path.Combine(InstallerTmpDir, "config.txt"));
					}
					catch (IOException)
					{
						this._log.Log("RemoveFilesBeforeUpdating: Failed to restore config.txt");
					}
				}
				return flag2;
			}
			case AppUpdateManager.RemoveBeforeUpdating.No:
				return true;
			default:
				throw new NotImplementedException(string.Format("RemoveFilesBeforeUpdating for {0}", removeBeforeUpdating));
			}
		}

		private string GetAppDirPath(string driveRootPath)
		{
			return Path.Combine(driveRootPath, this.BIN_TargetApp_Folder);
		}

		private static void SetDirectoriesFilesHidden(string driveRootPath)
		{
			string path = Path.Combine(driveRootPath, @"\.ElsaTor");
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
			double num = 0.0;
			int num2 = progressStart;
			foreach (FileInfo fileInfo in files)
			{
				string destFileName = Path.Combine(dstDirInfo.FullName, fileInfo.Name);
				fileInfo.CopyTo(destFileName, true);
				num += progressStep;
				num2 = progressStart + (int)(num * (double)(progressEnd - progressStart));
				if (this._updateCaller != null)
				{
					this._updateCaller.Invoke(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
					{
						num2
					});
				}
			}
			if (copySubDirs)
			{
				foreach (DirectoryInfo directoryInfo in directories)
				{
					string path = Path.Combine(dstDirInfo.FullName, directoryInfo.Name);
					num2 = this.CopyFSTree(directoryInfo, new DirectoryInfo(path), num2, progressEnd, progressStep, copySubDirs);
				}
			}
			return num2;
		}

		private bool UpdateAppFilesOnUSBDrive(string srcPath, string destDirPath, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, int progressStart, int progressEnd, IAppUpdateCallingForm updateCaller, bool createShortcut = true)
		{
			string text = Path.Combine(destDirPath, ".ElsaTor");
			string text2 = Path.Combine(text, "EncryptUSB");
			string text3 = Path.Combine(text2, "Windows", "app", "bin");
			if (!Directory.Exists(text))
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(text);
				directoryInfo.Create();
				directoryInfo.Attributes |= FileAttributes.Hidden;
			}
			IOUtils.EnsureDirectoryExists(text2);
			IOUtils.EnsureDirectoryExists(text3);
			DirectoryInfo srcDirInfo = new DirectoryInfo(Path.Combine(srcPath, "payload"));
			DirectoryInfo dstDirInfo = new DirectoryInfo(text);
			double num = (double)srcDirInfo.GetFiles("*", SearchOption.AllDirectories).Length;
			double progressStep = (num > 0.0) ? (1.0 / num) : 1.0;
			this.CopyFSTree(srcDirInfo, dstDirInfo, progressStart, progressEnd, progressStep, true);
			string text4 = U2C_Launcher_exe_fileName;
			File.Copy(Path.Combine(srcPath, text4), Path.Combine(destDirPath, text4));
			try
			{
				string[] array = new string[]
				{
					"license.dat",
					"EncryptUSB_UserSettings.config.xml"
				};
				string path = text2;
				foreach (string text5 in array)
				{
					string text6 = Path.Combine(path, text5);
					if (File.Exists(text6))
					{
						File.Move(text6, Path.Combine(text3, text5));
					}
				}
			}
			catch (Exception ex)
			{
				this._log.Log(string.Format("Failed restoring files from legacy setup. {0}", ex));
				return false;
			}
			string path2 = Path.Combine(destDirPath, U2C_Launcher_exe_fileName);
			string name = new DriveInfo(destDirPath).Name;
			if (createShortcut)
			{
				string path3 = (name + "EncryptUSB.lnk").Replace(@"\\", @"\");
				if (File.Exists(path3))
				{
					File.Delete(path3);
				}
				if (!AppUpdateManager.InitLauncherApp(name, path2))
				{
					AppUpdateManager.CreateLinkToAppExecutable(name, path2);
				}
			}
			return true;
		}

		private static bool InitLauncherApp(string linkDirPath, string appExecutablePath)
		{
			string directoryName = Path.GetDirectoryName(appExecutablePath);
			string text = Path.Combine(linkDirPath, "EncryptUSB.exe");
			if (File.Exists(text))
			{
				return true;
			}
			string text2 = Path.Combine(directoryName, "BeldaRel.Launcher.oneFile.exe");
			if (!File.Exists(text2))
			{
				return false;
			}
			File.Copy(text2, text, true);
			return true;
		}

		private static bool RemoveInstallationFile(string installationFilePath)
		{
			string path = installationFilePath;
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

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

		private static bool CreateLinkToAppExecutable(string linkDirPath, string appExecutablePath)
		{
			try
			{
				Path.GetFileName(appExecutablePath);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(appExecutablePath);
				string pathToShortcutFile = (linkDirPath + string.Format("\\{0}.lnk", fileNameWithoutExtension)).Replace(@"\\", @"\");
				string directoryName = Path.GetDirectoryName(appExecutablePath);
				Path.Combine(directoryName, "icon.ico");
				WshShellClass shell = new WshShellClass();
				IWshShortcut wshShortcut = shell.CreateShortcut(pathToShortcutFile) as IWshShortcut;
				wshShortcut.Arguments = "";
				wshShortcut.TargetPath = appExecutablePath;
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

		public bool RemoveInstallerTmpFolder()
		{
			this.WriteLog("Removing installation files...", new object[0]);
			return AppUpdateManager.RemoveDirectory_RetryAfterSleep(_installerTmpDir, this._log);
		}

		private bool RunAppUpdateInternal(out AppUpdateManager.AppUpdateResult result)
		{
			lock (this.installationLockObject)
			{
				bool result2;
				try
				{
					if (this._updateCaller != null)
					{
						this.TryInvokeUpdateCaller(new AppUpdateStarted(this._updateCaller.AppUpdateStarted), new object[0]);
						this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), new object[]
						{
							"Initilysing installation..."
						});
					}
					if (this._availableVersionInfo == null)
					{
						EncryptUSB_VersionInfo encryptUSB_VersionInfo;
						bool flag = this.CheckAvailableAppVersion(out encryptUSB_VersionInfo);
						this._availableVersionInfo = encryptUSB_VersionInfo;
						if (this._skipVersionCheckDuringUpdateCall)
						{
							if (this._availableVersionInfo == null)
							{
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
									{
										Resource.CouldNotDownloadInstallationDisplayText
									});
								}
								else if (this._appTrayNotifier != null)
								{
									this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false, null);
								}
								result = AppUpdateManager.AppUpdateResult.CouldNotDownloadAvailableVersionInfo;
								result2 = false;
								return result2;
							}
						}
						else if (!flag)
						{
							if (this._updateCaller != null)
							{
								this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
								{
									Resource.YourVersionIsCurrentDisplayText
								});
							}
							else if (this._appTrayNotifier != null)
							{
								this._appTrayNotifier.ShowGeneralNotification(Resource.YourVersionIsCurrentDisplayText, false, null);
							}
							result = AppUpdateManager.AppUpdateResult.Ok;
							result2 = true;
							return result2;
						}
					}
					if (string.IsNullOrWhiteSpace(this._driveRootPath))
					{
						if (this._updateCaller != null)
						{
							this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
							{
								Resource.CouldNotUpdateDisplayTextDueException
							});
						}
						else if (this._appTrayNotifier != null)
						{
							this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayTextDueException, false, null);
						}
						result = AppUpdateManager.AppUpdateResult.InternalError;
						result2 = false;
					}
					else
					{
						if (this._updateCaller != null)
						{
							this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
							{
								5
							});
							this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), new object[]
							{
								"Downloading installation files..."
							});
						}
						if (this._log != null)
						{
							this._log.Log(string.Format("RunAppUpdate: ready to download, getting pathes (folder for installation file: {0}, availableVersion: {1}/{2}/{3}/{4}, installation: {5}", new object[]
							{
								_installerTmpDir,
								this._availableVersionInfo.CurrentVersion,
								this._availableVersionInfo.InstallationFileName,
								this._availableVersionInfo.InstallationDotNetInstallExcludedFileName,
								this._availableVersionInfo.FullInstallationFileName,
								this._installationType
							}));
						}
						string installationFileNameForInstallationType = AppUpdateManager.GetInstallationFileNameForInstallationType(this._availableVersionInfo, this._installationType);
						string text = Path.Combine(InstallerTmpDir, installationFileNameForInstallationType);
						if (this._log != null)
						{
							this._log.Log(string.Format("RunAppUpdate: ready to download, arguments: installationFileFolder: {0}, installationFileName: {1}", _installerTmpDir, installationFileNameForInstallationType));
						}
						if (!this.DownloadInstallationVersionFromHTTPToAppFolder(installationFileNameForInstallationType, text, 5, 50))
						{
							this.WriteLog("RunAppUpdate: Failed to download installation version from HTTP to App folder.", new object[0]);
							if (this._updateCaller != null)
							{
								this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
								{
									Resource.CouldNotDownloadInstallationDisplayText
								});
							}
							else if (this._appTrayNotifier != null)
							{
								this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false, null);
							}
							result = AppUpdateManager.AppUpdateResult.CouldNotDownloadAppUpdate;
							result2 = false;
						}
						else
						{
							this.WriteLog("RunAppUpdate: Installation version has been downloaded from HTTP to App folder.", new object[0]);
							if (this._updateCaller != null)
							{
								this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
								{
									50
								});
								this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), new object[]
								{
									"Cleaning previous installation..."
								});
							}
							string text2 = Path.Combine(InstallerTmpDir, "Archive");
							IOUtils.EnsureDirectoryExists(text2);
							if (AppUpdateManager.Unzip(text, text2, 0, 0, null))
							{
								DriveInfo driveInfo = new DriveInfo(this._driveRootPath);
								long directoryFilesTotalSize = IOUtil.GetDirectoryFilesTotalSize(text2, "*", true);
								long availableFreeSpace = driveInfo.AvailableFreeSpace;
								if (availableFreeSpace - directoryFilesTotalSize < 0L)
								{
									this.WriteLog("RunAppUpdate: Failed to unzip files to {0}. Not enough available disk space (needed: {1} bytes, available: {2} bytes).", new object[]
									{
										this._driveRootPath,
										directoryFilesTotalSize,
										availableFreeSpace
									});
									string text3 = string.Format(Resource.NotEnoughAvailableDiskSpaceText, driveInfo.Name, directoryFilesTotalSize, availableFreeSpace);
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
										{
											text3
										});
									}
									else if (this._appTrayNotifier != null)
									{
										this._appTrayNotifier.ShowGeneralNotification(text3, false, null);
									}
									result = AppUpdateManager.AppUpdateResult.CouldNotExtractAppUpdate;
									result2 = false;
									return result2;
								}
							}
							else
							{
								// A broken archive leaves the installed app and the drive as they are.
								this.WriteLog("RunAppUpdate: Failed to unzip {0}.", new object[]
								{
									text
								});
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
									{
										Resource.CouldNotDownloadInstallationDisplayText
									});
								}
								else if (this._appTrayNotifier != null)
								{
									this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false, null);
								}
								result = AppUpdateManager.AppUpdateResult.CouldNotExtractAppUpdate;
								result2 = false;
								return result2;
							}
							this.WriteLog("Removing files before updating...", new object[0]);
							bool flag2 = this.RemoveFilesBeforeUpdating(this._driveRootPath, this._removeBeforeUpdating);
							this.WriteLog("Files have been removed successfully: {0}", new object[]
							{
								flag2
							});
							if (!flag2)
							{
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
									{
										(this._removeBeforeUpdating == AppUpdateManager.RemoveBeforeUpdating.FormatDrive) ? Resource.CouldNotFormatDriveDisplayText : Resource.CouldNotCleanDriveFilesDisplayText
									});
								}
								else if (this._appTrayNotifier != null)
								{
									this._appTrayNotifier.ShowGeneralNotification((this._removeBeforeUpdating == AppUpdateManager.RemoveBeforeUpdating.FormatDrive) ? Resource.CouldNotFormatDriveDisplayText : Resource.CouldNotCleanDriveFilesDisplayText, false, null);
								}
								result = AppUpdateManager.AppUpdateResult.CouldNotCleanAppInstallationFiles;
								result2 = false;
							}
							else
							{
								if (this._updateCaller != null)
								{
									this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
									{
										60
									});
									this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), new object[]
									{
										"Extracting installation files..."
									});
								}
								AppUpdateManager.GetCryptUSBLocalAppDataDirPath();
								this._postInstallerHelper.DoPostUninstall(this._driveRootPath);
								this.WriteLog("Updating app files on USB drive...", new object[0]);
								string text4 = (this._driveRootPath + this.BIN_TargetApp_Folder).Replace(@"\\", @"\");
								text4 = this._driveRootPath;
								IOUtils.EnsureDirectoryExists(text4);
								bool flag3 = this.UpdateAppFilesOnUSBDrive(text2, text4, this._removeBeforeUpdating, 60, 79, this._updateCaller, true);
								this.WriteLog("App files have been updated on USB drive successfully: {0}", new object[]
								{
									flag3
								});
								if (flag3)
								{
									string dirPath = (this._driveRootPath + @"\.ElsaTor").Replace(@"\\", @"\");
									AppUpdateManager.SetDirectoryHidden(dirPath);
								}
								this._postInstallerHelper.DoPostInstall(this._driveRootPath);
								USBListenerManager.Default.StartUSBListener();
								if (!flag3)
								{
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
										{
											Resource.CouldNotUpdateDisplayText
										});
									}
									else if (this._appTrayNotifier != null)
									{
										this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayText, false, null);
									}
									result = AppUpdateManager.AppUpdateResult.CouldNotExtractAppUpdate;
									result2 = false;
								}
								else
								{
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
										{
											98
										});
										this.TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), new object[]
										{
											"Completing installation..."
										});
									}
									bool flag4 = true;
									if (this._actionAfterDriveUpdated != AppUpdateManager.ActionAfterDriveUpdated_.NoAction)
									{
										string[] array = (this._actionAfterDriveUpdated == AppUpdateManager.ActionAfterDriveUpdated_.SilentNetAppUpdate) ? CryptUSBFromDriveHelper.GetU2CFromDriveCommandLineArgsForAction(this._silentNetAppUpdateType) : new string[0];
										this.WriteLog("Starting EncryptUSB from drive and exiting...", new object[0]);
										flag4 = this.StartTargetAppFromDriveAndExit(this._driveRootPath, array);
										this.WriteLog("EncryptUSB has been launched and the installer has been exited successfully: {0}", new object[]
										{
											flag4
										});
									}
									if (this._updateCaller != null)
									{
										this.TryInvokeUpdateCaller(new AppUpdateProgress(this._updateCaller.AppUpdateProgress), new object[]
										{
											100
										});
										this.TryInvokeUpdateCaller(new AppUpdateCompleted(this._updateCaller.AppUpdateCompleted), new object[0]);
									}
									if (!flag4)
									{
										result = AppUpdateManager.AppUpdateResult.CouldNotRunLauncherToCompleteUpdate;
										result2 = false;
									}
									else
									{
										result = AppUpdateManager.AppUpdateResult.Ok;
										result2 = true;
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
						this.TryInvokeUpdateCaller(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
						{
							Resource.CouldNotUpdateDisplayTextDueException
						});
					}
					else if (this._appTrayNotifier != null)
					{
						this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayTextDueException, false, null);
					}
					throw ex;
				}
				return result2;
			}
		}

		private static string GetCryptUSBLocalAppDataDirPath()
		{
			string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).TrimEnd(new char[]
			{
				'\\'
			}), ".ElsaTor\\EncryptUSB");
			IOUtils.EnsureDirectoryExists(text);
			return text;
		}

		private void WriteLog(string msg, params object[] args)
		{
			if (this._log != null)
			{
				this._log.Log(string.Format(msg, args));
			}
		}

		public bool StartTargetAppFromDriveAndExit(string driveRootPath, string[] u2cFromDriveCommandLineArgs)
		{
			string path = (driveRootPath + this.BIN_TargetApp_Folder + "\\" + U2C_Launcher_exe_fileName).Replace(@"\\", @"\");
			this._driveRootPath = driveRootPath;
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
					this._updateCaller.Invoke(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
					{
						Resource.CouldNotRunDisplayText
					});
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
			if (!CryptUSBFromDriveHelper.StartApp(path, args, true))
			{
				return false;
			}
			appExitFunctionality.AppExit();
			return true;
		}

		public void CallCheckUpdateAndNotifyIfAvailableAsync(string driveRootPath, IAppUpdateCheckingForm caller)
		{
			this._driveRootPath = driveRootPath;
			this._skipVersionCheckDuringUpdateCall = false;
			this._updateCheckCaller = caller;
			ThreadManager.Instance.CreateAndStartThread(new Action(this.CheckIfAppNewerVersionAvailableAndNotifyIfAvailable), caller.LanguageCultureInfo);
		}

		public void CallCheckUpdateAndNotifyResultAsync(string driveRootPath, IAppUpdateCheckingForm caller)
		{
			this._driveRootPath = driveRootPath;
			this._skipVersionCheckDuringUpdateCall = false;
			this._updateCheckCaller = caller;
			ThreadManager.Instance.CreateAndStartThread(new Action(this.CheckIfAppNewerVersionAvailableAndNotifyResult), caller.LanguageCultureInfo);
		}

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
			return Path.Combine(driveRootPath, this.BIN_TargetApp_Folder + Path.DirectorySeparatorChar.ToString(), ExternalLauncherExeName);
		}

		protected static string GetExternalLauncherDstFolder()
		{
			return (Path.GetTempPath() + Path.DirectorySeparatorChar).Replace(@"\\", @"\");
		}

		protected static string GetExternalLauncherDstPath()
		{
			return Path.Combine(AppUpdateManager.GetExternalLauncherDstFolder(), "EncryptUSB-Installer.exe");
		}

		public void CallUpdateExternalLauncher(ExternalLauncherCore.Parameters parameters, IAppUpdateCallingForm caller)
		{
			try
			{
				this._driveRootPath = parameters.DriveLetter.ToString() + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString();
				this._updateCaller = caller;
				this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: begin with drive: {0}", new object[]
				{
					this._driveRootPath
				});
				if (this._updateCaller != null)
				{
					this._updateCaller.Invoke(new AppUpdateStatusMessageUpdate(this._updateCaller.AppUpdateStatusMessage), new object[]
					{
						"Initializing..."
					});
				}
				string externalLauncherDstFolder = AppUpdateManager.GetExternalLauncherDstFolder();
				string externalLauncherDstPath = AppUpdateManager.GetExternalLauncherDstPath();
				string externalLauncherSrcPath = this.GetExternalLauncherSrcPath(this._driveRootPath);
				bool flag = AppUpdateManager.XCopy(externalLauncherSrcPath, externalLauncherDstFolder, true);
				this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: xcopy from {0} to {1} success: {2}", new object[]
				{
					externalLauncherSrcPath,
					externalLauncherDstFolder,
					flag
				});
				if (!flag)
				{
					if (this._updateCaller != null)
					{
						this._updateCaller.Invoke(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
						{
							Resource.CouldNotUpdateDisplayText
						});
					}
					else if (this._appTrayNotifier != null)
					{
						this._appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayText, false, null);
					}
				}
				else
				{
					string[] array = parameters.ToArgs();
					bool flag2 = AppUpdateManager.StartExternalAppAndExit(externalLauncherDstPath, array, this._appExitFunctionality);
					this._log.Log("AppUpdateManager.CallUpdateExternalLauncher: run {0} process with {1} args:  success: {2}", new object[]
					{
						externalLauncherDstPath,
						string.Join(" ", array),
						flag2
					});
					if (!flag2)
					{
						if (this._updateCaller != null)
						{
							this._updateCaller.Invoke(new AppUpdateNotCompleted(this._updateCaller.AppUpdateNotCompleted), new object[]
							{
								Resource.CouldNotRunDisplayText
							});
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
