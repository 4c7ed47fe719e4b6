using System.IO;

namespace RenleNo.Models
{
    /// <summary>
    /// A file or folder with the cloud root folder it belongs under.
    /// </summary>
    public class FileEntryDetails
    {
        public FileEntryDetails(DirectoryInfo directory, string onCloudRootFolder)
        {
            Entry = directory;
            OnCloudRootFolder = onCloudRootFolder;
        }

        public FileEntryDetails(FileInfo file, string onCloudRootFolder)
        {
            Entry = file;
            OnCloudRootFolder = onCloudRootFolder;
        }

        public FileSystemInfo Entry { get; private set; }

        public string OnCloudRootFolder { get; private set; }
    }
}
