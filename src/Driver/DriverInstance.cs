using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cmedia;
using ElmeZa.UI.Driver.AudioUtility;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using static Cmedia.XearSDK;
using static ElmeZa.UI.Driver.HIDSDK;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// The windows' one way to the SDKs, the device list and the user's settings.
    /// </summary>
    public class DriverInstance
    {
        private static DriverInstance instance;
        private static readonly object instanceLock = new object();

        public static DriverInstance getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new DriverInstance();
                }
                return instance;
            }
        }

        private const string DefaultProfileName = "Default";

        public ConfigManager configManager;
        public IniFileHelper iniRecordingEffect;

        /// <summary>
        /// Environment.TickCount when the last head-tracking coordinate report arrived.
        /// </summary>
        public int lastHIDTime;

        /// <summary>
        /// The hotkey that LoadHotKey read, for RegisterHotKeyHelper.
        /// </summary>
        public int hotKeyModifiers;
        public int hotKeyVirtualKey;

        /// <summary>
        /// Guards the device list and the user's settings, which the UI, timer and SDK threads change.
        /// </summary>
        private readonly object settingsLock = new object();
        private readonly List<JackDeviceInfo> deviceList = new List<JackDeviceInfo>();
        private IntPtr hidSdkObj = IntPtr.Zero;
        private byte deviceStatus;
        private int deviceStatusTime;

        private DriverInstance()
        {
            configManager = new ConfigManager();
            iniRecordingEffect = new IniFileHelper(Path.Combine(configManager.SettingsFolder, "RecordingEffect.ini"));

            if (!ProfileCollection.Exists(x => x.profileName == DefaultProfileName))
            {
                ProfileCollection.Insert(0, new ProfileConfig { profileName = DefaultProfileName });
            }
        }

        public List<ProfileConfig> ProfileCollection => configManager.jsonUserConfig.Profiles;

        public string CurrentProfileName => configManager.jsonUserConfig.CurrentProfileName;

        public List<AutoSwitchConfig> AutoSwitchCollection => configManager.jsonUserConfig.AutoSwitch;

        /// <summary>
        /// Changes the user's settings and saves them at once.
        /// </summary>
        private void SaveSettings(Action change)
        {
            lock (settingsLock)
            {
                change();
                configManager.SaveUserConfig();
            }
        }

        #region License
        /// <summary>
        /// Hands the licence key of AppConfig.json to the SDK; none ships, so by default none is asked.
        /// </summary>
        public void ActivateGUIDLicense()
        {
            if (Guid.TryParse(configManager.jsonAppConfig.LicenseGUID, out Guid licenseGuid))
            {
                if (XearSDK.ActivateLicense(licenseGuid, out CmErr err))
                {
                    LogHelper.Info("License activated.");
                }
                else
                {
                    LogHelper.Warning("License activation failed: " + err);
                }
            }
            else
            {
                LogHelper.Info("No license GUID is set.");
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// True when a hotkey is set; none is by default.
        /// </summary>
        public bool LoadHotKey()
        {
            hotKeyModifiers = configManager.jsonUserConfig.HotKeyModifiers;
            hotKeyVirtualKey = configManager.jsonUserConfig.HotKeyVirtualKey;
            return hotKeyVirtualKey != 0;
        }

        public bool LoadIsDisableMainGuide()
        {
            return configManager.jsonUserConfig.DisableMainGuide;
        }

        public void SaveIsDisableMainGuide(bool disable)
        {
            SaveSettings(() => configManager.jsonUserConfig.DisableMainGuide = disable);
        }

        public List<string> LoadAllOrder()
        {
            lock (settingsLock)
            {
                return new List<string>(configManager.jsonUserConfig.EndpointOrder);
            }
        }

        public void SaveAllOrder(List<string> instanceIDList)
        {
            SaveSettings(() => configManager.jsonUserConfig.EndpointOrder = new List<string>(instanceIDList));
        }

        /// <summary>
        /// -1 when none is saved, 0 hidden, 1 shown.
        /// </summary>
        public int LoadEndpointShow(string instanceID)
        {
            lock (settingsLock)
            {
                if (!configManager.jsonUserConfig.EndpointShow.TryGetValue(instanceID, out bool isShow))
                {
                    return -1;
                }
                return isShow ? 1 : 0;
            }
        }

        public void SaveEndpointShow(string instanceID, bool isShow)
        {
            SaveSettings(() => configManager.jsonUserConfig.EndpointShow[instanceID] = isShow);
        }

        public void SaveAutoSwitch()
        {
            SaveSettings(() => { });
        }
        #endregion

        #region Device
        /// <summary>
        /// Reads every present endpoint from the SDK and pairs it with the HID endpoint of the same USB
        /// device. A profile that holds no values for an endpoint takes its present values.
        /// </summary>
        public void RebuildAllDeviceList()
        {
            // Each HID endpoint's USB device, read once for all endpoints.
            var hidDevices = HIDSDK.GetHIDEndpoints(hidSdkObj).Select(x => (hidObj: x, usbDeviceInstanceID: HIDSDK.GetUSBDeviceInstanceID(x))).ToList();
            XearSDK.GetEndpoints(out Guid[] audEndptUIDs, out _);

            List<JackDeviceInfo> devices = new List<JackDeviceInfo>();
            foreach (Guid audEndptUID in audEndptUIDs)
            {
                JackDeviceInfo devInfo = new JackDeviceInfo { audEndptUID = audEndptUID };
                XearSDK.GetProperty(audEndptUID, "FriendlyName", out devInfo.friendlyName, out _);
                XearSDK.GetProperty(audEndptUID, "InstanceID", out devInfo.instanceID, out _);
                XearSDK.GetProperty(audEndptUID, "USBDeviceInstanceID", out devInfo.usbDeviceInstanceID, out _);
                XearSDK.GetProperty(audEndptUID, "DataFlow", out int dataFlow, out _);
                XearSDK.GetProperty(audEndptUID, "ChannelCount", out devInfo.channelCount, out _);
                XearSDK.GetProperty(audEndptUID, "IsCMDevice", out int isCMDevice, out _);
                XearSDK.GetProperty(audEndptUID, "LicenseCategory", out int[] licenseCategories, out _);
                devInfo.dataFlow = (CmDataFlow)dataFlow;
                devInfo.isCMDevice = isCMDevice == 1;
                devInfo.licenseCategoryList = licenseCategories.Select(x => (CmLicenseCategory)x).ToList();
                devInfo.HeadTrackingHIDObj = hidDevices.FirstOrDefault(x => x.usbDeviceInstanceID == devInfo.usbDeviceInstanceID).hidObj;
                devices.Add(devInfo);
            }

            SaveSettings(() =>
            {
                deviceList.Clear();
                deviceList.AddRange(devices);
                foreach (ProfileConfig profile in ProfileCollection)
                {
                    foreach (JackDeviceInfo devInfo in devices.Where(x => !profile.values.ContainsKey(x.instanceID)))
                    {
                        profile.values[devInfo.instanceID] = ReadProfileValues(devInfo);
                    }
                }
            });
        }

        public List<JackDeviceInfo> GetDeviceList()
        {
            lock (settingsLock)
            {
                return new List<JackDeviceInfo>(deviceList);
            }
        }

        /// <summary>
        /// The endpoint's effect categories but CLC_Basic, in enum order.
        /// </summary>
        public void GetOrderedSupportedEffectList(JackDeviceInfo devInfo, ref List<CmLicenseCategory> orderedEffectLicense)
        {
            orderedEffectLicense = devInfo.licenseCategoryList.Where(x => x != CmLicenseCategory.CLC_Basic).OrderBy(x => x).ToList();
        }
        #endregion

        #region Profile
        /// <summary>
        /// A profile holds SystemEffectsControl and the property of each effect category of an endpoint.
        /// </summary>
        private List<string> GetProfileProperties(JackDeviceInfo devInfo)
        {
            List<CmLicenseCategory> effects = new List<CmLicenseCategory>();
            GetOrderedSupportedEffectList(devInfo, ref effects);
            List<string> props = new List<string> { "SystemEffectsControl" };
            props.AddRange(effects.Select(AudioEffectUtility.GetPropertyName));
            return props;
        }

        private Dictionary<string, int> ReadProfileValues(JackDeviceInfo devInfo)
        {
            Dictionary<string, int> values = new Dictionary<string, int>();
            foreach (string prop in GetProfileProperties(devInfo))
            {
                if (XearSDK.GetProperty(devInfo.audEndptUID, prop, out int value, out _))
                {
                    values[prop] = value;
                }
            }
            return values;
        }

        /// <summary>
        /// The present values become a new profile, which becomes current.
        /// </summary>
        public void AddNewProfile(string profileName)
        {
            SaveSettings(() =>
            {
                ProfileConfig profile = new ProfileConfig { profileName = profileName };
                foreach (JackDeviceInfo devInfo in deviceList)
                {
                    profile.values[devInfo.instanceID] = ReadProfileValues(devInfo);
                }
                ProfileCollection.Add(profile);
                configManager.jsonUserConfig.CurrentProfileName = profileName;
            });
        }

        /// <summary>
        /// An existing profile becomes current and its values are written to the present endpoints.
        /// </summary>
        public void ProfileChanged(string profileName)
        {
            lock (settingsLock)
            {
                ProfileConfig profile = ProfileCollection.Find(x => x.profileName == profileName);
                if (profile == null)
                {
                    LogHelper.Warning("No profile named " + profileName);
                    return;
                }

                SaveSettings(() => configManager.jsonUserConfig.CurrentProfileName = profileName);
                foreach (JackDeviceInfo devInfo in deviceList)
                {
                    if (profile.values.TryGetValue(devInfo.instanceID, out Dictionary<string, int> values))
                    {
                        foreach (var value in values)
                        {
                            XearSDK.SetProperty(devInfo.audEndptUID, value.Key, value.Value, out _);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "Default" and unknown names are refused; a deleted current profile gives way to "Default".
        /// </summary>
        public bool DeleteProfile(string profileName)
        {
            lock (settingsLock)
            {
                ProfileConfig profile = ProfileCollection.Find(x => x.profileName == profileName);
                if (profile == null || profileName == DefaultProfileName)
                {
                    return false;
                }

                SaveSettings(() => ProfileCollection.Remove(profile));
                if (CurrentProfileName == profileName)
                {
                    ProfileChanged(DefaultProfileName);
                }
                return true;
            }
        }

        /// <summary>
        /// Programs bound to the profile are bound to "Default".
        /// </summary>
        public void BindProfileToDefault(string profileName)
        {
            SaveSettings(() =>
            {
                foreach (AutoSwitchConfig autoSwitch in AutoSwitchCollection.Where(x => x.bindingProfileName == profileName))
                {
                    autoSwitch.bindingProfileName = DefaultProfileName;
                }
            });
        }

        /// <summary>
        /// True when prop is a profile property of the endpoint and the device's value differs from the
        /// current profile's; the profile then takes the device's value.
        /// </summary>
        public bool CheckProfileChanged(Guid audEndptUID, string prop)
        {
            lock (settingsLock)
            {
                JackDeviceInfo devInfo = deviceList.Find(x => x.audEndptUID == audEndptUID);
                if (devInfo == null || !GetProfileProperties(devInfo).Contains(prop) || !XearSDK.GetProperty(audEndptUID, prop, out int value, out _))
                {
                    return false;
                }

                ProfileConfig profile = ProfileCollection.Find(x => x.profileName == CurrentProfileName);
                if (!profile.values.TryGetValue(devInfo.instanceID, out Dictionary<string, int> values))
                {
                    values = profile.values[devInfo.instanceID] = new Dictionary<string, int>();
                }
                if (values.TryGetValue(prop, out int profileValue) && profileValue == value)
                {
                    return false;
                }

                SaveSettings(() => values[prop] = value);
                return true;
            }
        }
        #endregion

        #region HID
        public bool HIDSDKInit()
        {
            return HIDSDK.Initialize(out hidSdkObj);
        }

        public void HIDSDKUninit()
        {
            HIDSDK.Uninitialize(hidSdkObj);
            hidSdkObj = IntPtr.Zero;
        }

        public void RegisterHIDCallBack(CmValueEventCallbackHIDData callback)
        {
            HIDSDK.SetDataCallback(hidSdkObj, callback);
        }

        public void SetHIDEventCallbackValue(CmValueEventCallbackHIDRemovalArrival callback)
        {
            HIDSDK.SetRemovalArrivalCallback(hidSdkObj, callback);
        }

        /// <summary>
        /// Asks the headset for its battery; the answer comes through the HID data callback.
        /// </summary>
        public bool RequestBattery(IntPtr hidObj)
        {
            return HIDSDK.SendReport(hidSdkObj, hidObj, new byte[] { 0x55, 0x65 });
        }

        /// <summary>
        /// Records the status byte of the headset's last answer.
        /// </summary>
        public void UpdateDeviceStatus(byte status)
        {
            deviceStatus = status;
            UpdateDeviceStatus();
        }

        /// <summary>
        /// Records when the headset last answered.
        /// </summary>
        public void UpdateDeviceStatus()
        {
            deviceStatusTime = Environment.TickCount;
            LogHelper.Debug($"Device status 0x{deviceStatus:X2} at {deviceStatusTime}");
        }

        /// <summary>
        /// The headset's recenter command resets head tracking on each endpoint with a HID object.
        /// </summary>
        public void HeadTrackingReset()
        {
            foreach (JackDeviceInfo devInfo in GetDeviceList().Where(x => x.HeadTrackingHIDObj != IntPtr.Zero))
            {
                XearSDK.SetProperty(devInfo.audEndptUID, "HeadTracking_Reset", 1, out _);
            }
        }

        /// <summary>
        /// Toggles the category's property on each endpoint of the HID object that holds it; the power
        /// button passes no category, so it toggles 7.1 virtual surround.
        /// </summary>
        public void OnHID_PropertyChanged(IntPtr hidObj, byte category = (byte)CmLicenseCategory.CLC_VirtualSurround)
        {
            foreach (JackDeviceInfo devInfo in GetDeviceList().Where(x => x.HeadTrackingHIDObj == hidObj && x.licenseCategoryList.Contains((CmLicenseCategory)category)))
            {
                string prop = AudioEffectUtility.GetPropertyName((CmLicenseCategory)category);
                if (XearSDK.GetProperty(devInfo.audEndptUID, prop, out int value, out _))
                {
                    XearSDK.SetProperty(devInfo.audEndptUID, prop, value == 0 ? 1 : 0, out _);
                }
            }
        }
        #endregion
    }
}
