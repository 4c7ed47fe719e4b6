/*
 * Static file-system helpers for setup: they strip the drive from a path, create a folder chain
 * parent first, detect hidden ancestor folders, copy files, delete folders and sum file sizes. The
 * copy and delete helpers retry on any exception and sleep between attempts, so a briefly locked
 * file does not fail the step at once.
 */
namespace BeldaRel.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class IOUtil
    {
        /// <summary>
        /// Returns everything after the first colon, so E:\data\x gives \data\x. With no colon,
        /// IndexOf gives -1, the start index becomes 0 and the whole path comes back.
        /// </summary>
        public static string GetPathWithoutDrive(string path)
        {
            return path.Substring(path.IndexOf(':') + 1);
        }

        /// <summary>
        /// Walks up from dirPath pushing each missing folder, then pops them so parents are created
        /// before children. For C:\a\b\c with only C:\a present, C:\a\b is created first. Any
        /// exception makes it return false, including the one raised when even the drive root is
        /// missing and Parent becomes null.
        /// </summary>
        public static bool EnsureDirectoryExists(string dirPath)
        {
            try
            {
                Stack<string> stack = new Stack<string>();
                for (DirectoryInfo info = new DirectoryInfo(dirPath); !info.Exists; info = info.Parent)
                {
                    stack.Push(info.FullName);
                }
                while (stack.Count > 0)
                {
                    string path = stack.Pop();
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsAnyParentDirectoryHidden(string path)
        {
            string directoryName = path;
            if (!Directory.Exists(directoryName))
            {
                directoryName = Path.GetDirectoryName(path);
            }
            if (directoryName == null)
            {
                return false;
            }
            DirectoryInfo parent = new DirectoryInfo(directoryName);
            while (parent != null)
            {
                // The starting folder counts too. A drive root is skipped because its FullName
                // equals its DriveInfo name, so a root that reports Hidden does not count.
                if (((parent.Attributes & FileAttributes.Hidden) != 0) && (parent.FullName != new DriveInfo(parent.FullName).Name))
                {
                    return true;
                }
                parent = parent.Parent;
            }
            return false;
        }

        /// <summary>
        /// Tries at most retryCount times and sleeps after every failure, the last one included, so
        /// the defaults wait about 4 s before returning false. A retryCount of 0 or less returns
        /// false without trying.
        /// </summary>
        public static bool CopyFile(string sourceFile, string destFile, bool overwrite, int retryCount = 20, int sleepMS = 200)
        {
            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    File.Copy(sourceFile, destFile, overwrite);
                    return true;
                }
                catch (Exception)
                {
                    Thread.Sleep(sleepMS);
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes recursively, with the same retry and sleep rules as CopyFile.
        /// </summary>
        public static bool DeleteDirectory(string dirPath, int retryCount = 20, int sleepMS = 200)
        {
            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    Directory.Delete(dirPath, true);
                    return true;
                }
                catch (Exception)
                {
                    Thread.Sleep(sleepMS);
                    continue;
                }
            }
            return false;
        }

        public static long GetDirectoryFilesTotalSize(string dirPath, string searchPattern = "*", bool recursive = false)
        {
            long totalSize = 0L;
            // Adds up the byte lengths of the matching files, including those in subfolders when
            // recursive is true. A folder with no matches gives 0.
            FileInfo[] files = new DirectoryInfo(dirPath).GetFiles(searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            for (int i = 0; i < files.Length; i++)
            {
                totalSize += files[i].Length;
            }
            return totalSize;
        }
    }
}
