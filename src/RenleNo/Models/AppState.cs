/*
 * Numbers each application state explicitly, so integer values stay fixed even if members are
 * reordered or inserted.
 */
namespace RenleNo.Models
{
    public enum AppState
    {
        Terminated = 0,
        DriveNotConnected = 1,
        DriveConnected = 2,
        AppProcessing = 3,
        AppProcessingComplete = 4,
        AppProcessingFailed = 5,
        BackupInProgress = 6,
        BackupComplete = 7,
        BackupFailed = 8,
        BackupPaused = 9,
        LicenseExpired = 10
    }
}
