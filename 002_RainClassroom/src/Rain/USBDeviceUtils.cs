/*
 * Scans local HID devices, optionally limited by vendor ID, for the first one whose manufacturer
 * and product name match the receiver strings case-insensitively, and reports its release number.
 * Any exception is swallowed, so a failure looks the same as no receiver: false, with
 * deviceVersion left null.
 */
using System;
using System.Collections.Generic;
using HidSharp;

namespace Rain
{
    class USBDeviceUtils
    {
        public static Boolean HasUSBReceiver(out String deviceVersion, Int32? vendorID = null)
        {
            // The out parameter is assigned first so every return path, including the catch,
            // leaves it null unless a match is found.
            deviceVersion = null;
            Boolean result = false;

            try
            {
                //DeviceList需要用到VendorID筛选USB设备
                IEnumerable<HidDevice> hidDevices = 
                    DeviceList.Local.GetHidDevices(vendorID);
                if (hidDevices != null)
                {
                    var devList = new List<HidDevice>(hidDevices);
                    for (int i = 0; i < devList.Count; i++)
                    {
                        // Null entries are skipped before their properties are read.
                        if (devList[i] != null
                            && String.Equals(devList[i].Manufacturer, 
                            "RainClassroom", 
                            StringComparison.OrdinalIgnoreCase)
                            && String.Equals(devList[i].ProductName, "USB Receiver R1", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first matching device is reported; the loop stops here.
                            deviceVersion = devList[i].ReleaseNumber.ToString();
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                //do nothing
            }

            return result;
        }
    }
}
