// Stand-in for the vendor's firmware-update SDK (Cmedia.FirmwareUpdateSDK) and the dongle (TX) and
// headset (RX) that it updates, which this machine lacks. Its devices come from CmFirmwareUpdateSDK.json
// beside this assembly; its .fot files are text lines "ProjectID=<guid>" and "FirmwareVersion=<text>".
// An update sends its states and progress to the event callback, then keeps the file's version as that
// side's for as long as the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Cmedia
{
    public static class FirmwareUpdateSDK
    {
        public enum CmErr { CE_Success, CE_NotInitialized, CE_InvalidParameter, CE_FileError, CE_DeviceError, CE_UpdateError }

        public enum CmCallbackType { CCT_FirmwareUpdatingState, CCT_FirmwareDataTransmittedRatio, CCT_Log }

        public enum CmDataType { CDT_Int, CDT_Float, CDT_String }

        public enum CmFirmwareUpdatingState { CFUS_Preparing, CFUS_Transmitting, CFUS_Finished, CFUS_Failed }

        public enum CmFirmwareIC { CFI_CM2206 }

        public enum CmFirmwareType { CFT_TXDevice = 2, CFT_RXDevice = 3 }

        public class EventSettings
        {
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        public delegate void CmFuncPtrCallback(CmCallbackType cbType, Guid reserved, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat);

        private class Firmware
        {
            public int FirmwareType { get; set; }
            public Guid ProjectID { get; set; }
            public string FirmwareVersion { get; set; }
        }

        private class Device
        {
            public Guid DeviceID { get; set; }
            public string VID { get; set; }
            public string PID { get; set; }
            public float BatteryLevel { get; set; }
            public int BatteryStatus { get; set; }
            public List<Firmware> Firmware { get; set; }
        }

        private static List<Device> devices;
        private static bool initialized;
        private static EventSettings eventSettings;
        private static EventSettings logSettings;

        public static bool Initialize(out CmErr err)
        {
            // Read once, so that an updated version outlives the window that updated it.
            if (devices == null)
            {
                string path = Path.Combine(Path.GetDirectoryName(typeof(FirmwareUpdateSDK).Assembly.Location), "CmFirmwareUpdateSDK.json");
                devices = JsonSerializer.Deserialize<List<Device>>(File.ReadAllText(path));
            }
            initialized = true;
            return Done("Initialize", CmErr.CE_Success, out err);
        }

        public static bool Deinitialize(out CmErr err)
        {
            Done("Deinitialize", CmErr.CE_Success, out err);
            initialized = false;
            eventSettings = null;
            logSettings = null;
            return true;
        }

        public static bool SetEventSettings(EventSettings settings, out CmErr err)
        {
            eventSettings = settings?.Callback == null ? null : settings;
            return Done("SetEventSettings", Result(true), out err);
        }

        public static bool SetLogSettings(EventSettings settings, out CmErr err)
        {
            logSettings = settings?.Callback == null ? null : settings;
            return Done("SetLogSettings", Result(true), out err);
        }

        /// <summary>
        /// Writes the call and its outcome through the log callback, when one is set.
        /// </summary>
        private static bool Done(string call, CmErr result, out CmErr err)
        {
            err = result;
            Send(logSettings, CmCallbackType.CCT_Log, CmDataType.CDT_String, new[] { $"FirmwareUpdateSDK.{call}: {result}" });
            return result == CmErr.CE_Success;
        }

        private static void Send(EventSettings settings, CmCallbackType cbType, CmDataType datType, Array data)
        {
            if (settings != null)
                NativeArray.Send(data, mem => settings.Callback(cbType, Guid.Empty, datType, data.Length, mem, settings.UserData));
        }

        private static void SendState(CmFirmwareUpdatingState state)
        {
            Send(eventSettings, CmCallbackType.CCT_FirmwareUpdatingState, CmDataType.CDT_Int, new[] { (int)state });
        }

        /// <summary>
        /// The file's "key=value" lines, or null when it cannot be read.
        /// </summary>
        private static Dictionary<string, string> ReadFotFile(string fotPath)
        {
            if (!File.Exists(fotPath))
                return null;
            return File.ReadAllLines(fotPath).Select(line => line.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim());
        }

        public static bool GetProperty(string fotPath, string prop, out Guid[] value, out CmErr err, CmFirmwareIC icType)
        {
            bool ok = GetProperty(fotPath, prop, out string[] text, out err, icType);
            value = ok && text.All(t => Guid.TryParse(t, out _)) ? text.Select(Guid.Parse).ToArray() : new Guid[0];
            return ok;
        }

        public static bool GetProperty(string fotPath, string prop, out string[] value, out CmErr err, CmFirmwareIC icType)
        {
            Dictionary<string, string> fot = ReadFotFile(fotPath);
            value = fot != null && fot.TryGetValue(prop, out string text) ? new[] { text } : new string[0];
            return Done($"GetProperty({Path.GetFileName(fotPath)}, {prop})", fot == null && initialized ? CmErr.CE_FileError : Result(true), out err);
        }

        public static bool GetDevices(int vid, int pid, out Guid[] deviceGuids, out CmErr err)
        {
            deviceGuids = !initialized ? new Guid[0] : devices.Where(d => Convert.ToInt32(d.VID, 16) == vid && Convert.ToInt32(d.PID, 16) == pid).Select(d => d.DeviceID).ToArray();
            return Done($"GetDevices({vid:X4}, {pid:X4})", Result(true), out err);
        }

        private static Device FindDevice(Guid device)
        {
            return initialized ? devices.Find(d => d.DeviceID == device) : null;
        }

        /// <summary>
        /// CE_NotInitialized before Initialize; else success when what the call asks for is found.
        /// </summary>
        private static CmErr Result(bool found)
        {
            return !initialized ? CmErr.CE_NotInitialized : found ? CmErr.CE_Success : CmErr.CE_InvalidParameter;
        }

        /// <summary>
        /// One value per asked type, read by pick from that side's firmware.
        /// </summary>
        private static bool GetFirmwareProperty<T>(Guid device, string prop, Func<Firmware, T> pick, out T[] value, out CmErr err, CmFirmwareType[] types)
        {
            Device dev = FindDevice(device);
            Firmware[] sides = dev == null ? new Firmware[0] : types.Select(t => dev.Firmware.Find(f => f.FirmwareType == (int)t)).ToArray();
            bool found = dev != null && sides.All(s => s != null);
            value = found ? sides.Select(pick).ToArray() : new T[0];
            return Done($"GetProperty({device}, {prop})", Result(found), out err);
        }

        public static bool GetProperty(Guid device, string prop, out Guid[] value, out CmErr err, CmFirmwareType[] types)
        {
            return GetFirmwareProperty(device, prop, f => f.ProjectID, out value, out err, types);
        }

        public static bool GetProperty(Guid device, string prop, out string[] value, out CmErr err, CmFirmwareType[] types)
        {
            return GetFirmwareProperty(device, prop, f => f.FirmwareVersion, out value, out err, types);
        }

        public static bool GetProperty(Guid device, string prop, out int[] value, out CmErr err, CmFirmwareType[] types)
        {
            return GetFirmwareProperty(device, prop, f => f.FirmwareType, out value, out err, types);
        }

        /// <summary>
        /// "BatteryLevel", from 0 to 1.
        /// </summary>
        public static bool GetProperty(Guid device, string prop, out float value, out CmErr err)
        {
            Device dev = FindDevice(device);
            value = dev?.BatteryLevel ?? 0;
            return Done($"GetProperty({device}, {prop})", Result(dev != null), out err);
        }

        /// <summary>
        /// "BatteryStatus": 0 RX not connected, 1 on battery, 2 charging, 3 full.
        /// </summary>
        public static bool GetProperty(Guid device, string prop, out int value, out CmErr err)
        {
            Device dev = FindDevice(device);
            value = dev?.BatteryStatus ?? 0;
            return Done($"GetProperty({device}, {prop})", Result(dev != null), out err);
        }

        /// <summary>
        /// Blocks until the update ends. The file's ProjectID picks the side; an RX update needs the RX
        /// connected.
        /// </summary>
        public static bool StartUpdating(Guid device, string fotPath, int timeoutMs, out CmErr err)
        {
            Device dev = FindDevice(device);
            Dictionary<string, string> fot = ReadFotFile(fotPath);
            if (dev == null || fot == null)
                return Done("StartUpdating", dev == null ? Result(false) : CmErr.CE_FileError, out err);

            SendState(CmFirmwareUpdatingState.CFUS_Preparing);
            Firmware side = fot.TryGetValue("ProjectID", out string projectID) && Guid.TryParse(projectID, out Guid id) ? dev.Firmware.Find(f => f.ProjectID == id) : null;
            if (side == null || (side.FirmwareType == (int)CmFirmwareType.CFT_RXDevice && dev.BatteryStatus == 0))
            {
                SendState(CmFirmwareUpdatingState.CFUS_Failed);
                return Done("StartUpdating", side == null ? CmErr.CE_UpdateError : CmErr.CE_DeviceError, out err);
            }

            SendState(CmFirmwareUpdatingState.CFUS_Transmitting);
            for (int step = 0; step <= 10; step++)
            {
                Send(eventSettings, CmCallbackType.CCT_FirmwareDataTransmittedRatio, CmDataType.CDT_Float, new[] { step / 10f });
                Thread.Sleep(200);
            }
            side.FirmwareVersion = fot.TryGetValue("FirmwareVersion", out string version) ? version : side.FirmwareVersion;
            SendState(CmFirmwareUpdatingState.CFUS_Finished);
            return Done("StartUpdating", CmErr.CE_Success, out err);
        }

        public static bool ToCSWrappedArray(CmDataType datType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            switch (datType)
            {
                case CmDataType.CDT_Int:
                    csArrDat = NativeArray.ReadInts(arrDat, arrLen).Select(state => (CmFirmwareUpdatingState)state).ToArray();
                    break;
                case CmDataType.CDT_Float:
                    csArrDat = NativeArray.ReadFloats(arrDat, arrLen);
                    break;
                default:
                    csArrDat = NativeArray.ReadStrings(arrDat, arrLen);
                    break;
            }
            return true;
        }
    }
}
