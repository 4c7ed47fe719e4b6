// Stand-in for the Windows Script Host interop library (IWshRuntimeLibrary), which is a COM type
// library on Windows. It declares the interfaces that src/Delimon/Win32/IO/FileIO.cs puts its
// classes on, and a WshShellClass whose shortcuts are plain text files listing their fields.
namespace IWshRuntimeLibrary
{
    public interface File { }

    public interface IFile { }

    public interface Files { }

    public interface IFileCollection { }

    public interface Folder { }

    public interface IFolder { }

    public interface Drives { }

    public interface IDriveCollection { }

    public interface TextStream { }

    public enum IOMode
    {
        ForReading = 1,
        ForWriting = 2,
        ForAppending = 8
    }

    public enum Tristate
    {
        TristateTrue = -1,
        TristateFalse = 0,
        TristateUseDefault = -2,
        TristateMixed = -2
    }

    public interface IWshShortcut
    {
        string FullName { get; }
        string Arguments { get; set; }
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; private set; }
            public string Arguments { get; set; }
            public string TargetPath { get; set; }
            public int WindowStyle { get; set; }
            public string WorkingDirectory { get; set; }
            public string IconLocation { get; set; }

            /// <summary>
            /// On Windows, Save writes a binary shell link (.lnk) file. This stub instead writes
            /// the five fields as name=value text lines at FullName.
            /// </summary>
            public void Save()
            {
                System.IO.File.WriteAllLines(FullName, new[]
                {
                    "TargetPath=" + TargetPath,
                    "Arguments=" + Arguments,
                    "WorkingDirectory=" + WorkingDirectory,
                    "IconLocation=" + IconLocation,
                    "WindowStyle=" + WindowStyle
                });
            }
        }
    }
}
