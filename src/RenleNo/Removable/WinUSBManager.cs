/*
 * Resolves drive letters to the USB devices found by USBDevice, parses vendor, product, revision
 * and serial fields out of device id strings, and watches for device arrival and removal through a
 * native window. GetDeviceFromName and the other lookups run USBDevice.GetDevices and each
 * device's GetDiskNames_andFillDiskDeviceId, so a lookup fills DiskDeviceId before
 * GetDeviceParameters reads it. The nested DriverWindow receives WM_DEVICECHANGE, clears the
 * USBDevice caches on arrival and removal, and exposes its events through the manager's own.
 * SetDeviceId makes the window open the device's drive directory and register a handle
 * notification on it. On a removal query the window raises DeviceRemoving and then blocks until
 * DeviceRemovingEventHandle is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenleNo.Utils;

namespace RenleNo.Removable
{
    /// <summary>
    /// The Windows implementation of USBManager; Dispose releases the window, its device
    /// notification and the event handle.
    /// </summary>
    public class WinUSBManager : USBManager, IDisposable
    {
        /// <summary>
        /// Prefix and fixed value length of the vendor id field inside a device id; the PID and REV
        /// pairs below follow the same scheme.
        /// </summary>
        protected const string vidParameterName = "VID_";
        protected const int vidParameterValueLength = 4;
        protected const string pidParameterName = "PID_";
        protected const int pidParameterValueLength = 4;
        protected const string revParameterName = "REV_";
        protected const int revParameterValueLength = 4;

        /// <summary>
        /// Window created in the constructor; it owns the notification registration and raises the
        /// device events.
        /// </summary>
        private readonly DriverWindow driver;

        /// <summary>
        /// These three events forward subscriptions to the window's events, so handlers run while
        /// the window is processing the device-change message.
        /// </summary>
        public event EventHandler DeviceAdded
        {
            add { driver.DeviceAdded += value; }
            remove { driver.DeviceAdded -= value; }
        }

        public event EventHandler DeviceRemoving
        {
            add { driver.DeviceRemoving += value; }
            remove { driver.DeviceRemoving -= value; }
        }

        public event EventHandler DeviceRemoved
        {
            add { driver.DeviceRemoved += value; }
            remove { driver.DeviceRemoved -= value; }
        }

        /// <summary>
        /// Starts unsignaled; the window waits on it during a removal query.
        /// </summary>
        private readonly AutoResetEvent _deviceRemovingEventHandle = new AutoResetEvent(false);

        public WinUSBManager(ILog logger)
        {
            this.driver = new DriverWindow(this);
            this.Logger = logger;
        }

        public ILog Logger { get; set; }

        /// <summary>
        /// Returns the DeviceID of the first device that owns a drive named deviceName, or null
        /// when none does or when the name is blank.
        /// </summary>
        public string GetDeviceIdFromName(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return null;
            }

            // ToList runs the whole query, so every device's disk names are resolved, and its
            // DiskDeviceId filled, before the first match is taken.
            return USBDevice.GetDevices(Logger)
                .SelectMany(device => device.GetDiskNames_andFillDiskDeviceId(), (device, name) => new { device, name })
                .Where(a => CompareDrives(deviceName, a.name)).Select(a => a.device.DeviceID).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetDeviceIdFromName, but it returns the USBDevice, whose DiskDeviceId the
        /// lookup has just filled.
        /// </summary>
        protected USBDevice GetDeviceFromName(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return null;
            }

            return USBDevice.GetDevices(Logger)
                .SelectMany(device => device.GetDiskNames_andFillDiskDeviceId(), (device, name) => new { device, name })
                .Where(a => CompareDrives(deviceName, a.name)).Select(a => a.device).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Reverse lookup: returns the first non-empty drive name of a device whose DeviceID equals
        /// deviceId ignoring case, or null if there is none.
        /// </summary>
        public string GetDeviceNameFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            return USBDevice.GetDevices(Logger).Where(device => string.Compare(deviceId, device.DeviceID, true, CultureInfo.InvariantCulture) == 0)
                .SelectMany(device => device.GetDiskNames_andFillDiskDeviceId(), (device, name) => new { device, name })
                .Where(a => !string.IsNullOrEmpty(a.name)).Select(a => a.name).ToList().FirstOrDefault();
        }

        public string GetDeviceVidFromDeviceId(string deviceId)
        {
            return GetDeviceParamValueFromDeviceId(deviceId, vidParameterName, vidParameterValueLength);
        }

        public string GetDevicePidFromDeviceId(string deviceId)
        {
            return GetDeviceParamValueFromDeviceId(deviceId, pidParameterName, pidParameterValueLength);
        }

        /// <summary>
        /// Returns null for a blank id. It returns an empty string when the parameter is missing or
        /// fewer than parameterLength characters follow it, and otherwise exactly parameterLength
        /// characters after the parameter. Example: in "USB\VID_1234&amp;PID_5678", "VID_" starts
        /// at index 4, the value starts at 8, and the result is "1234".
        /// </summary>
        protected string GetDeviceParamValueFromDeviceId(string deviceId, string parameterName, int parameterLength)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            int nCharPos = deviceId.IndexOf(parameterName, StringComparison.OrdinalIgnoreCase);
            if (nCharPos == -1)
            {
                return "";
            }

            nCharPos += parameterName.Length;
            if ((deviceId.Length - nCharPos) < parameterLength)
            {
                return "";
            }

            return deviceId.Substring(nCharPos, parameterLength);
        }

        /// <summary>
        /// Returns the text between "VEN_" and the next '&amp;', or null when either is missing, so
        /// callers can fall back with ??. Example:
        /// "SCSI\DISK&amp;VEN_ABC&amp;PROD_XYZ&amp;REV_1.00" gives "ABC".
        /// </summary>
        public string GetDeviceManufacturerFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            int nVenStartCharPos = deviceId.IndexOf("VEN_", StringComparison.OrdinalIgnoreCase);
            if (nVenStartCharPos == -1)
            {
                return null;
            }

            int nVenEndCharPos = deviceId.IndexOf("&", nVenStartCharPos, StringComparison.OrdinalIgnoreCase);
            if (nVenEndCharPos == -1)
            {
                return null;
            }

            return deviceId.Substring(nVenStartCharPos + "VEN_".Length, nVenEndCharPos - (nVenStartCharPos + "VEN_".Length));
        }

        /// <summary>
        /// Same scheme using "PROD_"; the example above gives "XYZ".
        /// </summary>
        public string GetDeviceModelFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            int nProdStartCharPos = deviceId.IndexOf("PROD_", StringComparison.OrdinalIgnoreCase);
            if (nProdStartCharPos == -1)
            {
                return null;
            }

            int nProdEndCharPos = deviceId.IndexOf("&", nProdStartCharPos, StringComparison.OrdinalIgnoreCase);
            if (nProdEndCharPos == -1)
            {
                return null;
            }

            return deviceId.Substring(nProdStartCharPos + "PROD_".Length, nProdEndCharPos - (nProdStartCharPos + "PROD_".Length));
        }

        /// <summary>
        /// Returns the fixed four characters after "REV_", or null when the marker is missing or
        /// the id is too short; the example above gives "1.00".
        /// </summary>
        public string GetDeviceRevisionFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            int nRevStartCharPos = deviceId.IndexOf(revParameterName, StringComparison.OrdinalIgnoreCase);
            if (nRevStartCharPos == -1)
            {
                return null;
            }

            if (deviceId.Length < nRevStartCharPos + revParameterName.Length + revParameterValueLength)
            {
                return null;
            }

            return deviceId.Substring(nRevStartCharPos + revParameterName.Length, revParameterValueLength);
        }

        public string GetDeviceSerialFromId(string deviceId)
        {
            return Device.GetDeviceSerialFromId(deviceId);
        }

        /// <summary>
        /// Fills every field for the device that owns the drive in driveRootPath and returns true.
        /// On a blank path or when no device matches, every out value is null and the result is
        /// false.
        /// </summary>
        public bool GetDeviceParameters(string driveRootPath, out string deviceId, out string diskDeviceId,
            out string manufacturer, out string model, out string revision, out string serial)
        {
            if (string.IsNullOrWhiteSpace(driveRootPath))
            {
                deviceId = null;
                diskDeviceId = null;
                manufacturer = null;
                model = null;
                revision = null;
                serial = null;
                return false;
            }

            // Only the first two characters are compared, so "E:\data" is looked up as "E:".
            var driveRoot = (driveRootPath.Length >= 2) ? driveRootPath.Substring(0, 2) : driveRootPath;
            var device = GetDeviceFromName(driveRoot);
            if (device == null || string.IsNullOrWhiteSpace(device.DeviceID))
            {
                deviceId = null;
                diskDeviceId = null;
                manufacturer = null;
                model = null;
                revision = null;
                serial = null;
                return false;
            }

            deviceId = device.DeviceID;
            // DiskDeviceId was set by GetDiskNames_andFillDiskDeviceId during GetDeviceFromName
            // and may still be null. In that case the parsers return null and the fields come from
            // the disk's own PNP id instead.
            diskDeviceId = device.DiskDeviceId;

            // Each field tries the matched device's id first, then the disk drive's PNP id, and
            // ends as an empty string rather than null.
            manufacturer = GetDeviceManufacturerFromId(diskDeviceId) ?? GetDeviceManufacturerFromId(device.DiscDrivePnpDeviceID) ?? "";
            model = GetDeviceModelFromId(diskDeviceId) ?? GetDeviceModelFromId(device.DiscDrivePnpDeviceID) ?? "";
            revision = GetDeviceRevisionFromId(diskDeviceId) ?? GetDeviceRevisionFromId(device.DiscDrivePnpDeviceID) ?? "";
            // The serial is taken from the hub or controller DeviceID, not from the disk's id.
            serial = GetDeviceSerialFromId(deviceId);

            return true;
        }

        /// <summary>
        /// Returns true with the serial of the device owning the first two characters of drivePath,
        /// or false with a null serial.
        /// </summary>
        public bool GetDeviceSerial(string drivePath, out string serial)
        {
            var res = false;
            serial = null;

            if (!string.IsNullOrEmpty(drivePath))
            {
                if (drivePath.Length > 2)
                {
                    drivePath = drivePath.Substring(0, 2);
                }

                var device = GetDeviceFromName(drivePath);
                if (device != null && !string.IsNullOrEmpty(device.DeviceID))
                {
                    serial = GetDeviceSerialFromId(device.DeviceID);
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Accepts only a two-character name such as "E:"; any other length, or a drive that isn't
        /// ready, gives an empty string.
        /// </summary>
        public string GetDriveLabelByName(string driveName)
        {
            if (string.IsNullOrWhiteSpace(driveName) || (driveName.Length != 2))
            {
                return "";
            }

            var driveInfo = new DriveInfo(driveName);
            if (!driveInfo.IsReady)
            {
                return "";
            }
            else
            {
                return driveInfo.VolumeLabel;
            }
        }

        //find drive with device ID
        public string GetPath(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            // Takes the first drive name GetDeviceNameFromId finds for deviceId and passes it
            // through IncludeTrailingBackslash; the result is null when the id has no drive.
            var drivePath = deviceId.ToSequence().Select(GetDeviceNameFromId).FirstOrDefault();
            return drivePath != null ? drivePath.IncludeTrailingBackslash() : null;
        }

        /// <summary>
        /// Maps each logical drive name that belongs to a known device to its label; drives without
        /// a device id are skipped.
        /// </summary>
        public IDictionary<string, string> GetSupportedDrives()
        {
            var logicalDrives = IOUtils.GetDriveNames();
            var supportedUsbDrives = new Dictionary<string, string>();
            foreach (var drive in logicalDrives)
            {
                var deviceId = GetDeviceIdFromName(drive);
                if (IsDriveSupported(deviceId))
                {
                    var label = IOUtils.GetDriveLabel(drive);
                    supportedUsbDrives.Add(drive, label);
                }
            }
            return supportedUsbDrives;
        }

        /// <summary>
        /// Any non-blank device id counts as supported.
        /// </summary>
        public bool IsDriveSupported(string deviceId)
        {
            return (!string.IsNullOrWhiteSpace(deviceId));
        }

        private static bool CompareDrives(string deviceName, string name)
        {
            // Both names go through the same IncludeTrailingBackslash step and are then compared
            // ignoring case under the invariant culture.
            return string.Compare(deviceName.IncludeTrailingBackslash(), name.IncludeTrailingBackslash(), true, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// Sets the device the window watches and immediately tries to register for its
        /// notifications.
        /// </summary>
        public void SetDeviceId(string deviceId)
        {
            if (driver != null)
            {
                driver.SetDeviceId(deviceId);
            }
        }

        /// <summary>
        /// Disposing the window unregisters its notification and closes its directory handle before
        /// destroying it; the event handle is disposed last.
        /// </summary>
        public void Dispose()
        {
            if (driver != null)
            {
                driver.Dispose();
            }

            _deviceRemovingEventHandle.Dispose();
        }

        /// <summary>
        /// Something must Set this after DeviceRemoving is raised, or the window's thread stays
        /// blocked inside WndProc; each Set releases one wait.
        /// </summary>
        public AutoResetEvent DeviceRemovingEventHandle
        {
            get { return _deviceRemovingEventHandle; }
        }

        /// <summary>
        /// Native window that receives WM_DEVICECHANGE for the manager; it holds at most one
        /// directory handle and one notification handle at a time.
        /// </summary>
        private class DriverWindow : NativeWindow, IDisposable
        {
            /// <summary>
            /// Win32 message, event and device-type codes that WndProc compares against WParam and
            /// the broadcast header.
            /// </summary>
            private const int WM_DEVICECHANGE = 0x0219;
            private const int DBT_DEVICEARRIVAL = 0x8000;
            private const int DBT_DEVICEQUERYREMOVE = 0x8001;
            private const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
            private const int DBT_DEVICEREMOVEPENDING = 0x8003;
            private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
            private const int DBT_DEVTYP_VOLUME = 0x00000002;
            private const int DBT_DEVTYP_HANDLE = 0x00000006;

            public event EventHandler DeviceAdded;
            public event EventHandler DeviceRemoving;
            public event EventHandler DeviceRemoved;

            /// <summary>
            /// Both handles are IntPtr.Zero whenever nothing is registered.
            /// </summary>
            private IntPtr mDeviceNotifyHandle;
            private IntPtr mDirHandle = IntPtr.Zero;
            private string _deviceId;
            private USBManager _usbManager;

            public DriverWindow(USBManager usbManager)
            {
                this._usbManager = usbManager;
                // CreateHandle gives the window the handle that device broadcasts and
                // RegisterDeviceNotification are addressed to.
                CreateHandle(new CreateParams { Caption = "" });
            }

            /// <summary>
            /// Unregisters while the window handle the notification was registered for still
            /// exists, then destroys that handle.
            /// </summary>
            public void Dispose()
            {
                UnregisterForDeviceChange();
                DestroyHandle();
                GC.SuppressFinalize(this);
            }

            public void SetDeviceId(string deviceId)
            {
                _deviceId = deviceId;
                RegisterForDeviceChange();
            }

            protected override void WndProc(ref Message message)
            {
                // Base processing runs first, so every message still gets default handling.
                base.WndProc(ref message);

                if (message.Msg != WM_DEVICECHANGE)
                {
                    return;
                }

                // Device-change messages that carry no broadcast structure are ignored.
                if (message.LParam == IntPtr.Zero)
                {
                    return;
                }

                // Only the leading device-type field is used; it sits at the same offset in every
                // broadcast header, so reading it works for handle broadcasts too.
                var devType = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(message.LParam, typeof(DEV_BROADCAST_VOLUME));
                if (((devType.dbcv_devicetype != DBT_DEVTYP_VOLUME) && (devType.dbcv_devicetype != DBT_DEVTYP_HANDLE)))
                {
                    return;
                }

                switch (message.WParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                        // The watched drive may have just appeared, so registration is attempted
                        // again, and the device caches are dropped before handlers run.
                        RegisterForDeviceChange();
                        USBDevice.RefreshDevices();
                        DeviceAdded.Raise(this, null);
                        break;

                    case DBT_DEVICEQUERYREMOVE:
                        // The directory handle is closed before handlers run so that it doesn't
                        // hold the volume open; the message is then held until
                        // DeviceRemovingEventHandle is set.
                        UnregisterForDeviceChange();                        
                        DeviceRemoving.Raise(this, null);
                        _usbManager.DeviceRemovingEventHandle.WaitOne();
                        break;

                    case DBT_DEVICEQUERYREMOVEFAILED:
                        // The removal was cancelled, so the drive is opened and registered again.
                        RegisterForDeviceChange();
                        break;

                    case DBT_DEVICEREMOVECOMPLETE:
                        // Releases the registration and drops the caches so lookups no longer find
                        // the device, then notifies handlers.
                        UnregisterForDeviceChange();
                        USBDevice.RefreshDevices();
                        DeviceRemoved.Raise(this, null);
                        break;
                }
            }

            /// <summary>
            /// Managed view of the volume broadcast; WndProc reads only dbcv_devicetype.
            /// </summary>
            private struct DEV_BROADCAST_VOLUME
            {
                private readonly int dbcv_size;
                public readonly int dbcv_devicetype;
                private readonly int dbcv_reserved;
                private readonly int dbcv_unitmask;
                private readonly short dbcv_flags;
            }

            // struct for use in registering for notification
            public struct DEV_BROADCAST_HANDLE
            {
                public Int32 dbch_size;
                public Int32 dbch_devicetype;
                public Int32 dbch_reserved;
                public IntPtr dbch_handle;
                public IntPtr dbch_hdevnotify;
                public Guid dbch_eventguid;
                public long dbch_nameoffset;
                public byte dbch_data;
                public byte dbch_data1;
            }

            /// <summary>
            /// Resolves the watched device's drive path and, if it finds one, opens that directory
            /// and registers a handle notification on it for this window. When no path is found,
            /// any earlier registration is left as it is.
            /// </summary>
            private void RegisterForDeviceChange()
            {
                if(_usbManager == null)
                {
                    return;
                }

                string dirPath = null;
                // GetPath runs on a thread from ThreadManager, and Join waits for it, so dirPath
                // has been assigned before it is read below.
                var workingThread = ThreadManager.Instance.CreateAndStartThread(() =>
                {
                    dirPath = _usbManager.GetPath(_deviceId);
                }, CultureInfo.CurrentCulture);

                workingThread.Join();

                if (string.IsNullOrEmpty(dirPath))
                {
                    return;
                }

                // A registration still held, e.g. on a second device arrival, is released first.
                UnregisterForDeviceChange();

                var dirHandle = (dirPath == null) ? IntPtr.Zero : Native.OpenDirectory(dirPath);
                // If the directory can't be opened, no notification is registered and
                // mDeviceNotifyHandle stays zero.
                if (dirHandle == IntPtr.Zero)
                {
                    mDeviceNotifyHandle = IntPtr.Zero;
                }
                else
                {
                    this.mDirHandle = dirHandle;

                    DEV_BROADCAST_HANDLE broadcastHandle = default(DEV_BROADCAST_HANDLE);
                    // The filter names the open directory handle; dbch_size must hold the
                    // marshalled size of the struct, which is set just below.
                    broadcastHandle.dbch_devicetype = DBT_DEVTYP_HANDLE;
                    broadcastHandle.dbch_reserved = 0;
                    broadcastHandle.dbch_nameoffset = 0;
                    broadcastHandle.dbch_handle = dirHandle;
                    broadcastHandle.dbch_hdevnotify = (IntPtr)0;

                    var size = Marshal.SizeOf(broadcastHandle);
                    broadcastHandle.dbch_size = size;
                    // The filter is copied to unmanaged memory for the call and freed once
                    // RegisterDeviceNotification returns.
                    IntPtr buffer = Marshal.AllocHGlobal(size);

                    Marshal.StructureToPtr(broadcastHandle, buffer, true);

                    // Flags 0 names a window as the recipient, so notifications arrive as
                    // WM_DEVICECHANGE in WndProc.
                    mDeviceNotifyHandle = Native.RegisterDeviceNotification(Handle, buffer, 0);
                    Marshal.FreeHGlobal(buffer);
                }
            }

            /// <summary>
            /// Closes the directory handle and removes the notification; when nothing is registered
            /// it only resets the fields.
            /// </summary>
            private void UnregisterForDeviceChange()
            {
                CloseDriveDirHandle();

                if (mDeviceNotifyHandle != IntPtr.Zero)
                {
                    Native.UnregisterDeviceNotification(mDeviceNotifyHandle);
                }
                mDeviceNotifyHandle = IntPtr.Zero;
                mDirHandle = IntPtr.Zero;
            }

            private void CloseDriveDirHandle()
            {
                if (mDirHandle != IntPtr.Zero)
                {
                    Native.CloseDirectoryHandle(mDirHandle);
                    mDirHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// P/Invoke declarations and helpers for device notifications and directory handles.
        /// </summary>
        private class Native
        {
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern uint UnregisterDeviceNotification(IntPtr hHandle);

            [DllImport("kernel32", SetLastError = true)]
            static extern IntPtr CreateFile(
                string FileName, // file name
                uint DesiredAccess, // access mode
                uint ShareMode, // share mode
                uint SecurityAttributes, // Security Attributes
                uint CreationDisposition, // how to create
                uint FlagsAndAttributes, // file attributes
                int hTemplateFile // handle to template file
                );

            [DllImport("kernel32", SetLastError = true)]
            static extern bool CloseHandle
            (
                 IntPtr hObject // handle to object
            );

            private const uint GENERIC_READ = 0x80000000;
            private const uint OPEN_EXISTING = 3;
            private const uint FILE_SHARE_READ = 0x00000001;
            private const uint FILE_SHARE_WRITE = 0x00000002;
            private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
            private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
            static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            /// <summary>
            /// FILE_FLAG_BACKUP_SEMANTICS is what lets CreateFile open a directory, and read and
            /// write sharing leaves the drive usable by others. INVALID_HANDLE_VALUE is mapped to
            /// IntPtr.Zero, the single sentinel the window checks.
            /// </summary>
            public static IntPtr OpenDirectory(string dirPath)
            {
                var handle = CreateFile(dirPath, Native.GENERIC_READ, Native.FILE_SHARE_READ | Native.FILE_SHARE_WRITE, 0, Native.OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS | FILE_ATTRIBUTE_NORMAL, 0);

                if (handle == INVALID_HANDLE_VALUE)
                {
                    return IntPtr.Zero;
                }
                return handle;
            }

            /// <summary>
            /// Returns CloseHandle's result; CloseDriveDirHandle does not inspect it.
            /// </summary>
            public static bool CloseDirectoryHandle(IntPtr handle)
            {
                return CloseHandle(handle);
            }
        }
    }
}
