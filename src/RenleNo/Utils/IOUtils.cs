/*
 * File and drive helpers that turn exceptions into false or empty results, so callers branch on
 * return values. The file helpers reset attributes to Normal before writing or deleting. The drive
 * helpers move between names like E: and root paths like E:\.
 */
using System;
using System.IO;
using System.Linq;
using BeldaRel.IO;

namespace RenleNo.Utils
{
    public static class IOUtils
    {
        public static bool EnsureDirectoryExists(string path)
        {
            return IOUtil.EnsureDirectoryExists(path);
        }

        public static bool CheckIfFileExists(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates an empty file; an existing one is kept unless overwrite is set. Returns true when
        /// the file is there afterwards.
        /// </summary>
        public static bool CreateEmptyFile(string path, bool overwrite, bool hidden)
        {
            try
            {
                // Writes when overwrite is set or no file exists. An existing file kept without
                // overwrite still gets hidden below when asked.
                if (overwrite || !File.Exists(path))
                {
                    if (File.Exists(path))
                    {
                        // Attributes are reset first, since writing over a read-only or hidden
                        // file throws.
                        File.SetAttributes(path, FileAttributes.Normal);
                    }
                    File.WriteAllBytes(path, new byte[0]);
                }
                if (hidden)
                {
                    // Hidden is ORed into the current attributes, so read-only and the other flags
                    // are kept.
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when no file is left at the path afterwards.
        /// </summary>
        public static bool DeleteFileIfExists(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Resetting the attributes lets a read-only file be deleted.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                // Existence is checked again rather than assumed gone, so a file that is still
                // there gives false.
                return !File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The logical drives without the trailing separator, e.g. "E:".
        /// </summary>
        public static string[] GetDriveNames()
        {
            // Environment returns roots like C:\ and E:\; trimming turns them into C: and E:.
            return Environment.GetLogicalDrives()
                .Select(d => d.TrimEnd('\\'))
                .ToArray();
        }

        public static string GetDriveLabel(string driveName)
        {
            try
            {
                var driveInfo = new DriveInfo(driveName);
                // A drive that is not ready, such as an empty card reader, gives an empty label,
                // the same as a drive that cannot be read.
                return driveInfo.IsReady ? driveInfo.VolumeLabel : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// "E:" gives "E:\".
        /// </summary>
        public static string FromDriveNameToDriveRootPath(string driveName)
        {
            // A path that already ends in a backslash, such as E:\, is returned unchanged.
            return driveName.IncludeTrailingBackslash();
        }
    }
}
