using System;
using System.Collections.Generic;
using System.IO;

namespace RenleNo.Utils
{
    /// <summary>
    /// Common file system functions abstraction that may simplify testing by abstracting calls to filesystem
    /// </summary>
    public interface Sys
    {
        /// <summary>
        /// Checks if the file with given path exists
        /// </summary>
        /// <param name="fileName">The fully qualified file name to check</param>
        /// <returns>True if file exists, false when it does not</returns>
        bool Exists(string fileName);

        /// <summary>
        /// The IEnumerable return type promises no materialised list, so call ToList before
        /// enumerating more than once or while the folder may change.
        /// </summary>
        IEnumerable<Models.FileEntryDetails> GetFolders(string path, string onCloudRootFolder);

        /// <summary>
        /// Same contract as GetFolders: the sequence may be evaluated lazily, so snapshot it if it
        /// is used repeatedly.
        /// </summary>
        IEnumerable<Models.FileEntryDetails> GetFiles(string path, string onCloudRootFolder);
        /// <summary>
        /// Gets the path to the file to, assuming the /from/ represents the root (i.e.computes relative path)
        /// </summary>
        /// <param name="fromPath">The source path</param>
        /// <param name="toPath">The target path</param>
        /// <returns></returns>
        string GetRelativePath(string fromPath, string toPath);

        /// <summary>
        /// Gets the full (absolute)  of fhe file
        /// </summary>
        /// <param name="fileName">File name to get path for</param>
        /// <returns>Full file path including drive letter and all folders</returns>
        string GetFullPath(string fileName);

        /// <summary>
        /// Get the application executable path
        /// </summary>
        /// <returns>The UsbApp executable path</returns>
        string GetAppPath();

        /// <summary>
        /// /// Returns a <see cref="System.IO.Stream" /> giving access to a file, passed in as a fully qualified path. <br />
        /// </summary>
        /// <param name="fileName">The fully qualified file name to open</param>
        /// <returns>A <see cref="System.IO.Stream" /> for the file</returns>
        /// <exception cref="System.IO.IOException"> Thrown if the file could not be opened read-only.</exception>
        Stream LoadFile(string fileName);

        /// <summary>
        ///     Given the file name, try and determine its length.
        /// </summary>
        /// <param name="fileName">The file name to try and find</param>
        /// <returns>If the file was not found, or otherwise could not be opened, it will return -1. Otherwise it will return the size of the file</returns>
        long TryGetFileSize(string fileName);

        /// <summary>
        /// Unlike TryGetFileSize, no not-found value is declared here, so callers cannot rely on a
        /// sentinel for a missing file.
        /// </summary>
        string LoadFileContents(string fileName);

        /// <summary>
        /// Saves a file given a stream and a path
        /// </summary>
        /// <param name="fileName">The file name to save as</param>
        /// <param name="stream">The stream to save</param>
        /// <returns></returns>
        void SaveFile(string fileName, Stream stream);

        /// <summary>
        /// Mark file as hidden using thr OS
        /// </summary>
        /// <param name="fileName">The file name to make hidden</param>
        /// <returns></returns>
        void MakeFileHidden(string fileName);

        /// <summary>
        /// Check if a file and be written to (i.e. it's not locked)
        /// </summary>
        /// <param name="fileName">The file name to check for locks</param>
        /// <param name="readOnlyAccess">Request for a read-only access; some apps may lock it against writing but allow reading</param>
        /// <returns>True - file is ready to be accessed, false - it's locked and should now be accessed</returns>
        bool IsFileReady(string fileName, bool readOnlyAccess = false);

        /// <summary>
        /// Get the last updated file timestamp (UTC)
        /// </summary>
        /// <param name="fileName">The file name to check</param>
        /// <returns></returns>
        DateTime GetLastWriteUtc(string fileName);

        /// <summary>
        /// Gets current time (native or, possibly, faked by GPS or other means
        /// </summary>
        /// <returns></returns>
        DateTime GetTime();
        /// <summary>
        /// Gets the application window message identifier.
        /// </summary>
        /// <param name="driveRootPath">The drive root path.</param>
        /// <returns>ApplicationMessageId</returns>
        uint GetApplicationMessageId(string driveRootPath = null);

        /// <summary>
        /// Determines if the file may be ignored from being sent
        /// Examples: temp files, thumbnails etc.
        /// </summary>
        /// <param name="fileName">The file name to check</param>
        /// <returns>True if file should not be sent, false if file should be sent to cloud</returns>
        bool ShouldExclude(string fileName);

        /// <summary>
        /// Makes sure a given path exists; if folders missing in the middle exist, they are created
        /// </summary>
        /// <param name="path">Path to ensure exists</param>
        /// <returns></returns>
        void EnsurePath(string path);

        /// <summary>
        /// Gets the details for all other drives
        /// </summary>
        /// <param name="drive">Drive to get details</param>        
        string GetDriveDetails(string drive);

        /// <summary>
        /// Removes a file
        /// </summary>
        /// <param name="fileName">File name to delete</param>
        /// <returns>Nothing</returns>
        void DeleteFile(string fileName);
    }
}
