using System;
using System.Windows.Forms;
using BeldaRel.Core.Logging;
using Console = System.Console;

namespace CryptUSB.Distribution {
  public interface IAppUpdateManager {
    void CallCheckUpdateAndNotifyIfAvailableAsync(string driveRootPath, IAppUpdateCheckingForm caller);
    void CallCheckUpdateAndNotifyResultAsync(String driveRootPath, IAppUpdateCheckingForm caller);

    /// <summary>
    /// The three mode arguments are enums nested in AppUpdateManager, so this interface depends on
    /// that class.
    /// </summary>
    void CallUpdateAsync(String driveRootPath, Boolean skipVersionCheck, AppUpdateManager.InstallationType installationType, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, AppUpdateManager.SilentNetAppUpdateType silentNetAppUpdateType, IAppUpdateCallingForm caller);

    // Returns true if target app was started -- if true, caller should shutdown.
    Boolean StartTargetAppFromDriveAndExit(String driveRootPath, String[] u2cFromDriveCommandLineArgs);
    Version GetThisAppVersion();
    void CallUpdateExternalLauncher(ExternalLauncherCore.Parameters parameters, IAppUpdateCallingForm caller);
  }

  /// <summary>
  /// No values are assigned: Run is 0, AppUpdate 1, DriveReset 2, and reordering changes them.
  /// </summary>
  public enum InstallerLaunchingAction {
    Run,
    AppUpdate,
    DriveReset
  }

  /// <summary>Callback prototype for notification of completion of check-for-update operation.</summary>
  /// <param name="updateAvailable">true if update available, false otherwise.</param>
  public delegate void UpdateCheckCompleted(Boolean updateAvailable);

  /// <summary>
  /// Parameterless counterpart to UpdateCheckCompleted, matching
  /// IAppUpdateCheckingForm.UpdateCheckStarted.
  /// </summary>
  public delegate void UpdateCheckStarted();
}
