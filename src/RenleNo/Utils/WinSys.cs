/*
 * Implements Sys on Windows, with file and folder access built on System.IO plus three native
 * calls for relative paths, window message ids and volume information. GetFolders and GetFiles
 * turn a folder's contents into FileEntryDetails. They skip any path of 260 characters or more and
 * record it in the static TooLongFiles list, which every instance shares. The other members are
 * thin wrappers for reading, saving, deleting and probing files and for building paths under
 * roaming application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using RenleNo.Models;
using RenleNo.Utils.Logging;

namespace RenleNo.Utils
{
	public class WinSys : Sys
	{
		public const string APP_EXE_NAME = "USB-to-Cloud";
		public const string APP_INI_SETTINGS_NODE = "U2C";
		public const string APP_FOLDER_IN_ROAMING = "USB-to-Cloud";
		public const string APP_ID = "{BC9382DF-9896-46D5-B1C5-750F2B64556C}";

		/// <summary>
		/// Shared by all instances; each path is added at most once, checked with a linear Contains
		/// scan.
		/// </summary>
		public static List<string> TooLongFiles = new List<string>();

		[DllImport("shlwapi.dll", SetLastError = true)]
		private static extern int PathRelativePathTo(StringBuilder pszPath,
													  string pszFrom, int dwAttrFrom,
													  string pszTo, int dwAttrTo);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint RegisterWindowMessage(string lpString);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern bool GetVolumeInformation(
			string Volume,
			StringBuilder VolumeName,
			uint VolumeNameSize,
			out uint SerialNumber,
			out uint SerialNumberLength,
			out uint flags,
			StringBuilder fs,
			uint fs_size);

		protected ILog Log { get { return LogManager.Logger; } }

		public bool Exists(string fileName)
		{
			return File.Exists(fileName);
		}

		public IEnumerable<FileEntryDetails> GetFolders(string path, string onCloudRootFolder)
		{
			try
			{
				// Folder paths of 260 characters or more are recorded and yield no entries.
				if (path.Length < 260)
				{
					var rootDir = new DirectoryInfo(path);
					var directories = rootDir.GetDirectories();
					var dirs = new List<FileEntryDetails>();
					foreach (DirectoryInfo folder in directories)
					{
						//skip Hidden system and temporary directories AKA don't include $RECYCLE.BIN in encrypted data backup
						if (folder.Attributes.HasFlag(FileAttributes.Hidden)
							|| folder.Attributes.HasFlag(FileAttributes.System)
							|| folder.Attributes.HasFlag(FileAttributes.Temporary))
							continue;

						// A failure to build one entry is logged, and only that folder is dropped.
						try
						{
                            var dir = new FileEntryDetails(folder, onCloudRootFolder);
							dirs.Add(dir); 
						}
						catch (Exception exception)
						{
							Log.Log("WinSys.GetFolders failed to create FileEntryDetails entry from DirectoryInfo for {0} root dir", path);
							Log.Log(exception);
						}
					}
					return dirs;
				}
				else
				{
					if (!TooLongFiles.Contains(path))
					{
						TooLongFiles.Add(path);
					}
					Log.Log("Files in folder {0} will be skipped because the path is too long", path);
					return Enumerable.Empty<FileEntryDetails>();
				}
			}
			catch (System.Security.SecurityException)
			{
				// Security and access errors while listing give an empty result; other exceptions,
				// such as a missing folder, reach the caller.
				return Enumerable.Empty<FileEntryDetails>();
			}
			catch (UnauthorizedAccessException)
			{
				return Enumerable.Empty<FileEntryDetails>();
			}
		}

		public IEnumerable<FileEntryDetails> GetFiles(string path, string onCloudRootFolder)
		{
			var files = new List<FileEntryDetails>();

			// Unlike GetFolders, errors from listing the folder itself are not caught here and
			// reach the caller; only per-file failures are logged and skipped.
			if (path.Length < 260)
			{
				var dirInfo = new DirectoryInfo(path);
				var files2 = dirInfo.GetFiles();

				foreach (FileInfo fileInfo in files2)
				{
					var fileName = string.Empty;
					try
					{
						fileName = fileInfo.Name;
						// A short enough folder can still hold a file whose full name is too long,
						// so each file is checked again.
						if (fileInfo.FullName.Length < 260)
						{
							var entry = new FileEntryDetails(fileInfo, onCloudRootFolder);
							files.Add(entry);  
						}
						else
						{
							if (!TooLongFiles.Contains(fileInfo.FullName))
							{
								TooLongFiles.Add(fileInfo.FullName);
							}
							Log.Log("File {0} will be skipped because its full filename lenght is {1} and it must not exceed 260 cars", fileInfo.FullName, fileInfo.FullName.Length);
						}
                        
					}
					catch (Exception exception)
					{
						Log.Log("Failed to get {0} file info in {1} folder", fileName, path);
						Log.Log(exception);
					}
				}
			}
			else
			{
				if (!TooLongFiles.Contains(path))
				{
					TooLongFiles.Add(path);
				}
				Log.Log("Files in folder {0} can't be sinced because the path is too long.", path);
			}


			return files;
		}

		public string GetRelativePath(string fromPath, string toPath)
		{
			// Both paths must exist, because GetPathAttribute throws FileNotFoundException
			// otherwise; the attributes tell the native call whether each end is a folder or a
			// file.
			int fromAttr = GetPathAttribute(fromPath);
			int toAttr = GetPathAttribute(toPath);

			var path = new StringBuilder(260);
			// The native call returns 0 when no relative path exists, for example between
			// different drives.
			if (PathRelativePathTo(path,
															  fromPath, fromAttr,
															  toPath, toAttr) == 0)
			{
				throw new ArgumentException("Paths must have a common prefix");
			}
			string result = path.ToString();
			// From folder C:\a to C:\a\b.txt the native result is .\b.txt, returned as b.txt;
			// results starting with ..\ are kept as they are.
			if (result.StartsWith(@".\"))
				result = result.Substring(2);

			return result;
		}

		public string GetFullPath(string fileName)
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_FOLDER_IN_ROAMING), fileName);
		}

		public string GetAppPath()
		{
			return Environment.GetCommandLineArgs()[0];
		}

		public Stream LoadFile(string fileName)
		{
			return File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Any failure returns 0, so a 0 result cannot tell an empty file from a missing or
		/// unreadable one.
		/// </summary>
		public long TryGetFileSize(string fileName)
		{
			try
			{
				using (var stream = File.OpenRead(fileName))
				{
					var length = stream.Length;
					stream.Close();
					return length;
				}
			}
			catch (Exception exception)
			{
				exception.ToString();
				return 0;
			}
		}

		public string LoadFileContents(string fileName)
		{
			return File.ReadAllText(fileName);
		}

		public void SaveFile(string fileName, Stream stream)
		{
			// IO and access errors from the delete are ignored; FileMode.Create then truncates any
			// file that survived it.
			DeleteFile(fileName);

			using (var file = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				var buffer = new byte[32 * 1024];

				// The source is rewound, so it must be seekable, and it is copied in full in 32 KB
				// blocks until Read returns 0.
				stream.Seek(0, SeekOrigin.Begin);
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					file.Write(buffer, 0, read);
				}

				file.Flush();
				file.Close();
			}
		}

		public void MakeFileHidden(string fileName)
		{
			File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.Hidden);
		}

		/// <summary>
		/// Source: http://stackoverflow.com/questions/876473/is-there-a-way-to-check-if-a-file-is-in-use
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		private static bool IsFileLocked(Exception exception)
		{
			// HRESULTs that wrap Win32 errors carry the error code in their low 16 bits, which the
			// mask keeps for comparison with the two violation codes.
			int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
			return errorCode == ERROR_SHARING_VIOLATION || errorCode == ERROR_LOCK_VIOLATION;
		}

		/// <summary>
		/// True when an exclusive open succeeds or, with readOnlyAccess, when a shared read-only
		/// open succeeds after it. A missing file gives false, since FileNotFoundException is an
		/// IOException; access-denied errors are not caught.
		/// </summary>
		public bool IsFileReady(string fileName, bool readOnlyAccess = false)
		{
			try
			{
				// If the file can be opened for exclusive access it means that the file
				// is no longer locked by another process.
				using (var inputStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					if (inputStream != null)
						inputStream.Close();
					return true;
				}
			}
			catch (IOException exception) //https://support.microsoft.com/en-us/kb/316609
			{
				exception.ToString();
				if (readOnlyAccess)
				{
					try
					{
						using (File.OpenRead(fileName))
						{
							return true;
						}
					}
					catch (IOException)
					{
						//NOP
					}
				}
				return false;
			}
		}

		public DateTime GetLastWriteUtc(string fileName)
		{
			return File.GetLastWriteTimeUtc(fileName);
		}

		public DateTime GetTime()
		{
			// Local time, while GetLastWriteUtc returns UTC; callers comparing the two must
			// convert one of them.
			return DateTime.Now;
		}

		/// <summary>
		/// http://blogs.msdn.com/b/oldnewthing/archive/2003/09/24/55123.aspx
		/// https://support.microsoft.com/de-de/kb/78713
		/// </summary>
		/// <returns>Message id that can be used to sendmessage to specific window</returns>
		public uint GetApplicationMessageId(string driveRootPath = null)
		{
			// RegisterWindowMessage returns the same id system-wide for the same string, so copies
			// using equal strings share a message; appending the drive root gives one id per
			// drive.
			string appId = APP_ID; //Same appId must be used on windows platform to identify specific copy of the application
			if (driveRootPath != null)
			{
                //When there are more instances running on the same drive which is proble, but let it be
                appId += driveRootPath;
			}

			return RegisterWindowMessage(appId);
		}

		public bool ShouldExclude(string fileName)
		{
			fileName = fileName ?? "";
			// A name is excluded when the lowercased text from Left(6) ends in \bin, or when the
			// whole name ends with a fixed executable name, compared case-insensitively.
			return fileName.Left(6).ToLowerInvariant().EndsWith(@"\bin")
				|| fileName.ToLowerInvariant().EndsWith("securecloudsync.exe");
		}

		public void EnsurePath(string path)
		{
			Directory.CreateDirectory(path);
		}

		public string GetDriveDetails(string drive)
		{
			var volumeNameBuilder = new StringBuilder(256);
			var fileSystemNameBuilder = new StringBuilder(256);

			uint serialNumber;
			uint maxComponentLength;
			uint fileSystemFlags;

			bool ok = GetVolumeInformation(drive, volumeNameBuilder, (uint)(volumeNameBuilder.Capacity - 1), out serialNumber, out maxComponentLength, out fileSystemFlags, fileSystemNameBuilder, (uint)(fileSystemNameBuilder.Capacity - 1));

			// If the native call fails, label and type are blank. The label is padded to 30
			// characters on the right, and the type is right-aligned in 30.
			string label = ok ? volumeNameBuilder.ToString() : "";
			string type = ok ? GetDriveType(fileSystemNameBuilder.ToString()) : "";

			return string.Format("{0,-30} ({1}) {2,30}", label, drive, type);
		}

		public void DeleteFile(string fileName)
		{
			try
			{
				// File.Delete does not fail on a missing file; IO and access errors are swallowed
				// so callers such as SaveFile can continue.
				File.Delete(fileName);
			}
			catch (IOException)
			{ }
			catch (UnauthorizedAccessException)
			{
				//NOP, let the it go on
			}
		}

		/// <summary>
		/// Gives the native relative-path call 16 for a directory and 128 for an existing file;
		/// when neither exists it throws.
		/// </summary>
		private static int GetPathAttribute(string path)
		{
			var di = new DirectoryInfo(path);

			// Specified path does not exist.
			if (!di.Exists)
			{
				var fi = new FileInfo(path);
				// Specified path does not exist as either a directory or file.
				if (!fi.Exists)
				{
					throw new FileNotFoundException("Path not found", path);
				}

				return FILE_ATTRIBUTE_NORMAL;
			}

			return FILE_ATTRIBUTE_DIRECTORY;
		}

		private static readonly Dictionary<string, string> DRIVE_TYPES = new Dictionary<string, string>
																		   {
																			   { "CDFS", "CD Drive" },
																			   { "exFAT", "Removable Disk" },
																			   { "NTFS", "Local Disk" }
																		   };

		private static string GetDriveType(string driveType)
		{
			string value;
			// Known file system names map to a description, e.g. NTFS to Local Disk; others, such
			// as FAT32, come back unchanged, and the lookup is case-sensitive.
			return !DRIVE_TYPES.TryGetValue(driveType, out value) ? driveType : value;
		}

		private const int ERROR_SHARING_VIOLATION = 32;
		private const int ERROR_LOCK_VIOLATION = 33;
		private const int FILE_ATTRIBUTE_DIRECTORY = 16;
		private const int FILE_ATTRIBUTE_NORMAL = 128;

		public string GetFileExtension(string fileName)
		{
			return Path.GetExtension(fileName);
		}
	}
}
