// Stand-in for the vendor's HID SDK and the headset's HID interface, which this machine lacks. Its HID
// endpoints are those of devices.json as the audio stand-in last read it (handles 1, 2, ... in file
// order); the battery request is answered at once through the data callback with their battery.
using System;
using System.Linq;
using System.Text.Json;
using Cmedia;

namespace ElmeZa.UI.Driver
{
    public static class HIDSDK
    {
        public delegate void fp_NotifyEventHIDData(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData);

        public delegate void fp_NotifyEventHIDRemovalArrival(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr userData);

        public enum CmHIDEventID { CHE_DataReceived, CHE_Removal, CHE_Arrival }

        public struct CmValueEventCallbackHIDData
        {
            public fp_NotifyEventHIDData callback;
            public IntPtr userData;
        }

        public struct CmValueEventCallbackHIDRemovalArrival
        {
            public fp_NotifyEventHIDRemovalArrival callback;
            public IntPtr userData;
        }

        private static readonly IntPtr sdkHandle = new IntPtr(1);
        private static bool initialized;
        private static CmValueEventCallbackHIDData dataCallback;

        public static bool Initialize(out IntPtr sdkObj)
        {
            initialized = true;
            sdkObj = sdkHandle;
            return true;
        }

        public static void Uninitialize(IntPtr sdkObj)
        {
            initialized = false;
            dataCallback = default(CmValueEventCallbackHIDData);
        }

        private static JsonElement[] ReadHIDEndpoints(IntPtr sdkObj)
        {
            return initialized && sdkObj == sdkHandle ? XearSDK.HIDEndpoints : new JsonElement[0];
        }

        public static IntPtr[] GetHIDEndpoints(IntPtr sdkObj)
        {
            return Enumerable.Range(1, ReadHIDEndpoints(sdkObj).Length).Select(i => new IntPtr(i)).ToArray();
        }

        private static bool TryFindHIDEndpoint(IntPtr sdkObj, IntPtr hidEndpointObj, out JsonElement endpoint)
        {
            JsonElement[] endpoints = ReadHIDEndpoints(sdkObj);
            long index = hidEndpointObj.ToInt64() - 1;
            bool found = index >= 0 && index < endpoints.Length;
            endpoint = found ? endpoints[index] : default(JsonElement);
            return found;
        }

        public static string GetUSBDeviceInstanceID(IntPtr hidEndpointObj)
        {
            return TryFindHIDEndpoint(sdkHandle, hidEndpointObj, out JsonElement endpoint) ? endpoint.GetProperty("USBDeviceInstanceID").GetString() : null;
        }

        public static void SetDataCallback(IntPtr sdkObj, CmValueEventCallbackHIDData callback)
        {
            dataCallback = callback;
        }

        /// <summary>
        /// The stand-in's HID endpoints are never plugged or pulled, so this callback is never raised.
        /// </summary>
        public static void SetRemovalArrivalCallback(IntPtr sdkObj, CmValueEventCallbackHIDRemovalArrival callback)
        {
        }

        public static bool SendReport(IntPtr sdkObj, IntPtr hidEndpointObj, byte[] report)
        {
            if (!TryFindHIDEndpoint(sdkObj, hidEndpointObj, out JsonElement endpoint))
                return false;

            CmValueEventCallbackHIDData answerTo = dataCallback;
            if (report.Length >= 2 && report[0] == 0x55 && report[1] == 0x65 && answerTo.callback != null)
            {
                byte[] answer = { 0x55, 0x65, endpoint.GetProperty("BatteryPercentage").GetByte(), endpoint.GetProperty("ChargingState").GetByte() };
                NativeArray.Send(answer, mem => answerTo.callback(sdkObj, hidEndpointObj, CmHIDEventID.CHE_DataReceived, mem, answer.Length, answerTo.userData));
            }
            return true;
        }
    }
}
