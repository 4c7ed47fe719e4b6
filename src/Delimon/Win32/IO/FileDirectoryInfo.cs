/*
 * Pairs a path with its Win32 find data and flags that mark a file or a folder.
 */
using System.Windows.Forms;

namespace Delimon.Win32.IO
{
    internal struct FileDirectoryInfo
    {
        public string
            Path;

        public WIN32_FIND_DATAW
            FindData;

        public bool
            IsFile;

        public bool
            IsFolder;
    }
}
