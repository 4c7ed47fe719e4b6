/*
 * Enumerates disk drives through WMI, links each to the USB hub or SCSI controller it sits behind,
 * and keeps the resulting list in a static cache until RefreshDevices clears it. GetDevices walks
 * from Win32_DiskDrive to the related Win32_PnPEntity objects and then to their controllers. For
 * non-SCSI drives it matches hub serials against the '&'-separated pieces of the disk's serial.
 * Each USBDevice resolves its logical drive names on demand by following the drive's partitions to
 * their logical disks, and those names are cached per physical drive in a second static
 * dictionary. Both caches are shared by every instance, and a failed enumeration resets the device
 * cache so the next call queries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using RenleNo.Utils;

namespace RenleNo.Removable
{  
    /// <summary>
    /// One drive found by GetDevices, holding the disk drive's identifiers next to those of the hub
    /// or controller it was matched to.
    /// </summary>
    public class USBDevice
    {
        /// <summary>
        /// Logger passed at construction; the instance method GetDiskNames_andFillDiskDeviceId
        /// reports its failures through it.
        /// </summary>
        protected ILog _logger;

        /// <summary>
        /// The disk drive's WMI DeviceID; it is also the key of the disk-name cache and the object
        /// path used in the partition query.
        /// </summary>
        public string PhysicalDriveNumber { get; private set; }
        /// <summary>
        /// DeviceID of the matched hub or SCSI controller, not of the disk itself; WinUSBManager
        /// derives the serial from it.
        /// </summary>
        public string DeviceID { get; private set; }
        /// <summary>
        /// PNP id of the matched hub or controller; GetDiskNames_andFillDiskDeviceId looks the
        /// device up by it.
        /// </summary>
        public string PnpDeviceID { get; private set; }
        /// <summary>
        /// PNP id of the disk drive itself, used by WinUSBManager as the fallback source for
        /// manufacturer, model and revision.
        /// </summary>
        public string DiscDrivePnpDeviceID { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Set only by GetDiskNames_andFillDiskDeviceId, to PnpDeviceID when Device.Get finds the
        /// device and to null otherwise; it stays null until that method runs.
        /// </summary>
        public string DiskDeviceId { get; set; }

        /// <summary>
        /// Device list shared by all callers; null means not yet enumerated, so the next GetDevices
        /// call queries WMI.
        /// </summary>
        private static List<USBDevice> _connectedDevices = null;
        /// <summary>
        /// Logical drive names keyed by PhysicalDriveNumber; entries stay until RefreshDevices
        /// clears them.
        /// </summary>
        private static Dictionary<string, IEnumerable<string>> _connectedDevicesDiskNames = new Dictionary<string, IEnumerable<string>>();

        /// <summary>
        /// Drops both caches so the next GetDevices call and the next disk-name lookups query WMI
        /// again; WinUSBManager's window calls this on device arrival and on removal.
        /// </summary>
        public static void RefreshDevices()
        {
            _connectedDevices = null;
            _connectedDevicesDiskNames.Clear();
        }

        /// <summary>
        /// Returns the cached list, building it first when the cache is null. On any exception the
        /// cache is set back to null and an empty sequence is returned, so a partly built list is
        /// never kept.
        /// </summary>
        public static IEnumerable<USBDevice> GetDevices(ILog logger)
        {
            try
            {
                if (_connectedDevices == null)
                {
                    _connectedDevices = new List<USBDevice>();
                    // Drives with interface type USB, HDC or SCSI are considered; only SCSI takes
                    // the controller branch below, while HDC and USB both go through hub matching.
                    using (var diskQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType = 'USB' OR InterfaceType = 'HDC' OR InterfaceType = 'SCSI'"))
                    {
                        using (var queryCollection = diskQuery.Get())
                        {
                            foreach (ManagementObject diskDrive in queryCollection)
                            {
                                string deviceID = (string)diskDrive["DeviceID"];
                                string interfaceType = (string)diskDrive["InterfaceType"];
                                // The disk's PNP id is passed through Device.GetDeviceSerialFromId
                                // and split on '&', so that each piece can be compared with hub
                                // serials on its own.
                                var diskDeviceSerials = Device.GetDeviceSerialFromId((string)diskDrive["PNPDeviceID"]).Split('&');
                                logger.Log($"Device found. System properties\n{AddPropertiesToLog(diskDrive.SystemProperties, SYSTEM_PROPS_TO_LOG,  "\n")}");
                                logger.Log($"Properties\n{AddPropertiesToLog(diskDrive.Properties, PROPS_TO_LOG, "\n")}");
                                using (var relatedPnPEntityCollection = diskDrive.GetRelated("Win32_PnPEntity"))
                                {
                                    foreach (var pnpEntity in relatedPnPEntityCollection)
                                    {
                                        // SCSI drives follow the Win32_SCSIController association;
                                        // every other interface type follows Win32_USBController.
                                        using (var relatedCollection = CreateManagementObjectCollectionForPnPEntity((ManagementObject)pnpEntity, interfaceType))
                                        {
                                            var managementObjects = relatedCollection.Cast<ManagementObject>().ToList();

                                            if (interfaceType.Equals("SCSI", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // For SCSI the first related controller is taken as
                                                // the device; a PnP entity with no controller is
                                                // skipped and the next one is tried.
                                                var controller = managementObjects.FirstOrDefault();
                                                if (controller != null)
                                                {
                                                    logger.Log("SCSI drive is found");
                                                    _connectedDevices.Add(new USBDevice(deviceID, (string)controller["DeviceID"],
                                                        (string)diskDrive["PNPDeviceID"], (string)controller["PNPDeviceID"], (string)diskDrive["Description"], logger));
                                                    // Leaves the PnP-entity loop, so each disk drive
                                                    // gets at most one entry.
                                                    break;
                                                }

                                                continue;
                                            }

                                            // An exact serial match wins. A hub whose serial only
                                            // starts with a serial piece is kept as a fallback,
                                            // and a later prefix match replaces an earlier one.
                                            // Example: with pieces "ABC" and "0", a hub serial
                                            // "ABC" matches exactly, while "ABC1" matches only by
                                            // prefix.
                                            ManagementObject usbDrive = null;
                                            ManagementObject usbDriveDeviceIdStartWith = null;
                                            foreach (var controller in managementObjects)
                                            {
                                                using (var relatedUSBHubCollection = controller.GetRelated("Win32_USBHub"))
                                                {
                                                    foreach (var item in relatedUSBHubCollection.Cast<ManagementObject>())
                                                    {
                                                        var hubDevoceId = Device.GetDeviceSerialFromId((string)item["DeviceID"]);
                                                        foreach (var diskDeviceSerial in diskDeviceSerials)
                                                        {
                                                            if (hubDevoceId.Equals(diskDeviceSerial, StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                usbDrive = item;
                                                                // Ends the scan of serial pieces for this hub only;
                                                                // the remaining hubs of the controller are still
                                                                // visited.
                                                                break;
                                                            }

                                                            if (hubDevoceId.StartsWith(diskDeviceSerial, StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                usbDriveDeviceIdStartWith = item;
                                                            }
                                                        }
                                                    }
                                                }
                                                // Once an exact match exists, no further controllers
                                                // are examined.
                                                if (usbDrive != null)
                                                {
                                                    break;
                                                }
                                            }

                                            if (usbDrive != null)
                                            {
                                                logger.Log("USB drive is found");
                                                _connectedDevices.Add(new USBDevice(deviceID, (string)usbDrive["DeviceID"],
                                                    (string)diskDrive["PNPDeviceID"], (string)usbDrive["PNPDeviceID"], (string)diskDrive["Description"], logger));
                                                // As with SCSI, a disk gets at most one entry; if
                                                // neither kind of match was found, the next PnP
                                                // entity is tried.
                                                break;
                                            }
                                            else if(usbDriveDeviceIdStartWith != null)
                                            {
                                                logger.Log("USB drive is found by 'starts with' drive serial comparison");
                                                _connectedDevices.Add(new USBDevice(deviceID, (string)usbDriveDeviceIdStartWith["DeviceID"],
                                                    (string)diskDrive["PNPDeviceID"], (string)usbDriveDeviceIdStartWith["PNPDeviceID"], (string)diskDrive["Description"], logger));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return _connectedDevices;
            }
            catch (Exception e)
            {
                _connectedDevices = null;
                logger.Log("Error on getting usb devices");
                logger.Log(e);
                return Enumerable.Empty<USBDevice>();
            }
        }

        /// <summary>
        /// Picks the controller association to follow, testing interfaceType case-insensitively in
        /// the same way GetDevices does.
        /// </summary>
        private static ManagementObjectCollection CreateManagementObjectCollectionForPnPEntity(ManagementObject pnPEntity, string interfaceType)
        {
            if (interfaceType.Equals("SCSI", StringComparison.OrdinalIgnoreCase))
            {
                return pnPEntity.GetRelated("Win32_SCSIController");
            }

            return pnPEntity.GetRelated("Win32_USBController");
        }

        /// <summary>
        /// GetDevices passes the disk's DeviceID as physicalDriveNumber, the hub or controller
        /// DeviceID and PNP id as deviceID and pnpDeviceID, and the disk's own PNP id as
        /// discDrivePnpDeviceID.
        /// </summary>
        public USBDevice(string physicalDriveNumber, string deviceID, string discDrivePnpDeviceID, string pnpDeviceID, string description, ILog logger)
        {
            this.PhysicalDriveNumber = physicalDriveNumber;
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
            this.DiscDrivePnpDeviceID = discDrivePnpDeviceID;
            this.Description = description;
            this._logger = logger;
        }

        /// <summary>
        /// Returns the logical drive names on this physical drive. As a side effect it sets
        /// DiskDeviceId, which WinUSBManager.GetDeviceParameters reads afterwards. Any exception
        /// yields an empty sequence.
        /// </summary>
        public IEnumerable<string> GetDiskNames_andFillDiskDeviceId()
        {                       
            try
            {                
                // If Device.Get finds nothing for the PNP id, the device is treated as absent: it
                // gets no names and DiskDeviceId is cleared.
                using (var device = Device.Get(PnpDeviceID))
                {
                    if (device == null)
                    {
                        DiskDeviceId = null;
                        return Enumerable.Empty<string>();
                    }
                    else
                    {
                        DiskDeviceId = PnpDeviceID;                        
                    }
                }

                IEnumerable<string> diskNames = null;
                if (!_connectedDevicesDiskNames.TryGetValue(PhysicalDriveNumber, out diskNames))
                {
                    // The cached value is a deferred SelectMany. GetPartitions has already run and
                    // returned a list, but GetDisks queries WMI again each time the cached
                    // sequence is enumerated. For a drive with partitions P0 and P1, the result is
                    // the logical disks of P0 followed by those of P1.
                    diskNames = GetPartitions(PhysicalDriveNumber, _logger).SelectMany(partition => GetDisks(partition, _logger), (partition, disk) => disk);
                    _connectedDevicesDiskNames.Add(PhysicalDriveNumber, diskNames);
                }

                return diskNames;
            }
            catch (Exception ex)
            {
                _logger.Log($"Error on getting disk names for usb device {this.PnpDeviceID}");
                _logger.Log(ex);
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Finds the Win32_DiskDrive DeviceIDs whose PNPDeviceID equals childDeviceId; any failure
        /// is logged and gives an empty sequence.
        /// </summary>
        private static IEnumerable<string> GetDrives(string childDeviceId, ILog logger)
        {
            try
            {
                using (var drivesCollection = CreateManagementObjectSearcherForDevice(childDeviceId))
                {
                    return GetChildIds(drivesCollection);
                }
            }
            catch (Exception ex)
            {
                logger.Log($"Error on getting drives for usb device {childDeviceId}");
                logger.Log(ex);
                return Enumerable.Empty<string>();
            }
        }

        private static ManagementObjectSearcher CreateManagementObjectSearcherForDevice(string childDeviceId)
        {
            // Backslashes are doubled because WQL string literals treat the backslash as an
            // escape; a PNP id A\B becomes 'A\\B' in the query.
            return new ManagementObjectSearcher($"SELECT DeviceID FROM Win32_DiskDrive WHERE PNPDeviceID='{childDeviceId.Replace("\\", "\\\\")}'");
        }

        /// <summary>
        /// Lists the partition DeviceIDs of the given disk. An exception is logged and gives an
        /// empty sequence, which leaves the disk with no names.
        /// </summary>
        private static IEnumerable<string> GetPartitions(string physicalDriveNumber, ILog logger)
        {
            try
            {
                using (var partitionCollection =  CreateManagementObjectSearcherForDrive(physicalDriveNumber))
                {
                    return GetChildIds(partitionCollection);
                }
            }
            catch (Exception ex)
            {
                logger.Log($"Error on getting partitions for usb device {physicalDriveNumber}");
                logger.Log(ex);
                return Enumerable.Empty<string>();
            }
        }

        private static ManagementObjectSearcher CreateManagementObjectSearcherForDrive(string physicalDriveNumber)
        {
            // The doubled braces in the interpolated string produce the literal braces of the WQL
            // object path.
            return new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{physicalDriveNumber}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition");
        }

        /// <summary>
        /// Logical disk DeviceIDs for one partition; these are the drive names that WinUSBManager
        /// compares against.
        /// </summary>
        private static IEnumerable<string> GetDisks(string partitionId, ILog logger)
        {
            try
            {
                using (var diskCollection = CreateManagementObjectSearcherForPartition(partitionId))
                {
                    return GetChildIds(diskCollection);
                }
            }
            catch (Exception ex)
            {
                logger.Log($"Error on getting disks for usb device {partitionId}");
                logger.Log(ex);
                return Enumerable.Empty<string>();
            }
        }

        private static ManagementObjectSearcher CreateManagementObjectSearcherForPartition(string partitionId)
        {
            return new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partitionId}'}} WHERE AssocClass=Win32_LogicalDiskToPartition");
        }

        /// <summary>
        /// ToList materializes the ids before the using block disposes the collection, so callers
        /// never enumerate a disposed result.
        /// </summary>
        private static IEnumerable<string> GetChildIds(ManagementObjectSearcher searcher)
        {
            using (var collection = searcher.Get())
            {
                return collection.Cast<ManagementObject>().Select(it => (string)it["DeviceID"]).ToList();
            }
        }

        /// <summary>
        /// Property names written to the log for every drive found; PROPS_TO_LOG lists the regular
        /// properties.
        /// </summary>
        private static string[] SYSTEM_PROPS_TO_LOG = new string[] { "__CLASS", "__PATH" };
        private static string[] PROPS_TO_LOG = new string[] { "Caption", "DeviceID", "InterfaceType", "PNPDeviceID", "SerialNumber" };

        /// <summary>
        /// Builds one "Name: Value" line per requested property. A name that throws when read is
        /// left out silently, so the result is an empty string if none can be read.
        /// </summary>
        private static string AddPropertiesToLog(PropertyDataCollection props, string[] propNames, string separator = "\n")
        {
            string log = "";
            foreach (var propName in propNames)
            {
                try
                {
                    log += $"{props[propName].Name}: {props[propName].Value}{separator}";
                }
                catch { }
            }
            return log;
        }

        /// <summary>
        /// Copies every property of each object into its own name-to-value dictionary, producing
        /// one dictionary per object in collection order.
        /// </summary>
        private static List<Dictionary<string, object>> GetWMIObjectsPropValues(ManagementObjectCollection collection)
        {
            List<Dictionary<string, object>> logs = new List<Dictionary<string, object>>();
            foreach (ManagementObject obj in collection)
            {
                var log = new Dictionary<string, object>();
                foreach (var prop in obj.Properties)
                {
                    log.Add(prop.Name, prop.Value);
                }
                logs.Add(log);
            }
            return logs;
        }

    }
}
