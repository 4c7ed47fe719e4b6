/*
 * Application states numbered in order from Terminated (0) to DecryptedClearMode (11), so an unset
 * value reads as Terminated.
 */
namespace BeldaRel.Core {
  public enum CryptUSBAppState {

    Terminated = 0,
    DriveNotConnected,
    DriveConnected,
    AppProcessing,
    AppProcessingComplete,
    AppProcessingFailed,
    FileEncryptionInProgress,
    FileEncryptionComplete,
    FileEncryptionFailed,
    FileEncryptionPaused,
    EncryptedSecureMode,
    DecryptedClearMode

  }

}
