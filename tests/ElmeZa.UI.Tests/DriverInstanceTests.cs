/*
 * Checks the shared driver instance end to end against the endpoints named in TestSetup: device
 * enumeration and HID pairing, saved user settings, profiles, auto-switch bindings, HID callbacks
 * and effect lists. Every test reaches the device through the Get and Set helpers, and through the
 * driver's own methods. Tests that flip a value read it first and write 1 minus it. The check then
 * does not depend on what an earlier test left on the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using Xunit;
using static Cmedia.XearSDK;
using static ElmeZa.UI.Driver.HIDSDK;
using static ElmeZa.UI.Tests.TestSetup;

namespace ElmeZa.UI.Tests
{
    public class DriverInstanceTests
    {
        /// <summary>
        /// Each test class instance takes the driver from getInstance, so device and profile state
        /// is not rebuilt per test.
        /// </summary>
        private readonly DriverInstance driver = DriverInstance.getInstance();

        /// <summary>
        /// Single throws when no endpoint, or more than one, has this UID, so a lookup never hides
        /// a duplicate.
        /// </summary>
        private JackDeviceInfo Device(Guid audEndptUID)
        {
            return driver.GetDeviceList().Single(x => x.audEndptUID == audEndptUID);
        }

        [Fact]
        public void RebuildAllDeviceList_ReadsEachEndpointAndPairsItsHIDByUSBDevice()
        {
            List<JackDeviceInfo> devices = driver.GetDeviceList();

            // Order matters here: the list is expected as Headset, Microphone, Speakers, and the
            // later index-based asserts depend on it.
            Assert.Equal(new[] { Headset, Microphone, Speakers }, devices.Select(x => x.audEndptUID));
            Assert.Equal(new[] { CmDataFlow.CDF_Render, CmDataFlow.CDF_Capture, CmDataFlow.CDF_Render }, devices.Select(x => x.dataFlow));
            Assert.Equal(new[] { 8, 1, 2 }, devices.Select(x => x.channelCount));
            Assert.Equal(new[] { CmLicenseCategory.CLC_Basic, CmLicenseCategory.CLC_VirtualSurround }, devices[0].licenseCategoryList);
            Assert.Equal(6, devices[1].licenseCategoryList.Count);
            Assert.Equal(new[] { CmLicenseCategory.CLC_Basic }, devices[2].licenseCategoryList);
            // Headset and microphone share one non-zero HID handle, meaning both endpoints were
            // matched to the same USB device; the speakers got no HID, so their handle stays
            // IntPtr.Zero.
            Assert.NotEqual(IntPtr.Zero, devices[0].HeadTrackingHIDObj);
            Assert.Equal(devices[0].HeadTrackingHIDObj, devices[1].HeadTrackingHIDObj);
            Assert.Equal(IntPtr.Zero, devices[2].HeadTrackingHIDObj);
        }

        [Fact]
        public void OrderShowFlagsAutoSwitchAndGuideFlag_ComeBackFromAFreshConfigManager()
        {
            // Order, show flags, the guide flag and an auto-switch entry are each saved through
            // their own call before anything is read back.
            driver.SaveAllOrder(new List<string> { "second", "first" });
            driver.SaveEndpointShow("first", false);
            driver.SaveEndpointShow("second", true);
            driver.SaveIsDisableMainGuide(true);
            driver.AutoSwitchCollection.Add(new AutoSwitchConfig { appPath = @"C:\Games\game.exe", bindingProfileName = "Game" });
            driver.SaveAutoSwitch();

            // A fresh ConfigManager reads the stored JSON again, so these asserts prove the values
            // reached storage and not only the driver's memory.
            JsonUserConfig saved = new ConfigManager().jsonUserConfig;
            Assert.Contains(saved.AutoSwitch, x => x.appPath == @"C:\Games\game.exe" && x.bindingProfileName == "Game");
            Assert.True(saved.DisableMainGuide);
            Assert.Equal(new[] { "second", "first" }, saved.EndpointOrder);
            Assert.False(saved.EndpointShow["first"]);
            Assert.True(saved.EndpointShow["second"]);
            Assert.Equal(new[] { "second", "first" }, driver.LoadAllOrder());
            // LoadEndpointShow maps the stored flag to an int: false gives 0, true gives 1, and a
            // name that was never saved gives -1.
            Assert.Equal(0, driver.LoadEndpointShow("first"));
            Assert.Equal(1, driver.LoadEndpointShow("second"));
            Assert.Equal(-1, driver.LoadEndpointShow("never saved"));
        }

        [Fact]
        public void AddNewProfile_RecordsPresentValuesAndBecomesCurrent()
        {
            Assert.Contains(driver.ProfileCollection, x => x.profileName == "Default");
            // Fixing VirtualSurround at 0 first makes the recorded profile value predictable.
            Set(Headset, "VirtualSurround", 0);

            driver.AddNewProfile("Added");

            Assert.Equal("Added", driver.CurrentProfileName);
            // Profile values are keyed by the device's instanceID, then by property name.
            Dictionary<string, int> values = driver.ProfileCollection.Single(x => x.profileName == "Added").values[Device(Headset).instanceID];
            // The headset's entry must hold exactly these two properties with their present
            // values, nothing more.
            Assert.Equal(new Dictionary<string, int> { ["SystemEffectsControl"] = Get(Headset, "SystemEffectsControl"), ["VirtualSurround"] = 0 }, values);
        }

        [Fact]
        public void ProfileChanged_WritesTheProfileToTheDeviceAndIgnoresAnUnknownName()
        {
            // Quiet records VirtualSurround 0 and Loud records 1, so after Loud is added the
            // device sits at 1 and switching to Quiet must write 0 back.
            Set(Headset, "VirtualSurround", 0);
            driver.AddNewProfile("Quiet");
            Set(Headset, "VirtualSurround", 1);
            driver.AddNewProfile("Loud");

            driver.ProfileChanged("Quiet");
            Assert.Equal("Quiet", driver.CurrentProfileName);
            Assert.Equal(0, Get(Headset, "VirtualSurround"));

            // An unknown name changes nothing: the current profile stays Quiet.
            driver.ProfileChanged("No such profile");
            Assert.Equal("Quiet", driver.CurrentProfileName);
        }

        [Fact]
        public void DeleteProfile_RefusesDefaultAndUnknownAndAppliesDefaultForTheCurrent()
        {
            // Both refusals return false without changing anything.
            Assert.False(driver.DeleteProfile("Default"));
            Assert.False(driver.DeleteProfile("No such profile"));

            driver.AddNewProfile("Temporary");
            int defaultValue = driver.ProfileCollection.Single(x => x.profileName == "Default").values[Device(Headset).instanceID]["VirtualSurround"];
            // 1 - defaultValue moves the device off the Default value (default 1 gives 0, default
            // 0 gives 1), so the later restore is visible.
            Set(Headset, "VirtualSurround", 1 - defaultValue);

            // Deleting the current profile makes Default current and writes Default's values to
            // the device.
            Assert.True(driver.DeleteProfile("Temporary"));
            Assert.DoesNotContain(driver.ProfileCollection, x => x.profileName == "Temporary");
            Assert.Equal("Default", driver.CurrentProfileName);
            Assert.Equal(defaultValue, Get(Headset, "VirtualSurround"));
        }

        [Fact]
        public void BindProfileToDefault_RebindsOnlyThatProfilesPrograms()
        {
            AutoSwitchConfig race = new AutoSwitchConfig { appPath = "race.exe", bindingProfileName = "Race" };
            AutoSwitchConfig chat = new AutoSwitchConfig { appPath = "chat.exe", bindingProfileName = "Chat" };
            driver.AutoSwitchCollection.AddRange(new[] { race, chat });

            // Only entries bound to Race are moved to Default; Chat keeps its binding.
            driver.BindProfileToDefault("Race");

            Assert.Equal("Default", race.bindingProfileName);
            Assert.Equal("Chat", chat.bindingProfileName);
        }

        [Fact]
        public void CheckProfileChanged_TakesANewValueOfAProfileProperty()
        {
            // AddNewProfile makes Checked current, so CheckProfileChanged updates this profile.
            driver.AddNewProfile("Checked");
            int value = 1 - Get(Headset, "VirtualSurround");
            Set(Headset, "VirtualSurround", value);

            // The first check sees the device differ from the stored value, stores it and returns
            // true; the second finds them equal and returns false.
            Assert.True(driver.CheckProfileChanged(Headset, "VirtualSurround"));
            Assert.Equal(value, driver.ProfileCollection.Single(x => x.profileName == "Checked").values[Device(Headset).instanceID]["VirtualSurround"]);
            Assert.False(driver.CheckProfileChanged(Headset, "VirtualSurround"));

            // Mute is not among the profile's properties (see the Added profile above), so a
            // changed Mute is not taken into the profile and the check returns false.
            Set(Headset, "Mute", 1 - Get(Headset, "Mute"));
            Assert.False(driver.CheckProfileChanged(Headset, "Mute"));
        }

        [Fact]
        public void RequestBattery_AnswerReachesTheDataCallback()
        {
            byte[] received = null;
            // The callback copies dataSize bytes from the unmanaged buffer into a managed array,
            // so the answer can be checked after the call returns.
            fp_NotifyEventHIDData callback = (sdkObj, hidObj, eventID, data, dataSize, userData) =>
            {
                received = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(data, received, 0, dataSize);
            };
            driver.RegisterHIDCallBack(new CmValueEventCallbackHIDData { callback = callback, userData = new IntPtr(1) });

            Assert.True(driver.RequestBattery(Device(Headset).HeadTrackingHIDObj));
            // The answer must arrive through the registered callback as exactly these four bytes.
            Assert.Equal(new byte[] { 0x55, 0x65, 80, 2 }, received);
        }

        [Fact]
        public void OnHID_PropertyChanged_TogglesVirtualSurroundByDefaultAndTheGivenCategoryElse()
        {
            IntPtr hidObj = Device(Headset).HeadTrackingHIDObj;
            int surround = Get(Headset, "VirtualSurround");
            int noiseGate = Get(Microphone, "NoiseGate");

            // With no category argument the headset's VirtualSurround is toggled, so two calls
            // bring it back to where it started.
            driver.OnHID_PropertyChanged(hidObj);
            Assert.Equal(1 - surround, Get(Headset, "VirtualSurround"));
            driver.OnHID_PropertyChanged(hidObj);
            Assert.Equal(surround, Get(Headset, "VirtualSurround"));

            // A category byte picks the effect instead; NoiseGate lands on the microphone because
            // it shares the headset's HID handle.
            driver.OnHID_PropertyChanged(hidObj, (byte)CmLicenseCategory.CLC_NoiseGate);
            Assert.Equal(1 - noiseGate, Get(Microphone, "NoiseGate"));
        }

        [Fact]
        public void HeadTrackingReset_SetsResetOnTheHeadsetsEndpoints()
        {
            // Both endpoints start at 0, so a 1 afterwards shows that the reset wrote to each of
            // them.
            Set(Headset, "HeadTracking_Reset", 0);
            Set(Microphone, "HeadTracking_Reset", 0);

            driver.HeadTrackingReset();

            Assert.Equal(1, Get(Headset, "HeadTracking_Reset"));
            Assert.Equal(1, Get(Microphone, "HeadTracking_Reset"));
        }

        [Fact]
        public void GetOrderedSupportedEffectList_LeavesBasicOutInEnumOrder()
        {
            // This collection initializer calls Add on the list the object already holds rather
            // than assigning a new one.
            JackDeviceInfo devInfo = new JackDeviceInfo
            {
                licenseCategoryList = { CmLicenseCategory.CLC_AIMagicVoice, CmLicenseCategory.CLC_Basic, CmLicenseCategory.CLC_VirtualSurround },
            };
            // Passing null by ref checks that the method assigns the list itself.
            List<CmLicenseCategory> effects = null;

            driver.GetOrderedSupportedEffectList(devInfo, ref effects);

            // Basic is dropped, and the result follows enum order rather than input order:
            // AIMagicVoice came first in the input but ends up after VirtualSurround.
            Assert.Equal(new[] { CmLicenseCategory.CLC_VirtualSurround, CmLicenseCategory.CLC_AIMagicVoice }, effects);
        }
    }
}
