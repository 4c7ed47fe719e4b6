/*
 * Tests WinSys. Its folder and file listings leave out hidden folders and record overlong paths in
 * the static TooLongFiles list. The file tests cover its exclusion rule and its save, load and
 * size helpers.
 */
using System.IO;
using System.Linq;
using System.Text;
using RenleNo.Utils;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class WinSysTests
    {
        private readonly WinSys _sys = new WinSys();

        [Fact]
        public void FoldersAndFilesSkipHiddenFoldersAndTooLongPaths()
        {
            using (var folder = new TempFolder())
            {
                Directory.CreateDirectory(Path.Combine(folder.Path, "docs"));
                // Mono reports names that start with a dot as hidden.
                Directory.CreateDirectory(Path.Combine(folder.Path, ".hidden"));
                File.WriteAllText(Path.Combine(folder.Path, "a.txt"), "a");
                // The full path is folder + "/" + (260 − folder length) x's + ".txt", so it is
                // always 265 characters. For a 40-character folder that is 40 + 1 + 220 + 4 = 265.
                var tooLong = Path.Combine(folder.Path, new string('x', 260 - folder.Path.Length) + ".txt");
                File.WriteAllText(tooLong, "x");

                // Each listed entry carries the second argument as its OnCloudRootFolder.
                var folders = _sys.GetFolders(folder.Path, "cloud").ToList();
                Assert.Equal(new[] { "docs" }, folders.Select(f => f.Entry.Name));
                Assert.Equal("cloud", folders[0].OnCloudRootFolder);
                Assert.Equal(new[] { "a.txt" }, _sys.GetFiles(folder.Path, "cloud").Select(f => f.Entry.Name));
                // TooLongFiles is static, so it may hold paths from other tests. That is why it is
                // checked with Contains.
                Assert.Contains(tooLong, WinSys.TooLongFiles);

                // A listed folder whose own path is too long gives empty results and is itself
                // recorded.
                var longFolder = folder.Path + "/" + new string('y', 260);
                Assert.Empty(_sys.GetFolders(longFolder, "cloud"));
                Assert.Empty(_sys.GetFiles(longFolder, "cloud"));
                Assert.Contains(longFolder, WinSys.TooLongFiles);
            }
        }

        [Fact]
        public void FileRules()
        {
            Assert.True(_sys.ShouldExclude(@"E:\BIN\app.exe"));
            Assert.True(_sys.ShouldExclude(@"E:\docs\SecureCloudSync.exe"));
            Assert.False(_sys.ShouldExclude(@"E:\docs\a.txt"));
            // A null path is not excluded, and no exception is thrown.
            Assert.False(_sys.ShouldExclude(null));

            using (var folder = new TempFolder())
            {
                var file = Path.Combine(folder.Path, "saved.txt");
                File.WriteAllText(file, "old and longer content");
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("new")))
                {
                    // The loaded content is "new" even though Position is 2. So SaveFile writes
                    // the stream from its start and replaces the longer old content instead of
                    // appending or leaving a tail.
                    stream.Position = 2;
                    _sys.SaveFile(file, stream);
                }
                Assert.Equal("new", _sys.LoadFileContents(file));
                Assert.Equal(3, _sys.TryGetFileSize(file));
                // A missing file gives a size of 0 instead of an exception.
                Assert.Equal(0, _sys.TryGetFileSize(Path.Combine(folder.Path, "missing.txt")));
            }
        }
    }
}
