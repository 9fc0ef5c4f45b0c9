/*
 * Wires the audio SDK's events to this window's handlers and runs the modal sub-window, language
 * refresh, profile button and battery display. Each event has one delegate slot: Register fills
 * it, Unregister clears it, and EventCallbackDispatcher reads it. CreateEventSettings builds the
 * native registration and passes this window's handle as user data, so native callbacks can find
 * the window again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        public delegate void FuncPtrDeviceState(Guid audEndptUID, Cmedia.XearSDK.CmDeviceState state);
        public delegate void FuncPtrDefaultDevice(Guid audEndptUID);
        public delegate void FuncPtrDefaultFormat(Guid audEndptUID);
        public delegate void FuncPtrDeviceVolume(Guid audEndptUID);
        public delegate void FuncPtrEffectValue(Guid audEndptUID, string prop);
        public delegate void FuncPtrAudioSession(Guid audEndptUID);
        public delegate void FuncPtrForegroundProcessInfo(Cmedia.XearSDK.ProcessInfo info);

        public void UnregisterEventDeviceState()
        {
            FnPtrDevState = null;
        }

        public void RegisterEventDeviceState(FuncPtrDeviceState fnPtr)
        {
            FnPtrDevState = new FuncPtrDeviceState(fnPtr);
        }

        public void UnregisterEventDefaultDevice()
        {
            FnPtrDefaultDev = null;
        }

        public void RegisterEventDefaultDevice(FuncPtrDefaultDevice fnPtr)
        {
            FnPtrDefaultDev = new FuncPtrDefaultDevice(fnPtr);
        }

        public void UnregisterEventDefaultFormat()
        {
            FnPtrDefaultFmt = null;
        }

        public void RegisterEventDefaultFormat(FuncPtrDefaultFormat fnPtr)
        {
            FnPtrDefaultFmt = new FuncPtrDefaultFormat(fnPtr);
        }

        public void UnregisterEventDeviceVolume()
        {
            FnPtrDevVol = null;
        }

        public void RegisterEventDeviceVolume(FuncPtrDeviceVolume fnPtr)
        {
            FnPtrDevVol = new FuncPtrDeviceVolume(fnPtr);
        }

        public void UnregisterEventEffectValue()
        {
            FnPtrEffectVal = null;
        }

        public void RegisterEventEffectValue(FuncPtrEffectValue fnPtr)
        {
            FnPtrEffectVal = new FuncPtrEffectValue(fnPtr);
        }

        public void UnregisterEventAudioSession()
        {
            FnPtrAudSes = null;
        }

        public void RegisterEventAudioSession(FuncPtrAudioSession fnPtr)
        {
            FnPtrAudSes = new FuncPtrAudioSession(fnPtr);
        }

        public void DeregisterEventForegroundProcessInfo()
        {
            FnPtrForegndInfo = null;
        }

        public void RegisterEventForegroundProcessInfo(FuncPtrForegroundProcessInfo fnPtr)
        {
            FnPtrForegndInfo = new FuncPtrForegroundProcessInfo(fnPtr);
        }

        /// <summary>
        /// With doReg set, the callback delegate and this window's handle go to the SDK, and the
        /// handle is created if it does not exist yet. Without it, both are cleared, which
        /// Window_Closing uses to stop events before deinitializing.
        /// </summary>
        private Cmedia.XearSDK.EventSettings CreateEventSettings(bool doReg)
        {
            var settings = new Cmedia.XearSDK.EventSettings
            {
                Callback = doReg ? EventCallbackFuncPtr : null,
                UserData = doReg ? new WindowInteropHelper(Window.GetWindow(this)).EnsureHandle() : IntPtr.Zero
            };
            return settings;
        }

        /// <summary>
        /// Runs after the SDK event settings are applied in Window_Loaded. Events that arrive
        /// before this are dropped by the null checks in the dispatcher.
        /// </summary>
        private void RegisterCallbackFunction()
        {
            RegisterEventDeviceState(new FuncPtrDeviceState(OnDeviceStateChanged));
            RegisterEventDefaultDevice(new FuncPtrDefaultDevice(OnDefaultDeviceChanged));
            RegisterEventDefaultFormat(new FuncPtrDefaultFormat(OnDefaultFormatChanged));
            RegisterEventDeviceVolume(new FuncPtrDeviceVolume(OnDeviceVolumeChanged));
            RegisterEventEffectValue(new FuncPtrEffectValue(OnEffectValueChanged));
            RegisterEventAudioSession(new FuncPtrAudioSession(OnAudioSessionChanged));
            RegisterEventForegroundProcessInfo(new FuncPtrForegroundProcessInfo(OnForegroundChanged));
        }
        #region SubWindow
        /// <summary>
        /// Shows the content modally, centred on the application's main window. For example, a
        /// 1366-wide main window and a 600-wide sub-window give an X offset of 383. ShowDialog
        /// blocks until the sub-window closes, so subWindow is non-null only while it is open, and
        /// CloseSubWindowOnDeviceChange and RefreshLang depend on that.
        /// </summary>
        public void OpenSubWindow(UserControl userControl)
        {
            subWindow = new SubWindow(userControl, true);
            // 計算視窗位置
            var offsetX = (Application.Current.MainWindow.Width - subWindow.Width) / 2;
            var offsetY = (Application.Current.MainWindow.Height - subWindow.Height) / 2;
            subWindow.Left = Application.Current.MainWindow.Left + offsetX;
            subWindow.Top = Application.Current.MainWindow.Top + offsetY;
            subWindow.Owner = this;
            subWindow.ShowDialog();
            subWindow = null;

            Activate();
            Focus();
        }
        /// <summary>
        /// Posts without waiting, so pool-thread callers do not block on the UI thread. Nothing
        /// happens when no handler is registered.
        /// </summary>
        private void RefreshSubWindow()
        {
            Dispatcher.InvokeAsync(() => FnPtrRefresh?.Invoke());
        }
        private void RefreshSubWindow(string prop)
        {
            Dispatcher.InvokeAsync(() => FnPtrRefreshEffect?.Invoke(prop));
        }
        /// <summary>
        /// Waits on the UI thread. The sub-window decides whether a device change means it must
        /// close. Closing it lets ShowDialog in OpenSubWindow return and clear subWindow.
        /// </summary>
        private void CloseSubWindowOnDeviceChange()
        {
            Dispatcher.Invoke(() =>
            {
                if (subWindow != null)
                {
                    if (subWindow.IsNeedToClosed())
                    {
                        subWindow.Close();
                    }
                }
            });
        }
        #endregion
        #region GlobalProfile
        public void RefreshProfileButton()
        {
            LogHelper.Trace();
            Button_Profile.Refresh();
        }
        #endregion
        #region Language
        public void RefreshLang()
        {
            Dispatcher.Invoke(() =>
            {
                // Only consoles on the canvas, i.e. the shown ones, get the new language here.
                List<EndpointConsole> epConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();

                foreach (EndpointConsole epConsole in epConsoleList)
                {
                    epConsole.RefreshLang();
                }

                if (subWindow != null)
                {
                    subWindow.RefreshLang();
                }
            });
        }
        #endregion

        #region Battery
        /// <summary>
        /// Updates every shown console whose head-tracking HID handle equals the reporting handle;
        /// a zero handle never matches. It is called from the HID callback thread, so the controls
        /// are touched through the UI dispatcher.
        /// </summary>
        private async void UpdateBatteryInfo(IntPtr hidObj, int percentage, int charging)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    List<EndpointConsole> epConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
                    foreach (EndpointConsole epConsole in epConsoleList)
                    {
                        if (epConsole.devInfo.HeadTrackingHIDObj == hidObj && epConsole.devInfo.HeadTrackingHIDObj != IntPtr.Zero)
                        {
                            epConsole.RefreshPanelBattery(percentage, charging);
                        }
                    }
                });
            });
        }
        #endregion
    }
}
