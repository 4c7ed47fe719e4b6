/*
 * Holds fixed file names and drive-relative paths for the app's layout on a USB drive. Each path
 * starts with a backslash, so putting a drive letter such as "E:" in front gives a full path.
 */
namespace BeldaRel.Core.IO
{
    public class CryptUSBPaths
    {
        public const string EncryptedFileKeyFilename = "EncryptedFileKey.cxcrypc";
        public const string EncryptedFileExtension = ".elsator";
        public const string ProgID = "{89D8D7D7-B052-41fd-88B3-05028BE39550}";

        public const string LegacyBINDirPathDriveRelative = "\\BIN";
        public const string AppDirPathDriveRelative = "\\.ElsaTor\\EncryptUSB\\Windows\\app\\bin";
        public const string LicenseLocalPathDriveRelative = "\\.ElsaTor\\EncryptUSB\\Windows\\app\\bin\\license.dat";
        public const string VendorAppsRootDirPathDriveRelative = "\\.ElsaTor";
        public const string LauncherFileName = "BeldaRel.Launcher.oneFile.exe";
        public const string ShortcutLinkFileName = "EncryptUSB.lnk";
        public const string ExeFileName = "EncryptUSB.exe";
        public const string UserSettingsConfigFileName = "EncryptUSB_UserSettings.config.xml";
        public const string HelpUrl = "http://www.elsator.com/EncryptUSB/#link_support";

        /// <summary>
        /// Joins the app directory and the exe name into
        /// "\.ElsaTor\EncryptUSB\Windows\app\bin\EncryptUSB.exe", which is still drive-relative.
        /// </summary>
        public static string ExeFilePathDriveRelative
        {
            get { return AppDirPathDriveRelative + "\\" + ExeFileName; }
        }
    }
}
