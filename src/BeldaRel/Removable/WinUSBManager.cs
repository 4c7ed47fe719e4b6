/*
 * Maps Windows drive names such as "E:" to USB device identifiers and back, parses vendor,
 * product, revision and serial fields out of those identifiers, and reports arrival and removal of
 * one chosen device. Each lookup enumerates devices afresh through USBDevice.GetDevices and
 * matches the names from GetDiskNames_andFillDiskDeviceId against the drive name with
 * CompareDrives. Notifications come from the nested DriverWindow, whose handle is created on the
 * thread that builds the manager, and SetDeviceId is what registers handle-based notifications for
 * a device. During a query-remove the window blocks until DeviceRemovingEventHandle is set, so a
 * DeviceRemoving subscriber must set it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenleNo.Removable;
using RenleNo.Utils;

namespace BeldaRel.Removable
{
    public class WinUSBManager : USBManager, IDisposable
    {
        /// <summary>
        /// Each of the VID_, PID_ and REV_ markers is followed by a fixed four-character value in
        /// the identifier; these pairs feed GetDeviceParamValueFromDeviceId and
        /// GetDeviceRevisionFromId.
        /// </summary>
        protected const string vidParameterName = "VID_";
        protected const int vidParameterValueLength = 4;
        protected const string pidParameterName = "PID_";
        protected const int pidParameterValueLength = 4;
        protected const string revParameterName = "REV_";
        protected const int revParameterValueLength = 4;

        /// <summary>
        /// Created in the constructor and never replaced; all three public events and SetDeviceId
        /// go through it.
        /// </summary>
        private readonly DriverWindow driver;

        /// <summary>
        /// Subscriptions are stored on the DriverWindow, so handlers receive the DriverWindow as
        /// sender and null event arguments; it is raised on an arrival broadcast after the drive
        /// has been re-registered.
        /// </summary>
        public event EventHandler DeviceAdded
        {
            add
            {
                driver.DeviceAdded += value;
            }
            remove
            {
                driver.DeviceAdded -= value;
            }
        }

        /// <summary>
        /// Raised synchronously while Windows asks whether the device may be removed; the window's
        /// message handling stays blocked afterwards until DeviceRemovingEventHandle is set.
        /// </summary>
        public event EventHandler DeviceRemoving
        {
            add
            {
                driver.DeviceRemoving += value;
            }
            remove
            {
                driver.DeviceRemoving -= value;
            }
        }

        /// <summary>
        /// Raised on a remove-complete broadcast only when the last registered drive directory no
        /// longer reports IsReady.
        /// </summary>
        public event EventHandler DeviceRemoved
        {
            add
            {
                driver.DeviceRemoved += value;
            }
            remove
            {
                driver.DeviceRemoved -= value;
            }
        }

        /// <summary>
        /// Starts unset; the DriverWindow waits on it after raising DeviceRemoving, and being
        /// auto-reset it lets one such wait through per Set.
        /// </summary>
        private readonly AutoResetEvent _deviceRemovingEventHandle = new AutoResetEvent(false);

        /// <summary>
        /// The DriverWindow creates its window handle here, so device messages are delivered on
        /// this constructor's thread and need that thread to pump messages.
        /// </summary>
        public WinUSBManager(ILog logger)
        {
            driver = new DriverWindow(this);
            Logger = logger;
        }

        public ILog Logger { get; set; }
        
        /// <summary>
        /// Returns the DeviceID of the first device that has a disk name matching
        /// case-insensitively through CompareDrives, or null for a blank name or when nothing
        /// matches.
        /// </summary>
        public string GetDeviceIdFromName(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return null;
            }

            return (from device in USBDevice.GetDevices(Logger)
                    from name in device.GetDiskNames_andFillDiskDeviceId()
                    where CompareDrives(deviceName, name)
                    select device.DeviceID)
                  .ToList()
                  .FirstOrDefault();
        }

        /// <summary>
        /// Same matching as GetDeviceIdFromName but returns the whole USBDevice, so callers can
        /// read both DeviceID and DiskDeviceId from one enumeration.
        /// </summary>
        protected USBDevice GetDeviceFromName(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return null;
            }

            return (from device in USBDevice.GetDevices(Logger)
                    from name in device.GetDiskNames_andFillDiskDeviceId()
                    where CompareDrives(deviceName, name)
                    select device)
                  .ToList()
                  .FirstOrDefault();
        }

        /// <summary>
        /// Reverse lookup: the first non-empty disk name of the device whose DeviceID equals the
        /// given id ignoring case; null for a blank id, no matching device, or a device with no
        /// named disk.
        /// </summary>
        public string GetDeviceNameFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            return (from device in USBDevice.GetDevices(Logger)
                    where string.Compare(deviceId, device.DeviceID, true, CultureInfo.InvariantCulture) == 0
                    from name in device.GetDiskNames_andFillDiskDeviceId()
                    where !string.IsNullOrEmpty(name)
                    select name)
                  .ToList()
                  .FirstOrDefault();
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
        /// Finds the marker anywhere in the id ignoring case and returns the fixed-length value
        /// right after it; null for a blank id, empty when the marker is missing or fewer than
        /// parameterLength characters follow. Example: in "USB\VID_1234&amp;PID_5678", VID_ is
        /// found at 4, the value starts at 8, and Substring(8, 4) gives "1234".
        /// </summary>
        protected string GetDeviceParamValueFromDeviceId(string deviceId, string parameterName, int parameterLength)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            var startIndex = deviceId.IndexOf(parameterName, StringComparison.OrdinalIgnoreCase);

            // StartIndex  == -1 parameter not found, return empty string
            if (startIndex == -1)
            {
                return string.Empty;
            }

            // Moves past the marker so the length check and Substring both count from the value's
            // first character.
            startIndex += parameterName.Length;

            // device id is too short. return empty string
            if ((deviceId.Length - startIndex) < parameterLength)
            {
                return string.Empty;
            }

            return deviceId.Substring(startIndex, parameterLength);
        }

        /// <summary>
        /// Returns the text between "VEN_" and the next "&amp;", with no fixed length. For
        /// "DISK&amp;VEN_ABC&amp;PROD_FLASH&amp;REV_1.00", VEN_ is at 5 and the next &amp; at 12,
        /// giving Substring(9, 3) = "ABC"; empty when either marker is missing, null for a blank
        /// id.
        /// </summary>
        public string GetDeviceManufacturerFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            var startIndex = deviceId.IndexOf(@"VEN_", StringComparison.OrdinalIgnoreCase);

            if (startIndex == -1)
            {
                return string.Empty;
            }

            // Searching from startIndex skips any "&" that comes before the marker.
            var endIndex = deviceId.IndexOf(@"&", startIndex, StringComparison.OrdinalIgnoreCase);

            if (endIndex == -1)
            {
                return string.Empty;
            }

            return deviceId.Substring(startIndex + "VEN_".Length, endIndex - (startIndex + "VEN_".Length));
        }

        /// <summary>
        /// Same scheme as GetDeviceManufacturerFromId with "PROD_"; the example above yields
        /// "FLASH". Because the value must end at a following "&amp;", a PROD_ field at the very
        /// end of the id gives an empty string.
        /// </summary>
        public string GetDeviceModelFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            var startIndex = deviceId.IndexOf(@"PROD_", StringComparison.OrdinalIgnoreCase);

            if (startIndex == -1)
            {
                return string.Empty;
            }

            var endIndex = deviceId.IndexOf(@"&", startIndex, StringComparison.OrdinalIgnoreCase);

            if (endIndex == -1)
            {
                return string.Empty;
            }

            return deviceId.Substring(startIndex + "PROD_".Length, endIndex - (startIndex + "PROD_".Length));
        }

        /// <summary>
        /// Unlike the VEN_ and PROD_ parsers, this takes a fixed four characters after REV_, so
        /// "...&amp;REV_1.00" gives "1.00" even with nothing after it.
        /// </summary>
        public string GetDeviceRevisionFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            var startIndex = deviceId.IndexOf(revParameterName, StringComparison.OrdinalIgnoreCase);

            // StartIndex  == -1 parameter not found, return empty string
            if (startIndex == -1)
            {
                return string.Empty;
            }

            // device id is too short. return empty string
            if ((deviceId.Length - startIndex) < (revParameterName.Length + revParameterValueLength))
            {
                return string.Empty;
            }

            return deviceId.Substring(startIndex + revParameterName.Length, revParameterValueLength);
        }

        /// <summary>
        /// Delegates to Device.GetDeviceSerialFromId; GetDeviceParameters feeds it the USB
        /// DeviceID, whereas the other field parsers get DiskDeviceId.
        /// </summary>
        public string GetDeviceSerialFromId(string deviceId)
        {
            return Device.GetDeviceSerialFromId(deviceId);
        }

        /// <summary>
        /// Fills every out value from a root path such as "E:\", which is cut to "E:" before the
        /// lookup; returns false with all outputs null when the path is blank or no matching device
        /// has a DeviceID.
        /// </summary>
        public bool GetDeviceParameters(string driveRootPath, out string deviceId, out string diskDeviceId, out string manufacturer, out string model, out string revision, out string serial)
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

            // Keeps only the drive letter and colon; a one-character path is passed to the lookup
            // unchanged.
            var driveName = driveRootPath.Length >= 2 ? driveRootPath.Substring(0, 2) : driveRootPath;
            var device = GetDeviceFromName(driveName);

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
            diskDeviceId = device.DiskDeviceId;
            // Vendor, product and revision are parsed from the disk identifier, while the serial
            // below comes from the USB device identifier.
            manufacturer = GetDeviceManufacturerFromId(diskDeviceId);
            model = GetDeviceModelFromId(diskDeviceId);
            revision = GetDeviceRevisionFromId(diskDeviceId);
            serial = GetDeviceSerialFromId(deviceId);

            return true;
        }

        /// <summary>
        /// Narrower form of GetDeviceParameters: true with the serial when the drive maps to a
        /// device with a DeviceID, otherwise false with serial null. The path test here is
        /// IsNullOrEmpty rather than a whitespace check.
        /// </summary>
        public bool GetDeviceSerial(string drivePath, out string serial)
        {
            bool retval = false;

            serial = null;
            if (!string.IsNullOrEmpty(drivePath))
            {
                //driveInfo.RootDirectory.FullName "x:\" will be converted to "x:". Otherwise, GetDeviceFromName will return null since x:"\" != x:
                if (drivePath.Length > 2)
                {
                    drivePath = drivePath.Substring(0, 2);
                }

                var device = GetDeviceFromName(drivePath);
                if (device != null && !string.IsNullOrEmpty(device.DeviceID))
                {
                    serial = this.GetDeviceSerialFromId(device.DeviceID);
                    retval = true;
                }
            }

            return retval;
        }

        public string GetDriveLabelByName(string driveName)
        {
            // Only a bare two-character name such as "E:" is accepted; "E:\" returns empty, as
            // does a drive that is not ready, so an empty result can also mean a blank label.
            if (string.IsNullOrWhiteSpace(driveName) || driveName.Length != 2)
            {
                return string.Empty;
            }

            var driveInfo = new DriveInfo(driveName);

            if (!driveInfo.IsReady)
            {
                return string.Empty;
            }

            return driveInfo.VolumeLabel;
        }

        /// <summary>
        /// Resolves a device id to a drive path through GetDeviceNameFromId and appends a trailing
        /// backslash; null for a blank id or a device with no named disk. DriverWindow uses this to
        /// find the directory it opens for notifications.
        /// </summary>
        public string GetPath(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            var drivePath = deviceId.ToSequence()
                .Select(GetDeviceNameFromId)
                .FirstOrDefault();

            if (drivePath != null)
            {
                return drivePath.IncludeTrailingBackslash();
            }

            return null;
        }

        /// <summary>
        /// Returns dictionary of supported drives for use.
        /// </summary>
        /// <returns>Dictionary with device DriveName as key and device Label as value</returns>
        public IDictionary<string, string> GetSupportedDrives()
        {
            var allDrivesDeviceNames = IOUtils.GetDriveNames();
            var supportedDrives = new Dictionary<string, string>();

            foreach (var driveDeviceName in allDrivesDeviceNames)
            {
                // Each drive name costs a full device enumeration inside GetDeviceIdFromName.
                var driveDevideId = GetDeviceIdFromName(driveDeviceName);

                // A drive counts as supported exactly when it maps to a USB device id, so drives
                // that match no USB device are skipped.
                if (!IsDriveSupported(driveDevideId))
                {
                    continue;
                }

                var driveLabel = IOUtils.GetDriveLabel(driveDeviceName);
                // Dictionary.Add throws on a repeated key, so this relies on GetDriveNames listing
                // each drive once.
                supportedDrives.Add(driveDeviceName, driveLabel);
            }

            return supportedDrives;
        }

        /// <summary>
        /// Returns value indicationg whether drive with specified deviceId is supported or not.
        /// </summary>
        /// <param name="deviceId">Specifies the device id of the drive in interest.</param>
        public bool IsDriveSupported(string deviceId)
        {
            // Only checks that an id was found; any drive matched to a USB device qualifies.
            return !string.IsNullOrWhiteSpace(deviceId);
        }

        private static bool CompareDrives(string deviceName, string name)
        {
            // Both names pass through IncludeTrailingBackslash before a case-insensitive
            // invariant-culture comparison.
            return string.Compare(deviceName.IncludeTrailingBackslash(), name.IncludeTrailingBackslash(), true, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// Sets the device identifier.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        public void SetDeviceId(string deviceId)
        {
            if (driver != null)
            {
                // Storing the id starts an immediate registration attempt, which blocks this
                // thread while the drive path is resolved on another thread.
                driver.SetDeviceId(deviceId);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // The window goes first, releasing its directory handle and notification registration,
            // then the wait handle.
            if (driver != null)
            {
                driver.Dispose();
            }

            _deviceRemovingEventHandle.Dispose();
        }

        /// <summary>
        /// A DeviceRemoving handler calls Set on this to let the blocked query-remove handling in
        /// DriverWindow finish.
        /// </summary>
        public AutoResetEvent DeviceRemovingEventHandle
        {
            get
            {
                return _deviceRemovingEventHandle;
            }
        }

        #region Native

        /// <summary>
        /// Thin wrappers over the user32 and kernel32 calls DriverWindow needs to open a drive
        /// directory and register for notifications on that handle.
        /// </summary>
        private class Native
        {
            private const uint GENERIC_READ = 0x80000000;
            private const uint OPEN_EXISTING = 3;
            private const uint FILE_SHARE_READ = 0x00000001;
            private const uint FILE_SHARE_WRITE = 0x00000002;
            private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
            private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
            private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern uint UnregisterDeviceNotification(IntPtr hHandle);

            [DllImport("kernel32", SetLastError = true)]
            private static extern IntPtr CreateFile(string FileName, uint DesiredAccess, uint ShareMode, uint SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, int hTemplateFile);

            [DllImport("kernel32", SetLastError = true)]
            private static extern bool CloseHandle(IntPtr hObject);

            /// <summary>
            /// Opens a handle to the specified directory.
            /// </summary>
            public static IntPtr OpenDirectory(string dirPath)
            {
                // FILE_FLAG_BACKUP_SEMANTICS is what lets CreateFile open a directory; the read
                // and write share flags let other processes keep using the drive while this handle
                // is open.
                IntPtr handle = CreateFile(dirPath, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL | FILE_FLAG_BACKUP_SEMANTICS, 0);

                // INVALID_HANDLE_VALUE is mapped to IntPtr.Zero so callers test a single sentinel.
                if (handle == INVALID_HANDLE_VALUE)
                {
                    return IntPtr.Zero;
                }

                return handle;
            }

            public static bool CloseDirectoryHandle(IntPtr handle)
            {
                return CloseHandle(handle);
            }
        }

        #endregion

        /// <summary>
        /// Invisible native window that turns WM_DEVICECHANGE broadcasts into the manager's events
        /// while holding an open directory handle on the watched drive and a handle-type
        /// notification registration for it. The registration and handle are dropped when Windows
        /// queries removal and renewed on arrival or on a failed removal.
        /// </summary>
        private class DriverWindow : NativeWindow, IDisposable
        {
            #region Structures

            // From MSDN
            [StructLayout(LayoutKind.Sequential)]
            public struct DEV_BROADCAST_HANDLE
            {
                /// <summary>
                /// Filled last in RegisterForDeviceChange, from Marshal.SizeOf of the whole struct.
                /// </summary>
                public int dbch_size;
                public int dbch_devicetype;
                public int dbch_reserved;
                public IntPtr dbch_handle;
                public IntPtr dbch_hdevnotify;
                public Guid dbch_eventguid;
                public long dbch_nameoffset;
                public byte dbch_data;
                public byte dbch_data1;
            }

            /// <summary>
            /// Only dbcv_devicetype is read; since the first three fields match the common
            /// broadcast header, this struct is used to read the device type of handle broadcasts
            /// as well as volume ones.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
// ReSharper disable NotAccessedField.Local
// ReSharper disable MemberCanBePrivate.Local
            private struct DEV_BROADCAST_VOLUME
            {
                private readonly int dbcv_size;
                public readonly int dbcv_devicetype;
                private readonly int dbcv_reserved;
                private readonly int dbcv_unitmask;
                private readonly short dbcv_flags;
            }
// ReSharper restore MemberCanBePrivate.Local
// ReSharper restore NotAccessedField.Local

            #endregion

            private string _driveDir;

            #region Constants

            /*
             * From dbt.h
             * ==========
             */

            private const int WM_DEVICECHANGE = 0x0219;

            // Different operations
            private const int DBT_DEVICEARRIVAL = 0x0_000_8_000;
            private const int DBT_DEVICEQUERYREMOVE = 0x0_000_8_001;
            private const int DBT_DEVICEQUERYREMOVEFAILED = 0x0_000_8_002;
            private const int DBT_DEVICEREMOVEPENDING = 0x0_000_8_003;
            private const int DBT_DEVICEREMOVECOMPLETE = 0x0_000_8_004;

            // Type of device that changed
            private const int DBT_DEVTYP_VOLUME = 0x00000002;
            private const int DBT_DEVTYP_HANDLE = 0x00000006;

            #endregion

            #region Events

            public event EventHandler DeviceAdded;

            public event EventHandler DeviceRemoving;

            public event EventHandler DeviceRemoved;

            #endregion

            /// <summary>
            /// Returned by RegisterDeviceNotification; zero means no registration is held.
            /// </summary>
            private IntPtr mDeviceNotifyHandle;
            /// <summary>
            /// Directory handle on the watched drive that the handle notification is registered
            /// against; zero means none is open.
            /// </summary>
            private IntPtr mDirHandle = IntPtr.Zero;
            /// <summary>
            /// Set by SetDeviceId and resolved to a drive path on each registration, so
            /// re-registering after an arrival uses the drive letter the device has at that time.
            /// </summary>
            private string _deviceId;
            
            private readonly USBManager _usbManager;

            public DriverWindow(USBManager usbManager)
            {
                this._usbManager = usbManager;
                // Creates an invisible window whose Handle receives WM_DEVICECHANGE. Messages
                // arrive on the creating thread, which must pump messages for any event to fire.
                // An empty caption, since Mono's window code cannot take the default null one.
                CreateHandle(new CreateParams { Caption = "" });
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            public new void Dispose()
            {
                // Unregistering before DestroyHandle releases the directory handle and the
                // registration while the window that owns them still exists.
                UnregisterForDeviceChange();

                DestroyHandle();

                GC.SuppressFinalize(this);
            }

            public void SetDeviceId(string deviceId)
            {
                _deviceId = deviceId;

                RegisterForDeviceChange();
            }

            /// <summary>
            /// Method that receives messages from Windows
            /// </summary>
            /// <param name="message">The Windows Message to process.</param>
            protected override void WndProc(ref Message message)
            {
                // Default processing runs first; only device-change messages carrying a broadcast
                // structure in LParam are handled after it.
                base.WndProc(ref message);

                if (message.Msg != WM_DEVICECHANGE)
                {
                    return;
                }

                // Some WM_DEVICECHANGE messages carry no broadcast structure, so there is nothing
                // to read.
                if (message.LParam == IntPtr.Zero)
                {
                    return;
                }

                var broadcastInt = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(message.LParam, typeof(DEV_BROADCAST_VOLUME));

                // Broadcasts of any other device type are ignored.
                if (broadcastInt.dbcv_devicetype != DBT_DEVTYP_VOLUME
                    && broadcastInt.dbcv_devicetype != DBT_DEVTYP_HANDLE)
                {
                    return;
                }

                var wParam = message.WParam;
                // The event code travels in WParam.
                var status = wParam.ToInt32();

                switch (status)
                {
                    case DBT_DEVICEARRIVAL:
                        // This message is sent 
                        // 1. When new file system mounts at the same drive letter
                        // 2. When physical device is plugged back in

                        // 1. We cannot really do anything device has been removed
                        // 2. We need reregister hadle

                        this.RegisterForDeviceChange();
                        // Raised after re-registration, so a new directory handle is already open
                        // when handlers run.
                        this.DeviceAdded.Raise(this, null);
                        break;

                    case DBT_DEVICEQUERYREMOVE:
                        // Request to remove a device 
                        // On some systems can eject device even if we have some 
                        // file handles opened on disk. In this case after this message
                        // device will be removed without any additional messages (see
                        // DevDiskMonitorForm.WndProv()

                        this.UnregisterForDeviceChange();

                        if (this.DeviceRemoving != null)
                        {
                            this.DeviceRemoving(this, null);
                        }

                        // Blocks the message thread until DeviceRemovingEventHandle is set, so the
                        // query is not answered and no other message is processed here until then;
                        // a DeviceRemoving handler must call Set on every path.
                        this._usbManager.DeviceRemovingEventHandle.WaitOne();

                        break;

                    case DBT_DEVICEQUERYREMOVEFAILED:
                        // Device remove has been rejected due to some other
                        // apps having file handles opened
                        this.RegisterForDeviceChange();

                        break;

                    case DBT_DEVICEREMOVECOMPLETE:
                        {
                            // Device removed notification. On Vista, however, this message
                            // does not seem to be reliably sendd. To double check, we 
                            // just try to open drive 

                            // Cleanup, so when format finishes and restores "this" object
                            // notifications will be arriving properly

                            bool raiseDeviceRemoved = false;
                            
                            // Only the DriveInfo test decides: a remove-complete while _driveDir
                            // is null or the drive still reports ready raises nothing and keeps
                            // the current registration. With _driveDir "E:\" and the drive gone,
                            // IsReady is false, so the registration is dropped and DeviceRemoved
                            // fires.
                            if (this._driveDir != null && !new DriveInfo(this._driveDir).IsReady)
                            {
                                raiseDeviceRemoved = true;
                            }

                            if (raiseDeviceRemoved)
                            {
                                this.UnregisterForDeviceChange();

                                if (this.DeviceRemoved != null)
                                {
                                    this.DeviceRemoved(this, null);
                                }
                            }

                            break;
                        }

                    case DBT_DEVICEREMOVEPENDING:
                        // We should never get this one
                        break;
                    default:
                        break;
                }
            }

            #region Private

            /// <summary>
            /// Registers a drive to receive notifications when the media in the drive is changed.
            /// Requred open drive handle (mDirHandle)
            /// </summary>
            private void RegisterForDeviceChange()
            {
                // Without a manager no path can be resolved, so nothing is registered.
                if (this._usbManager == null)
                {
                    return;
                }

                string dirPath = null;

                // GetPath runs on a separate thread created by ThreadManager with the current
                // culture, and Join keeps the message thread waiting until it finishes; each call
                // re-enumerates devices.
                ThreadManager.Instance.CreateAndStartThread(() =>
                {
                    dirPath = _usbManager.GetPath(_deviceId);
                }, CultureInfo.CurrentCulture).Join();

                // An unresolved id leaves any existing registration and _driveDir untouched.
                if (string.IsNullOrEmpty(dirPath))
                {
                    return;
                }

                //save the drive directory for future use
                this._driveDir = dirPath;

                // A registration still held, e.g. on a second volume arrival, is released first.
                this.UnregisterForDeviceChange();

                //OpenDirectory might return with null value, which will follow a exception of Marshal.SizeOf(devHandle) within registerDeviceNotification
                var deviceHandle = dirPath == null ? IntPtr.Zero : Native.OpenDirectory(dirPath);

                // The previous registration has already been released here, so a directory that
                // cannot be opened leaves the window with none until the next successful call.
                if (deviceHandle == IntPtr.Zero)
                {
                    this.mDeviceNotifyHandle = IntPtr.Zero;
                    return;
                }

                // Kept open for as long as the notification registration below is held.
                this.mDirHandle = deviceHandle;

                /*
                 * Register to receive device events
                 * 
                 * BUG: RegisterDeviceNotification()
                 * 
                 * The List Syntax for this function is not fully described in MSDN
                 * This function only works if the DBT_DEVTYP_HANDLE is included
                 * within the List. Of Cause have to returns the handle, so have to
                 * open the Drive Dir and pass it's handle. 
                 */

                // Setup broadcast filter for file handles
                var broadcastHandleFilter = new DEV_BROADCAST_HANDLE();
                // A handle-type filter keyed on the open directory handle.
                broadcastHandleFilter.dbch_devicetype = DBT_DEVTYP_HANDLE;
                broadcastHandleFilter.dbch_reserved = 0;
                //
                // This field is specifying the name of the file system mounted
                // on a device, i.e. "FAT16" etc.
                //
                broadcastHandleFilter.dbch_nameoffset = 0;
                broadcastHandleFilter.dbch_handle = deviceHandle;
                broadcastHandleFilter.dbch_hdevnotify = new IntPtr(0);
                
                // The size is measured from the filled struct and written into dbch_size before
                // the struct is copied to unmanaged memory.
                var size = Marshal.SizeOf(broadcastHandleFilter);
                broadcastHandleFilter.dbch_size = size;

                var buffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(broadcastHandleFilter, buffer, true);
               
                // Flags 0 (DEVICE_NOTIFY_WINDOW_HANDLE) names this window's Handle as the
                // recipient; a zero result leaves mDeviceNotifyHandle zero, which
                // UnregisterForDeviceChange skips.
                this.mDeviceNotifyHandle = Native.RegisterDeviceNotification(Handle, buffer, 0);
                // The unmanaged copy of the filter is freed as soon as the registration call
                // returns.
                Marshal.FreeHGlobal(buffer);
            }

            private void UnregisterForDeviceChange()
            {
                // The directory handle is closed before the registration is dropped; with nothing
                // held, the call only zeroes both fields.
                CloseDriveDirHandle();

                if (this.mDeviceNotifyHandle != IntPtr.Zero)
                {
                    Native.UnregisterDeviceNotification(this.mDeviceNotifyHandle);
                }
                this.mDeviceNotifyHandle = IntPtr.Zero;
                this.mDirHandle = IntPtr.Zero;
            }

            private void CloseDriveDirHandle()
            {
                if (this.mDirHandle != IntPtr.Zero)
                {
                    // Zeroed right after closing so a later call does not close the same handle
                    // again.
                    Native.CloseDirectoryHandle(this.mDirHandle);
                    this.mDirHandle = IntPtr.Zero;
                }
            }

            #endregion
        }
    }
}
