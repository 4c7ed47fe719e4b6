using System.IO;
using System.Security.AccessControl;
using RenleNo.Utils;

namespace CryptUSB.Distribution
{
    public class ULA
    {
        public const string DoNotInstallCryptUSBFileRelativePathAndName = @"CryptUSBInstallDeclined.txt";

        /// <summary>
        /// Check if ULA has been declined earlier or not.
        /// Returns true if user declined ULA displayed during the previous CryptUSB installation.
        /// </summary>
        public static bool CheckIfUlaDeclinedEarlier(char driveLetter)
        {
            return IOUtils.CheckIfFileExists(driveLetter + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar + DoNotInstallCryptUSBFileRelativePathAndName);
        }

        /// <summary>
        /// Save a file to indicate that ULA has been declined.
        /// </summary>
        public static bool SaveFileIndicatingUlaDeclined(char driveLetter)
        {
            return IOUtils.CreateEmptyFile(driveLetter + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar + DoNotInstallCryptUSBFileRelativePathAndName, true, true);
        }

        /// <summary>
        /// Remove a file indicating that ULA has been declined during the previous CryptUSB installation.
        /// </summary>
        public static void RemoveFileIndicatingUlaDeclinedIfAny(char driveLetter)
        {
            IOUtils.DeleteFileIfExists(driveLetter + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar + DoNotInstallCryptUSBFileRelativePathAndName);
        }
    }
}
