using System;
using System.IO;
using System.Runtime.CompilerServices;
using Cmedia;
using ElmeZa.UI.Driver;
using Xunit;

// The tests share the SDK stand-in's devices and DriverInstance, as the program does, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeZa.UI.Tests
{
    internal static class TestSetup
    {
        public static readonly Guid Headset = new Guid("6f1c2a10-3b7e-4d21-9a55-0c8e1d2f3a01");
        public static readonly Guid Microphone = new Guid("6f1c2a10-3b7e-4d21-9a55-0c8e1d2f3a02");
        public static readonly Guid Speakers = new Guid("6f1c2a10-3b7e-4d21-9a55-0c8e1d2f3a03");

        /// <summary>
        /// Before the first getInstance(), the settings folder goes to a fresh temporary folder; then the
        /// driver starts as MainWindow starts it, in the same order, behind the licence check.
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("ElmeZa.UI.Tests").FullName);
            DriverInstance driver = DriverInstance.getInstance();
            XearSDK.Initialize(out _);
            driver.HIDSDKInit();
            driver.ActivateGUIDLicense();
            driver.RebuildAllDeviceList();
        }

        public static int Get(Guid audEndptUID, string prop)
        {
            Assert.True(XearSDK.GetProperty(audEndptUID, prop, out int value, out _));
            return value;
        }

        public static void Set(Guid audEndptUID, string prop, int value)
        {
            Assert.True(XearSDK.SetProperty(audEndptUID, prop, value, out _));
        }
    }
}
