/*
 * Checks USBDeviceUtils.HasUSBReceiver against a device list built in the test and swapped in for
 * DeviceList.Local. A receiver must have both the manufacturer RainClassroom and the product USB
 * Receiver R1, compared ignoring case. A device whose manufacturer can't be read is skipped, and
 * the search goes on. On a match the version out value is 0.1, otherwise it is null.
 */
using System.Collections.Generic;
using System.IO;
using HidSharp;
using Rain;
using Xunit;

namespace RainClassroom.Tests
{
    public class USBDeviceUtilsTests
    {
        /// <summary>
        /// A HID device whose manufacturer read throws IOException when the maker is null, and
        /// which always fails to open. The product name doubles as its path and friendly name.
        /// </summary>
        class Hid : HidDevice
        {
            readonly string _maker, _product;
            public Hid(string maker, string product) { _maker = maker; _product = product; }
            public override string GetManufacturer(GetStringFlags flags) => _maker ?? throw new IOException();
            public override string GetProductName(GetStringFlags flags) => _product;
            protected override DeviceStream OpenDeviceDirectly(OpenConfiguration c) => throw new IOException();
            public override string GetFileSystemName() => "";
            public override string GetFriendlyName() => _product;
            public override int GetMaxFeatureReportLength() => 0;
            public override int GetMaxInputReportLength() => 0;
            public override int GetMaxOutputReportLength() => 0;
            public override string DevicePath => _product;
            public override int ProductID => 1;
            public override int ReleaseNumberBcd => 1;
            public override int VendorID => 1;
        }

        /// <summary>
        /// A device list that returns exactly the devices given to it.
        /// </summary>
        class Devices : DeviceList
        {
            readonly Device[] _devices;
            public Devices(params Device[] devices) { _devices = devices; }
            public override IEnumerable<Device> GetAllDevices() => _devices;
            public override bool AreDriversBeingInstalled => false;
        }

        static bool Find(out string version, params Device[] devices)
        {
            // Local is replaced through its non-public setter by reflection. The saved list is put
            // back in finally, so later code sees the real devices again.
            var local = typeof(DeviceList).GetProperty("Local");
            object saved = local.GetValue(null);
            local.GetSetMethod(true).Invoke(null, new object[] { new Devices(devices) });
            try { return USBDeviceUtils.HasUSBReceiver(out version); }
            finally { local.GetSetMethod(true).Invoke(null, new[] { saved }); }
        }

        [Fact]
        public void ReceiverIsFoundByBothNamesIgnoringCasePastUnreadableDevices()
        {
            // The keyboard's manufacturer read throws, yet the receiver after it, named in lower
            // case, is still found.
            Assert.True(Find(out string version, new Hid(null, "Keyboard"), new Hid("rainclassroom", "usb receiver r1")));
            Assert.Equal("0.1", version);
        }

        [Fact]
        public void OneMatchingNameIsNotEnough()
        {
            // The first device has the right maker but product R2. The second has the right
            // product but another maker. Neither counts.
            Assert.False(Find(out string version, new Hid("RainClassroom", "USB Receiver R2"), new Hid("Other", "USB Receiver R1")));
            Assert.Null(version);
        }
    }
}
