/*
 * Defines named integer exit codes: zero means success, and the other values name specific
 * outcomes.
 */
namespace BeldaRel.Core.Diagnostics
{
    public class CryptUSBExitCodes
    {
        public const int ExitCodeSuccess = 0;
        public const int ExitCodeDecryptFilesError = 1;
        public const int ExitCodeCancelPasswordVerification = 2;
        public const int ExitCodeEncryptionUnverified = 3;
    }
}
