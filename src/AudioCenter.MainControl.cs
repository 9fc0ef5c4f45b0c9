/*
 * Declares one slot per audio SDK event handler, where null means that event is dropped. It also
 * declares the two callback delegates handed to native code, which are set once in the
 * constructor. Because they are readonly fields, they stay reachable as long as the window does.
 */
using System.Timers;
using System.Windows.Interop;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using static ElmeZa.UI.Driver.HIDSDK;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        private FuncPtrDeviceState FnPtrDevState;
        private FuncPtrDefaultDevice FnPtrDefaultDev;
        private FuncPtrDefaultFormat FnPtrDefaultFmt;
        private FuncPtrDeviceVolume FnPtrDevVol;
        private FuncPtrEffectValue FnPtrEffectVal;
        private FuncPtrAudioSession FnPtrAudSes;
        private FuncPtrForegroundProcessInfo FnPtrForegndInfo;

        private readonly Cmedia.XearSDK.CmFuncPtrCallback EventCallbackFuncPtr;
        private readonly fp_NotifyEventHIDData HIDEventCallbackFuncPtr;

    }
}
