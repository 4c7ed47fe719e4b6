using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class RemovableTests
    {
        private const string UsbId = @"USB\VID_0781&PID_5567\4C530001231218115321";
        private const string DiskId = @"USBSTOR\DISK&VEN_SANDISK&PROD_CRUZER&REV_1.00\4C5300012312&0";

        [Fact]
        public void BeldaRelManagerReadsTheDeviceIdParts()
        {
            // Not disposed: Mono cannot destroy the notification window this way.
            var manager = new BeldaRel.Removable.WinUSBManager(new RenleNo.Utils.NoLoggingLogger());
            Assert.Equal("0781", manager.GetDeviceVidFromDeviceId(UsbId));
            Assert.Equal("5567", manager.GetDevicePidFromDeviceId(UsbId));
            Assert.Equal("SANDISK", manager.GetDeviceManufacturerFromId(DiskId));
            Assert.Equal("CRUZER", manager.GetDeviceModelFromId(DiskId));
            Assert.Equal("1.00", manager.GetDeviceRevisionFromId(DiskId));
            Assert.Equal("4C530001231218115321", manager.GetDeviceSerialFromId(UsbId));
            Assert.Equal("NOSLASH", manager.GetDeviceSerialFromId("NOSLASH"));

            // Blank ids give null; a missing tag, a value cut short or no '&' after it give "".
            Assert.Null(manager.GetDeviceVidFromDeviceId(" "));
            Assert.Null(manager.GetDeviceSerialFromId(""));
            Assert.Equal("", manager.GetDeviceVidFromDeviceId(DiskId));
            Assert.Equal("", manager.GetDevicePidFromDeviceId(@"USB\VID_0781&PID_55"));
            Assert.Equal("", manager.GetDeviceRevisionFromId(@"USBSTOR\DISK&REV_1."));
            Assert.Equal("", manager.GetDeviceManufacturerFromId(@"USBSTOR\DISK&VEN_SANDISK"));

            // Under Mono WMI finds no USB device, so no drive is offered.
            Assert.Empty(manager.GetSupportedDrives());
        }

        [Fact]
        public void RenleNoManagerReadsTheDeviceIdParts()
        {
            // Not disposed: Mono cannot destroy the notification window this way.
            var manager = new RenleNo.Removable.WinUSBManager(new RenleNo.Utils.NoLoggingLogger());
            Assert.Equal("0781", manager.GetDeviceVidFromDeviceId(UsbId));
            Assert.Equal("5567", manager.GetDevicePidFromDeviceId(UsbId));
            Assert.Equal("SANDISK", manager.GetDeviceManufacturerFromId(DiskId));
            Assert.Equal("CRUZER", manager.GetDeviceModelFromId(DiskId));
            Assert.Equal("1.00", manager.GetDeviceRevisionFromId(DiskId));
            Assert.Equal("4C530001231218115321", manager.GetDeviceSerialFromId(UsbId));

            // Here a missing vendor or model, or one with no '&' after it, gives null.
            Assert.Null(manager.GetDeviceVidFromDeviceId(""));
            Assert.Equal("", manager.GetDeviceVidFromDeviceId(DiskId));
            Assert.Equal("", manager.GetDevicePidFromDeviceId(@"USB\VID_0781&PID_55"));
            Assert.Null(manager.GetDeviceManufacturerFromId(UsbId));
            Assert.Null(manager.GetDeviceModelFromId(@"USBSTOR\DISK&PROD_CRUZER"));

            Assert.Empty(manager.GetSupportedDrives());
        }
    }
}
