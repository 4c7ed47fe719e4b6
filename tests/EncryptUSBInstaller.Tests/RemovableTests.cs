using RenleNo.Removable;
using RenleNo.Utils;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class RemovableTests
    {
        private const string UsbId = @"USB\VID_0781&PID_5567\4C530001231218115321";
        private const string DiskId = @"USBSTOR\DISK&VEN_SANDISK&PROD_CRUZER&REV_1.00\4C5300012312&0";

        /// <summary>
        /// The rules both managers share. They are not disposed: Mono cannot destroy their
        /// notification window that way.
        /// </summary>
        private static void AssertSharedRules(USBManager manager)
        {
            Assert.Equal("0781", manager.GetDeviceVidFromDeviceId(UsbId));
            Assert.Equal("5567", manager.GetDevicePidFromDeviceId(UsbId));
            Assert.Equal("4C530001231218115321", manager.GetDeviceSerialFromId(UsbId));
            Assert.Equal("NOSLASH", manager.GetDeviceSerialFromId("NOSLASH"));

            // Blank ids give null; a missing tag or a value cut short give "".
            Assert.Null(manager.GetDeviceVidFromDeviceId(" "));
            Assert.Null(manager.GetDeviceSerialFromId(""));
            Assert.Equal("", manager.GetDeviceVidFromDeviceId(DiskId));
            Assert.Equal("", manager.GetDevicePidFromDeviceId(@"USB\VID_0781&PID_55"));

            // Under Mono WMI finds no USB device, so no drive is offered.
            Assert.Empty(manager.GetSupportedDrives());
        }

        [Fact]
        public void BeldaRelManagerReadsTheDeviceIdParts()
        {
            var manager = new BeldaRel.Removable.WinUSBManager(new NoLoggingLogger());
            AssertSharedRules(manager);
            Assert.Equal("SANDISK", manager.GetDeviceManufacturerFromId(DiskId));
            Assert.Equal("CRUZER", manager.GetDeviceModelFromId(DiskId));
            Assert.Equal("1.00", manager.GetDeviceRevisionFromId(DiskId));
            // Here a value with no '&' after it, or a revision cut short, gives "".
            Assert.Equal("", manager.GetDeviceManufacturerFromId(@"USBSTOR\DISK&VEN_SANDISK"));
            Assert.Equal("", manager.GetDeviceRevisionFromId(@"USBSTOR\DISK&REV_1."));
        }

        [Fact]
        public void RenleNoManagerReadsTheDeviceIdParts()
        {
            var manager = new RenleNo.Removable.WinUSBManager(new NoLoggingLogger());
            AssertSharedRules(manager);
            Assert.Equal("SANDISK", manager.GetDeviceManufacturerFromId(DiskId));
            Assert.Equal("CRUZER", manager.GetDeviceModelFromId(DiskId));
            Assert.Equal("1.00", manager.GetDeviceRevisionFromId(DiskId));
            // Here a missing vendor or model, or one with no '&' after it, gives null.
            Assert.Null(manager.GetDeviceManufacturerFromId(UsbId));
            Assert.Null(manager.GetDeviceModelFromId(@"USBSTOR\DISK&PROD_CRUZER"));
        }
    }
}
