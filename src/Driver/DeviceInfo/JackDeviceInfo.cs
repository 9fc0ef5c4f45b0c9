using System;
using System.Collections.Generic;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.Driver.DeviceInfo
{
    /// <summary>
    /// One audio endpoint as RebuildAllDeviceList read it from the SDK.
    /// </summary>
    public class JackDeviceInfo
    {
        public Guid audEndptUID;
        public string instanceID;
        public string usbDeviceInstanceID;
        public string friendlyName;
        public CmDataFlow dataFlow;
        public int channelCount;
        public bool isCMDevice;
        public List<CmLicenseCategory> licenseCategoryList = new List<CmLicenseCategory>();

        /// <summary>
        /// The HID endpoint of the same USB device, or IntPtr.Zero.
        /// </summary>
        public IntPtr HeadTrackingHIDObj = IntPtr.Zero;
    }
}
