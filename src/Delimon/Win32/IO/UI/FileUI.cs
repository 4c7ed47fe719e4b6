/*
 * Two enums for IO messages: a message kind, and an icon that adds Folder and File choices.
 */
using Delimon.Win32.IO;

using Windows = IWshRuntimeLibrary;

namespace Delimon.Win32.IO.UI
{
    public enum IOMessageIcon
    {
        Folder,
        File,
        Information,
        Question,
        Warning,
        Error
    }

    public enum IOMessageType
    {
        Information,
        Question,
        Warning,
        Error
    }
}
