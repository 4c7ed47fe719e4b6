/*
 * Decides whether a path must be left unencrypted. It first prefix-matches the path against each
 * drive-relative prohibited path placed after the path's own drive letter. Unless hidden checks
 * are turned off, it then looks at the Hidden attribute of the directory or file itself and of its
 * parent directories.
 */
using System;
using System.IO;

namespace BeldaRel.Core
{
    public class EncryptionProhibitedPathHelper
    {
        public static bool IsEncryptionProhibitedPath(string filePath, string[] encryptionProhibitedPaths, bool prohibitHidden = true)
        {
            if (!Path.IsPathRooted(filePath.TrimStart('\\')))
                return false;
            var dotDriveLetter = filePath.Substring(0, 2);
            foreach (var prohibitedPath in encryptionProhibitedPaths)
            {
                // For example, "E:" plus "\BIN" gives "E:\BIN", which matches "E:\BIN\tool.exe"
                // without regard to case.
                var legacyBINDirPath = (dotDriveLetter + prohibitedPath).TrimEnd('\\');
                if (filePath.StartsWith(legacyBINDirPath, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            if (!prohibitHidden)
                return false;
            //check directories
            if (Directory.Exists(filePath))
            {
                DirectoryInfo di = new DirectoryInfo(filePath);
                // A drive root has no parent, so a hidden root is not counted as prohibited.
                if (di.Parent != null && di.Attributes.HasFlag(FileAttributes.Hidden))
                    return true;
            }
            //check files
            if (!File.Exists(filePath))
                return BeldaRel.IO.IOUtil.IsAnyParentDirectoryHidden(filePath);
            var fileInfo = new FileInfo(filePath);
            return fileInfo.Attributes.HasFlag(FileAttributes.Hidden) || BeldaRel.IO.IOUtil.IsAnyParentDirectoryHidden(filePath);
        }
    }
}
