using System;
using System.Collections.Generic;
using System.Threading;
using RenleNo.Utils;

namespace RenleNo.Removable
{
    /// <summary>
    /// Implements IDisposable, so the owner must call Dispose when it no longer needs the manager.
    /// </summary>
    public interface USBManager : IDisposable
    {
        event EventHandler DeviceAdded;
        event EventHandler DeviceRemoving;
        event EventHandler DeviceRemoved;
        ILog Logger { get; set; }
        /// <summary>
        ///     Sets the device identifier.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        void SetDeviceId(string deviceId);

        /// <summary>
        ///     Gets the device identifier from name.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns>Device id or NULL for unknown device name</returns>
        string GetDeviceIdFromName(string deviceName);

        /// <summary>
        ///     Gets the device name from id.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Device name of null in case of unsupported id or failure</returns>
        string GetDeviceNameFromId(string deviceId);

        /// <summary>
        ///     Gets the device serial from id.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Device serial or null in case of unsupported id or failure</returns>
        string GetDeviceSerialFromId(string deviceId);

        /// <summary>
        /// Out parameters are always assigned, even when false is returned, so check the return
        /// value before using any of them.
        /// </summary>
        bool GetDeviceParameters(string driveRootPath, out string deviceId, out string diskDeviceId, out string manufacturer, out string model, out string revision, out string serial);

        /// <summary>
        /// The serial is meaningful only when this returns true.
        /// </summary>
        bool GetDeviceSerial(string driveRootPath, out string serial);

        /// <summary>
        ///     Gets the device VID from device id.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Device VID as string or NULL</returns>
        string GetDeviceVidFromDeviceId(string deviceId);

        /// <summary>
        ///     Gets the device PID from device id.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Device PID as string or NULL</returns>
        string GetDevicePidFromDeviceId(string deviceId);

        string GetDriveLabelByName(string driveName);

        string GetPath(string deviceId);

        IDictionary<string, string> GetSupportedDrives();

        bool IsDriveSupported(string deviceId);

        /// <summary>
        /// An AutoResetEvent releases one waiting thread per Set and then resets itself, so two
        /// threads waiting on it will not both wake for a single signal.
        /// </summary>
        AutoResetEvent DeviceRemovingEventHandle { get; }
    }
}
