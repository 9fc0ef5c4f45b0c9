// Stand-in for the vendor's audio SDK (Cmedia.XearSDK) and the audio driver under it, which drive a USB
// headset that this machine lacks. It keeps each endpoint's properties in memory, loaded from
// devices.json beside this assembly, and raises the SDK's callback when a value really changes. An edit
// of devices.json while it runs stands for the system's own changes: a device plugged or pulled, another
// program's volume, the foreground program. It checks no licence: ActivateLicense always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Cmedia
{
    public static class XearSDK
    {
        public enum CmErr { CE_Success, CE_NotInitialized, CE_InvalidParameter, CE_NotFound, CE_LicenseRefused }

        public enum CmCallbackType { CCT_Unknown, CCT_DeviceState, CCT_DefaultDevice, CCT_DefaultFormat, CCT_DeviceVolume, CCT_EffectValue, CCT_AudioSession, CCT_Foreground }

        public enum CmDataType { CDT_Int, CDT_Float, CDT_String, CDT_ProcessInfo }

        public enum CmDeviceState { CDS_Active, CDS_NotPresent }

        public enum CmDataFlow { CDF_Render, CDF_Capture }

        public enum CmLicenseCategory { CLC_Basic, CLC_VirtualSurround, CLC_NoiseGate, CLC_Compressor, CLC_LDR, CLC_AINoiseReduction, CLC_AIMagicVoice }

        public struct ProcessInfo
        {
            public string FilePath;
        }

        public struct ChannelVolume
        {
            public int Channel;
            public float Volume;
        }

        public class EventSettings
        {
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        public delegate void CmFuncPtrCallback(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat);

        private class Endpoint
        {
            public bool Present;
            public Dictionary<string, object> Props;

            public Endpoint Copy()
            {
                return new Endpoint { Present = Present, Props = Props.ToDictionary(p => p.Key, p => p.Value is Array a ? a.Clone() : p.Value) };
            }
        }

        private struct PendingEvent
        {
            public CmCallbackType Type;
            public Guid UID;
            public CmDataType DataType;
            public Array Data;
        }

        private static readonly object sync = new object();
        private static readonly string deviceFileDir = Path.GetDirectoryName(typeof(XearSDK).Assembly.Location);
        private static readonly string deviceFilePath = Path.Combine(deviceFileDir, "devices.json");

        /// <summary>
        /// live holds the values the program sees; loaded is the file as last read, so that an edit
        /// changes only what it touches.
        /// </summary>
        private static Dictionary<Guid, Endpoint> live;
        private static Dictionary<Guid, Endpoint> loaded;
        private static string foregroundProcess;
        private static EventSettings eventSettings;
        private static FileSystemWatcher watcher;
        private static Timer reloadTimer;

        /// <summary>
        /// The HID endpoints of devices.json as last read, for the HID stand-in.
        /// </summary>
        internal static JsonElement[] HIDEndpoints = new JsonElement[0];

        /// <summary>
        /// Reads devices.json whole; throws when it cannot be read or a part is missing.
        /// </summary>
        private static Dictionary<Guid, Endpoint> ReadDeviceFile(out string foreground, out JsonElement[] hidEndpoints)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(deviceFilePath)))
            {
                JsonElement root = doc.RootElement.Clone();
                foreground = root.GetProperty("ForegroundProcess").GetString();
                hidEndpoints = root.GetProperty("HIDEndpoints").EnumerateArray().ToArray();
                return ParseEndpoints(root);
            }
        }

        private static Dictionary<Guid, Endpoint> ParseEndpoints(JsonElement root)
        {
            var result = new Dictionary<Guid, Endpoint>();
            foreach (JsonElement element in root.GetProperty("Endpoints").EnumerateArray())
            {
                var props = new Dictionary<string, object>();
                foreach (JsonProperty p in element.EnumerateObject().Where(p => p.Name != "UID" && p.Name != "Present"))
                {
                    if (p.Value.ValueKind == JsonValueKind.String)
                        props[p.Name] = p.Value.GetString();
                    else if (p.Name == "VolumeLevelScalar")
                        props[p.Name] = p.Value.EnumerateArray().Select(v => v.GetSingle()).ToArray();
                    else if (p.Value.ValueKind == JsonValueKind.Array)
                        props[p.Name] = p.Value.EnumerateArray().Select(v => v.GetInt32()).ToArray();
                    else
                        props[p.Name] = p.Value.GetInt32();
                }
                result[element.GetProperty("UID").GetGuid()] = new Endpoint { Present = element.GetProperty("Present").GetBoolean(), Props = props };
            }
            return result;
        }

        public static bool Initialize(out CmErr err)
        {
            lock (sync)
            {
                if (live == null)
                {
                    loaded = ReadDeviceFile(out foregroundProcess, out HIDEndpoints);
                    live = loaded.ToDictionary(p => p.Key, p => p.Value.Copy());

                    // Editors save by writing or by renaming a new file over the old; either restarts a
                    // short wait, so a burst of events gives one reload.
                    reloadTimer = new Timer(_ => Reload());
                    watcher = new FileSystemWatcher(deviceFileDir, "devices.json");
                    watcher.Changed += (s, e) => reloadTimer.Change(200, Timeout.Infinite);
                    watcher.Created += (s, e) => reloadTimer.Change(200, Timeout.Infinite);
                    watcher.Renamed += (s, e) => reloadTimer.Change(200, Timeout.Infinite);
                    watcher.EnableRaisingEvents = true;
                }
            }
            err = CmErr.CE_Success;
            return true;
        }

        public static bool Deinitialize(out CmErr err)
        {
            lock (sync)
            {
                watcher?.Dispose();
                reloadTimer?.Dispose();
                watcher = null;
                reloadTimer = null;
                live = null;
                loaded = null;
                eventSettings = null;
            }
            err = CmErr.CE_Success;
            return true;
        }

        /// <summary>
        /// A null Callback unregisters.
        /// </summary>
        public static bool SetEventSettings(EventSettings settings, out CmErr err)
        {
            lock (sync)
            {
                eventSettings = settings?.Callback == null ? null : settings;
            }
            err = CmErr.CE_Success;
            return true;
        }

        /// <summary>
        /// Stands in for the licence check, which is not rebuilt: every key is refused.
        /// </summary>
        public static bool ActivateLicense(Guid licenseGuid, out CmErr err)
        {
            err = CmErr.CE_LicenseRefused;
            return false;
        }

        public static bool GetEndpoints(out Guid[] audEndptUIDs, out CmErr err)
        {
            lock (sync)
            {
                audEndptUIDs = live == null ? new Guid[0] : live.Where(p => p.Value.Present).Select(p => p.Key).ToArray();
                err = live == null ? CmErr.CE_NotInitialized : CmErr.CE_Success;
            }
            return err == CmErr.CE_Success;
        }

        private static bool TryGet<T>(Guid audEndptUID, string prop, out T value, out CmErr err)
        {
            value = default(T);
            lock (sync)
            {
                if (live == null)
                    err = CmErr.CE_NotInitialized;
                else if (!live.TryGetValue(audEndptUID, out Endpoint ep) || !ep.Present || !ep.Props.TryGetValue(prop, out object stored))
                    err = CmErr.CE_NotFound;
                else if (!(stored is T typed))
                    err = CmErr.CE_InvalidParameter;
                else
                {
                    value = typed is Array a ? (T)a.Clone() : typed;
                    err = CmErr.CE_Success;
                }
            }
            return err == CmErr.CE_Success;
        }

        public static bool GetProperty(Guid audEndptUID, string prop, out int value, out CmErr err)
        {
            return TryGet(audEndptUID, prop, out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string prop, out string value, out CmErr err)
        {
            return TryGet(audEndptUID, prop, out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string prop, out int[] value, out CmErr err)
        {
            return TryGet(audEndptUID, prop, out value, out err);
        }

        /// <summary>
        /// One value per asked channel: -1 is the master, 0 to ChannelCount - 1 the channels.
        /// </summary>
        public static bool GetProperty(Guid audEndptUID, string prop, out float[] value, out CmErr err, int[] channels)
        {
            value = null;
            if (!TryGet(audEndptUID, prop, out float[] all, out err))
                return false;
            if (channels.Any(c => c < -1 || c + 1 >= all.Length))
            {
                err = CmErr.CE_InvalidParameter;
                return false;
            }
            value = channels.Select(c => all[c + 1]).ToArray();
            return true;
        }

        public static bool SetProperty(Guid audEndptUID, string prop, int value, out CmErr err)
        {
            return TrySet<int>(audEndptUID, prop, old => value, out err);
        }

        public static bool SetProperty(Guid audEndptUID, string prop, ChannelVolume channelVolume, out CmErr err)
        {
            return TrySet<float[]>(audEndptUID, prop, old =>
            {
                if (channelVolume.Channel < -1 || channelVolume.Channel + 1 >= old.Length)
                    return null;
                float[] next = (float[])old.Clone();
                next[channelVolume.Channel + 1] = channelVolume.Volume;
                return next;
            }, out err);
        }

        /// <summary>
        /// change gives the new value from the stored one, or null when the value does not fit it.
        /// </summary>
        private static bool TrySet<T>(Guid audEndptUID, string prop, Func<T, object> change, out CmErr err)
        {
            var events = new List<PendingEvent>();
            EventSettings settings;
            lock (sync)
            {
                object next = null;
                if (live == null)
                    err = CmErr.CE_NotInitialized;
                else if (!live.TryGetValue(audEndptUID, out Endpoint ep) || !ep.Present || !ep.Props.TryGetValue(prop, out object stored))
                    err = CmErr.CE_NotFound;
                else if (!(stored is T typed) || (next = change(typed)) == null)
                    err = CmErr.CE_InvalidParameter;
                else
                {
                    Store(ep, audEndptUID, prop, next, events);
                    err = CmErr.CE_Success;
                }
                settings = eventSettings;
            }
            Raise(settings, events);
            return err == CmErr.CE_Success;
        }

        /// <summary>
        /// Stores a value and queues its callback, only when it really changes.
        /// </summary>
        private static void Store(Endpoint ep, Guid audEndptUID, string prop, object value, List<PendingEvent> events)
        {
            if (ep.Props.TryGetValue(prop, out object old) && StructuralComparisons.StructuralEqualityComparer.Equals(old, value))
                return;
            ep.Props[prop] = value;

            CmCallbackType type;
            switch (prop)
            {
                case "VolumeLevelScalar":
                case "Mute":
                    type = CmCallbackType.CCT_DeviceVolume;
                    break;
                case "IsDefault":
                    type = CmCallbackType.CCT_DefaultDevice;
                    break;
                case "SampleRate":
                    type = CmCallbackType.CCT_DefaultFormat;
                    break;
                case "AudioSessionCount":
                    type = CmCallbackType.CCT_AudioSession;
                    break;
                default:
                    type = CmCallbackType.CCT_EffectValue;
                    break;
            }
            events.Add(new PendingEvent { Type = type, UID = audEndptUID, DataType = CmDataType.CDT_String, Data = new[] { prop } });
        }

        /// <summary>
        /// Applies what an edit of devices.json changed since it was last read.
        /// </summary>
        private static void Reload()
        {
            Dictionary<Guid, Endpoint> next;
            string foreground;
            JsonElement[] hidEndpoints;
            try
            {
                next = ReadDeviceFile(out foreground, out hidEndpoints);
            }
            catch (Exception)
            {
                // Half written or not valid yet: the next save reloads it.
                return;
            }

            var events = new List<PendingEvent>();
            EventSettings settings;
            lock (sync)
            {
                if (live == null)
                    return;
                foreach (var pair in next)
                {
                    if (!loaded.TryGetValue(pair.Key, out Endpoint before) || before.Present != pair.Value.Present)
                    {
                        live[pair.Key] = pair.Value.Copy();
                        int state = (int)(pair.Value.Present ? CmDeviceState.CDS_Active : CmDeviceState.CDS_NotPresent);
                        events.Add(new PendingEvent { Type = CmCallbackType.CCT_DeviceState, UID = pair.Key, DataType = CmDataType.CDT_Int, Data = new[] { state } });
                    }
                    else if (pair.Value.Present)
                    {
                        foreach (var prop in pair.Value.Props)
                        {
                            if (!before.Props.TryGetValue(prop.Key, out object old) || !StructuralComparisons.StructuralEqualityComparer.Equals(old, prop.Value))
                                Store(live[pair.Key], pair.Key, prop.Key, prop.Value is Array a ? a.Clone() : prop.Value, events);
                        }
                    }
                }
                loaded = next;
                HIDEndpoints = hidEndpoints;

                if (foreground != foregroundProcess)
                {
                    foregroundProcess = foreground;
                    events.Add(new PendingEvent { Type = CmCallbackType.CCT_Foreground, DataType = CmDataType.CDT_ProcessInfo, Data = new[] { foreground } });
                }
                settings = eventSettings;
            }
            Raise(settings, events);
        }

        /// <summary>
        /// Runs outside the lock, so a callback may call the SDK again.
        /// </summary>
        private static void Raise(EventSettings settings, List<PendingEvent> events)
        {
            if (settings == null)
                return;
            foreach (PendingEvent e in events)
                NativeArray.Send(e.Data, mem => settings.Callback(e.Type, e.UID, e.DataType, e.Data.Length, mem, settings.UserData));
        }

        public static bool ToCSWrappedArray(CmDataType datType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            switch (datType)
            {
                case CmDataType.CDT_Int:
                    csArrDat = NativeArray.ReadInts(arrDat, arrLen);
                    break;
                case CmDataType.CDT_Float:
                    csArrDat = NativeArray.ReadFloats(arrDat, arrLen);
                    break;
                case CmDataType.CDT_String:
                    csArrDat = NativeArray.ReadStrings(arrDat, arrLen);
                    break;
                default:
                    csArrDat = NativeArray.ReadStrings(arrDat, arrLen).Select(path => new ProcessInfo { FilePath = path }).ToArray();
                    break;
            }
            return true;
        }
    }
}
