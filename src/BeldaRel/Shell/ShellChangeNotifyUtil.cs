/*
 * Sends Windows shell change notifications through SHChangeNotify in shell32, so Explorer
 * refreshes after files, folders, attributes or file associations change. Path-based events go
 * through ShellChangeNotify, which copies each path into unmanaged wide-character memory with
 * ManagedStringToUnmanagedHelper and passes it with SHCNF_PATHW. The association, all-events and
 * image events call SHChangeNotify directly without paths. The helper's unmanaged memory is
 * released only by its finalizer, when the garbage collector reclaims the helper.
 */
namespace BeldaRel.Shell
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    public class ShellChangeNotifyUtil
    {
        /// <summary>
        /// Event identifiers passed to SHChangeNotify. The values are those of the Windows SHCNE
        /// constants, and SHCNE_ALLEVENTS sets every event bit.
        /// </summary>
        [Flags]
        private enum SHCNE
        {
            SHCNE_ALLEVENTS = 0x7fffffff,
            SHCNE_ASSOCCHANGED = 0x8000000,
            SHCNE_ATTRIBUTES = 0x800,
            SHCNE_CREATE = 2,
            SHCNE_DELETE = 4,
            SHCNE_DRIVEADD = 0x100,
            SHCNE_DRIVEADDGUI = 0x10000,
            SHCNE_DRIVEREMOVED = 0x80,
            SHCNE_EXTENDED_EVENT = 0x4000000,
            SHCNE_FREESPACE = 0x400000,
            SHCNE_MEDIAINSERTED = 0x20,
            SHCNE_MEDIAREMOVED = 0x40,
            SHCNE_MKDIR = 8,
            SHCNE_NETSHARE = 0x200,
            SHCNE_NETUNSHARE = 0x400,
            SHCNE_RENAMEFOLDER = 0x20000,
            SHCNE_RENAMEITEM = 1,
            SHCNE_RMDIR = 0x10,
            SHCNE_SERVERDISCONNECT = 0x4000,
            SHCNE_UPDATEDIR = 0x1000,
            SHCNE_UPDATEIMAGE = 0x8000,
            SHCNE_UPDATEITEM = 0x2000
        }

        /// <summary>
        /// These flags tell SHChangeNotify how to read its two item pointers: as ID lists, ANSI or
        /// wide paths, printer names or DWORDs. With FLUSH the call returns only after the
        /// notification is delivered, while FLUSHNOWAIT flushes it without waiting.
        /// </summary>
        [Flags]
        private enum SHCNF
        {
            SHCNF_DWORD = 3,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x2000,
            SHCNF_IDLIST = 0,
            SHCNF_PATHA = 1,
            SHCNF_PATHW = 5,
            SHCNF_PRINTERA = 2,
            SHCNF_PRINTERW = 6
        }

        /// <summary>
        /// Holds one unmanaged wide-character copy of a string. A null string gives a zero pointer,
        /// which SHChangeNotify takes as an absent item.
        /// </summary>
        private class ManagedStringToUnmanagedHelper
        {
            private readonly IntPtr _ptr;

            public ManagedStringToUnmanagedHelper(string s)
            {
                this._ptr = (s == null) ? IntPtr.Zero : Marshal.StringToHGlobalUni(s);
            }

            public static IntPtr GetIntPtr(ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper helper)
            {
                return helper._ptr;
            }

            /// <summary>
            /// Frees the unmanaged copy when the garbage collector finalizes the helper; no other
            /// code frees it.
            /// </summary>
            ~ManagedStringToUnmanagedHelper()
            {
                if (this._ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this._ptr);
                }
            }
        }

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        private static extern void SHChangeNotify(ShellChangeNotifyUtil.SHCNE eventId, ShellChangeNotifyUtil.SHCNF flags, IntPtr item1, IntPtr item2);
        /// <summary>
        /// Sends eventId with both items read as wide-character paths. path2 matters only for
        /// two-item events such as renames; it defaults to null, which becomes a zero pointer.
        /// </summary>
        private static void ShellChangeNotify(ShellChangeNotifyUtil.SHCNE eventId, string path1, string path2 = null)
        {
            // The helpers are kept alive until the call returns, so their finalizers cannot free
            // the paths while the shell reads them.
            var helper1 = new ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper(path1);
            var helper2 = new ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper(path2);
            ShellChangeNotifyUtil.SHChangeNotify(eventId, ShellChangeNotifyUtil.SHCNF.SHCNF_PATHW, ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper.GetIntPtr(helper1), ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper.GetIntPtr(helper2));
            GC.KeepAlive(helper1);
            GC.KeepAlive(helper2);
        }
        public static void NotifyCreate(string item)
        {
            ShellChangeNotifyUtil.ShellChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_CREATE, item, null);
        }
        public static void NotifyFileDelete(string item)
        {
            ShellChangeNotifyUtil.ShellChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_DELETE, item, null);
        }
        public static void NotifyDirectoryCreate(string item)
        {
            ShellChangeNotifyUtil.ShellChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_MKDIR, item, null);
        }

        public static void NotifyDirectoryDelete(string item)
        {
            ShellChangeNotifyUtil.ShellChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_RMDIR, item, null);
        }
        public static void NotifyUpdateItem(string item)
        {
            ShellChangeNotifyUtil.ShellChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_UPDATEITEM, item, null);
        }

        /// <summary>
        /// Tells the shell that file associations changed, so icons and open commands written to
        /// HKEY_CLASSES_ROOT, for example through RegistryWrapper, are picked up. Both item
        /// pointers are zero.
        /// </summary>
        public static void NotifyASSOCCHANGED()
        {
            ShellChangeNotifyUtil.SHChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_ASSOCCHANGED, ShellChangeNotifyUtil.SHCNF.SHCNF_FLUSHNOWAIT, IntPtr.Zero, IntPtr.Zero);
        }
        public static void NotifyALLEVENTS()
        {
            ShellChangeNotifyUtil.SHChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_ALLEVENTS, ShellChangeNotifyUtil.SHCNF.SHCNF_FLUSHNOWAIT, IntPtr.Zero, IntPtr.Zero);
        }
        public static void NotifyUPDATEIMAGE()
        {
            // Both strings are null, so both items are zero pointers, and SHCNF_DWORD makes the
            // shell read them as numbers rather than paths.
            string firstItem = null;
            string secondItem = null;
            ShellChangeNotifyUtil.SHChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_UPDATEIMAGE, ShellChangeNotifyUtil.SHCNF.SHCNF_DWORD, ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper.GetIntPtr(new ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper(firstItem)), ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper.GetIntPtr(new ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper(secondItem)));
        }

        public static void NotifyATTRIBUTES(string path)
        {
            string secondItem = null;
            var pathHelper = new ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper(path);
            ShellChangeNotifyUtil.SHChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_ATTRIBUTES, ShellChangeNotifyUtil.SHCNF.SHCNF_PATHW, ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper.GetIntPtr(pathHelper), ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper.GetIntPtr(new ShellChangeNotifyUtil.ManagedStringToUnmanagedHelper(secondItem)));
            GC.KeepAlive(pathHelper);
        }

        public static void NotifyUpdateDir(string directoryPath)
        {
            // When directoryPath is not an existing directory, the notification goes to its parent
            // instead. For example, the file path C:\a\b.txt or a folder just deleted at C:\a\b
            // both give C:\a.
            if (!Directory.Exists(directoryPath))
            {
                directoryPath = Path.GetDirectoryName(directoryPath);
            }
            ShellChangeNotifyUtil.ShellChangeNotify(ShellChangeNotifyUtil.SHCNE.SHCNE_UPDATEDIR, directoryPath, null);
        }
    }
}
