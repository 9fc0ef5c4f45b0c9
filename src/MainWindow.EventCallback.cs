/*
 * Receives audio SDK events and HID reports from native code and turns them into UI updates.
 * EventCallbackDispatcher maps the native user-data handle back to the window and posts each event
 * to its registered handler on the UI thread. The handlers do their work on pool threads, which
 * marshal back to the UI thread where they touch controls. Device-state, default-device and
 * profile checks go through 500 ms restartable timers, so a burst of events causes one refresh.
 * HIDeventCallback turns raw report bytes into status, battery, timing and power-button actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;
using static Cmedia.XearSDK;
using static ElmeZa.UI.Driver.DriverInstance;
using static ElmeZa.UI.Driver.HIDSDK;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        /// <summary>
        /// Runs on whatever thread the SDK calls from. usrDat is the window handle put into the
        /// event settings. The call ends if that handle is zero, if its root visual is not a
        /// MainWindow, or if the payload cannot be converted. That window supplies only the
        /// dispatcher; the handlers invoked are this instance's slots, and a null slot drops the
        /// event.
        /// </summary>
        private void EventCallbackDispatcher(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat)
        {
            if (usrDat == IntPtr.Zero)
                return;

            MainWindow window = HwndSource.FromHwnd(usrDat)?.RootVisual as MainWindow;
            if (window == null)
                return;

            if (!ToCSWrappedArray(datType, arrLen, arrDat, out var csArrDat))
                return;

            Console.WriteLine("EventCallbackDispatcher(): {0}", cbType.ToString());
            switch (cbType)
            {
                case CmCallbackType.CCT_DeviceState:
                    // Only the first element of the converted payload is used: an int state here,
                    // a property name for effect values, and a process record for foreground
                    // changes.
                    window.Dispatcher.InvokeAsync(() => { FnPtrDevState?.Invoke(audEndptUID, (CmDeviceState)((int[])csArrDat)[0]); });
                    break;
                case CmCallbackType.CCT_DefaultDevice:
                    window.Dispatcher.InvokeAsync(() => { FnPtrDefaultDev?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_DefaultFormat:
                    window.Dispatcher.InvokeAsync(() => { FnPtrDefaultFmt?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_DeviceVolume:
                    window.Dispatcher.InvokeAsync(() => { FnPtrDevVol?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_EffectValue:
                    window.Dispatcher.InvokeAsync(() => { FnPtrEffectVal?.Invoke(audEndptUID, ((string[])csArrDat)[0]); });
                    break;
                case CmCallbackType.CCT_AudioSession:
                    window.Dispatcher.InvokeAsync(() => { FnPtrAudSes?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_Foreground:
                    window.Dispatcher.InvokeAsync(() => { FnPtrForegndInfo?.Invoke(((ProcessInfo[])csArrDat)[0]); });
                    break;
            }
        }

        private async void OnDeviceStateChanged(Guid audEndptUID, CmDeviceState state)
        {
            Console.WriteLine("[OnDeviceStateChanged] audEndptUID: {0}, state: {1}", audEndptUID.ToString(), state.ToString());
            // Runs before the debounce, so a sub-window that reports it must close goes away at
            // once rather than 500 ms later.
            CloseSubWindowOnDeviceChange();
            await Task.Run(() =>
            {
                DeviceChangedDebouncer();
            });
        }

        private async void OnDefaultDeviceChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnDefaultDeviceChanged] audEndptUID: {0}", audEndptUID.ToString());
            await Task.Run(() =>
            {
                DefaultDeviceDebouncer();
            });
        }

        private async void OnDefaultFormatChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnDefaultFormatChanged] audEndptUID: {0}", audEndptUID.ToString());
            await Task.Run(() =>
            {
                RefreshSubWindow();
            });
        }

        private async void OnDeviceVolumeChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnDeviceVolumeChanged] audEndptUID: {0}", audEndptUID.ToString());
            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, CmCallbackType.CCT_DeviceVolume);
            });
        }

        private async void OnEffectValueChanged(Guid audEndptUID, string prop)
        {
            // A property whose name compares equal to any ignored entry ends the handler before
            // logging, profile tracking or refresh.
            foreach (string ignoreProp in IgnorePropertyList)
            {
                if (prop.CompareTo(ignoreProp) == 0)
                {
                    return;
                }
            }

            Console.WriteLine("[OnEffectValueChanged] audEndptUID: {0}, prop: {1}", audEndptUID.ToString(), prop);
            // Queues the pair for the delayed profile check, while the panel refresh below runs
            // straight away.
            ProfileChangedDebouncer(audEndptUID, prop);

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, prop);
                RefreshSubWindow(prop);
            });
        }

        private async void OnAudioSessionChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnAudioSessionChanged] audEndptUID: {0}", audEndptUID.ToString());
            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, CmCallbackType.CCT_AudioSession);
            });
        }

        private async void OnForegroundChanged(ProcessInfo info)
        {
            string fileName = System.IO.Path.GetFileName(info.FilePath);
            LogHelper.Debug("Process Info: " + fileName);
            LogHelper.Debug("Process Path: " + info.FilePath);

            await Task.Run(() =>
            {
                // Runs on a pool thread; only an exact path match switches the profile.
                CheckProfileAutoSwitch(info);
            });
        }

        private void RefreshDefaultDeviceIcon()
        {
            Console.WriteLine("Refresh Default Device Icon");
            RefreshSubWindow();
            Dispatcher.Invoke(() =>
            {
                // All shown consoles re-read their jack information, not just the one whose GUID
                // came with the event.
                List<EndpointConsole> epConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
                foreach (EndpointConsole epConsole in epConsoleList)
                {
                    epConsole.RefreshPanelJackInformation();
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread and waits. Only volume and session events do anything; any other
        /// eventID, including the default, leaves the consoles alone. The lookup uses the full
        /// console list, so hidden consoles are refreshed as well.
        /// </summary>
        private void RefreshEndpointControl(Guid audEndptUID, CmCallbackType eventID = CmCallbackType.CCT_Unknown)
        {
            Dispatcher.Invoke(() =>
            {
                List<EndpointConsole> epConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();

                // With nothing on the canvas, no refresh is done even for a hidden console.
                if (epConsoleList.Count == 0)
                    return;

                if (eventID == CmCallbackType.CCT_DeviceVolume)
                {
                    EndpointConsole epConsole = GetEndpointConsole(audEndptUID);
                    if (epConsole != null)
                    {
                        epConsole.RefreshPanelMute();
                        epConsole.RefreshPanelVolume();
                    }
                }
                else if (eventID == CmCallbackType.CCT_AudioSession)
                {
                    EndpointConsole epConsole = GetEndpointConsole(audEndptUID);
                    if (epConsole != null)
                    {
                        epConsole.RefreshPanelSession();
                    }
                }
            });
        }

        private void RefreshEndpointControl(Guid audEndptUID, string propName)
        {
            // Unlike the overload above, this does not switch to the UI thread itself. From
            // OnEffectValueChanged it runs on a pool thread.
            EndpointConsole epConsole = GetEndpointConsole(audEndptUID);
            if (epConsole != null)
            {
                epConsole.RefreshPanelEffect(propName);
            }
        }

        /// <summary>
        /// Called on the debounce timer's thread. After a 100 ms wait, the UI thread rebuilds in
        /// dependency order: the driver's device list comes first because the HID registration and
        /// the console rebuild read it, then the layout and the sub-window refresh.
        /// </summary>
        private void AudioEndpointRemovalArrivalCallback()
        {
            Task.Delay(100).Wait();
            Dispatcher.Invoke(() =>
            {
                DriverInstance.getInstance().RebuildAllDeviceList();
                InitHIDDevice();
                RebuildEndpointConsoleList();
                RefreshCanvas();
                RefreshSubWindow();
            });
        }

        private void CheckProfileAutoSwitch(ProcessInfo info)
        {
            LogHelper.Trace();

            // Matches the foreground executable path with exact, case-sensitive string equality;
            // the first matching entry wins.
            var autoSwitchItem = DriverInstance.getInstance().AutoSwitchCollection.Find(x => x.appPath == info.FilePath);

            if (autoSwitchItem != null)
            {
                LogHelper.Debug("FilePath Matched, Auto Switch.");
                DriverInstance.getInstance().ProfileChanged(autoSwitchItem.bindingProfileName);
                RefreshProfileButton();
            }
        }

        /// <summary>
        /// Debounce: each event restarts a 500 ms one-shot timer, so a burst of device changes
        /// yields one rebuild 500 ms after the last one. Events come on pool threads and the timer
        /// fires on its own, so the timer fields change under debouncerLock.
        /// </summary>
        private readonly object debouncerLock = new object();
        private Timer deviceChangedDebouncer = null;
        /// <summary>
        /// Example: state events at 0, 200 and 400 ms each restart the timer, so RefreshDevice runs
        /// once, at about 900 ms.
        /// </summary>
        private void DeviceChangedDebouncer()
        {
            lock (debouncerLock)
            {
                if (deviceChangedDebouncer == null)
                {
                    deviceChangedDebouncer = new Timer(500);
                    deviceChangedDebouncer.Elapsed += (s, e) => RefreshDevice();
                    deviceChangedDebouncer.AutoReset = false;
                }

                // 重置計時器（屬性值變動時會不斷觸發，snapshoot讀入會花超過20ms以上時間）
                deviceChangedDebouncer.Stop();
                deviceChangedDebouncer.Start();
            }
        }

        private void RefreshDevice()
        {
            lock (debouncerLock)
            {
                // The field is cleared under the lock, so an event during the rebuild starts a new
                // timer instead of restarting this spent one. The rebuild itself runs outside the
                // lock, so such events do not wait for it.
                deviceChangedDebouncer?.Stop();
                deviceChangedDebouncer = null;
            }
            AudioEndpointRemovalArrivalCallback();
        }

        private Timer defaultDeviceDebouncer = null;
        /// <summary>
        /// Same restart-on-each-event pattern as DeviceChangedDebouncer, ending in
        /// RefreshDefaultDevice.
        /// </summary>
        private void DefaultDeviceDebouncer()
        {
            lock (debouncerLock)
            {
                if (defaultDeviceDebouncer == null)
                {
                    defaultDeviceDebouncer = new Timer(500);
                    defaultDeviceDebouncer.Elapsed += (s, e) => RefreshDefaultDevice();
                    defaultDeviceDebouncer.AutoReset = false;
                }

                // 重置計時器（屬性值變動時會不斷觸發，snapshoot讀入會花超過20ms以上時間）
                defaultDeviceDebouncer.Stop();
                defaultDeviceDebouncer.Start();
            }
        }

        private void RefreshDefaultDevice()
        {
            lock (debouncerLock)
            {
                defaultDeviceDebouncer?.Stop();
                defaultDeviceDebouncer = null;
            }
            RefreshDefaultDeviceIcon();
        }

        // profile改為gui draw完後才同步button改變，按鈕的變動觸發事件早於traynotify
        private List<(Guid, string)> propertyChangedList = new List<(Guid, string)>();
        private Timer profileChangedDebouncer = null;
        /// <summary>
        /// Collects (endpoint, property) pairs and restarts a 500 ms timer, so one check covers a
        /// whole burst of effect changes.
        /// </summary>
        private void ProfileChangedDebouncer(Guid audEndptUID, string propertyName)
        {
            if (profileChangedDebouncer == null)
            {
                profileChangedDebouncer = new Timer(500);
                profileChangedDebouncer.Elapsed += (s, e) => CheckProfileProperty();
                profileChangedDebouncer.AutoReset = false;
            }

            // The timer thread reads and clears the list in CheckProfileProperty.
            lock (propertyChangedList)
                propertyChangedList.Add((audEndptUID, propertyName));

            // 重置計時器（屬性值變動時會不斷觸發，snapshoot讀入會花超過20ms以上時間）
            profileChangedDebouncer.Stop();
            profileChangedDebouncer.Start();
        }

        /// <summary>
        /// Runs on the timer thread once 500 ms pass with no new pair. Pairs are checked in arrival
        /// order, and the first one the driver reports as a profile change refreshes the profile
        /// button and ends the pass. The list is emptied either way. For example, three changes in
        /// one burst give one pass and at most one button refresh.
        /// </summary>
        private void CheckProfileProperty()
        {
            LogHelper.Trace();
            profileChangedDebouncer?.Stop();
            profileChangedDebouncer = null;

            lock (propertyChangedList)
            {
                LogHelper.Debug($"propertyChangedList Count: {propertyChangedList.Count}");
                foreach (var propertyChanged in propertyChangedList)
                {
                    LogHelper.Debug("Check Property Name: " + propertyChanged.Item2);
                    if (DriverInstance.getInstance().CheckProfileChanged(propertyChanged.Item1, propertyChanged.Item2))
                    {
                        RefreshProfileButton();
                        propertyChangedList.Clear();
                        break;
                    }
                }

                propertyChangedList.Clear();
            }
        }

        /// <summary>
        /// Runs on the HID SDK's calling thread and ignores calls with zero user data. Otherwise
        /// dataSize bytes are copied from the native buffer before any byte is read, and the whole
        /// report is logged in hex.
        /// </summary>
        private void HIDeventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData)
        {
            if (userData != IntPtr.Zero)
            {
                byte[] managedArray = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(data, managedArray, 0, dataSize);


                StringBuilder sb = new StringBuilder();
                sb.Append($"[DeviceToHostCallback] sdkObj: {sdkObj}, hidEndpointObj: {hidEndpointObj}, data: ");
                for (int i = 0; i < managedArray.Length; i++)
                {
                    sb.Append(managedArray[i].ToString("X2"));
                    sb.Append(" ");
                }
                Console.WriteLine(sb.ToString());

                // Byte 0 picks the report family. For head-tracking reports, byte 1 picks the
                // kind: a command response with its status in byte 2, coordinate data of which
                // only the arrival time is kept, or battery data with the percentage in byte 2 and
                // the charging flag in byte 3.
                if (managedArray[0] == htReportID)
                {
                    if (managedArray[1] == htCommandID) //響應host命令
                    {
                        Console.WriteLine($"Received HID response: 0x{managedArray[2]:X2}");
                        // Byte 2 goes to the driver as the status. When the first three bytes also
                        // match the recenter layout described below, head tracking is reset; the
                        // position and confidence bytes are not read.
                        DriverInstance.getInstance().UpdateDeviceStatus(managedArray[2]);

                        // 檢查是否是Recenter命令
                        //Recenter: 0xC9–0xFF–0xFF–XPOS–YPOS–ZPOS–GAZE_CONFIDENCE
                        if (managedArray[2] == 0xC9 && managedArray[3] == 0xFF && managedArray[4] == 0xFF)
                        {
                            Console.WriteLine("Received Recenter button command");
                            DriverInstance.getInstance().HeadTrackingReset();
                        }
                    }
                    else if (managedArray[1] == htCoordinateQ4 || managedArray[1] == htCoordinateRAW) //座標數據
                    {
                        // Records the arrival time in Environment.TickCount milliseconds.
                        DriverInstance.getInstance().lastHIDTime = Environment.TickCount;
                    }
                    else if (managedArray[1] == htBatteryID) //電池電量
                    {
                        LogHelper.Debug($"hidObj {hidEndpointObj} Received Data: {managedArray[0]:X2} {managedArray[1]:X2} {managedArray[2]:X2} {managedArray[3]:X2}");
                        DriverInstance.getInstance().UpdateDeviceStatus();
                        UpdateBatteryInfo(hidEndpointObj, managedArray[2], managedArray[3]);
                    }
                }
                else if (managedArray[0] == reportID_XearHID)
                {
                    // Passes byte 1 to the driver together with the reporting HID endpoint handle.
                    DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj, managedArray[1]);
                }

                // PWR BTN handle
                if (dataSize == 5)
                {
                    // Any five-byte report, whatever its first byte, is also read as a
                    // power-button report, where a set bit 0 in byte 2 means pressed.
                    var buttonBit = managedArray[2];
                    ButtonState state;
                    if ((buttonBit & 0x1) == 0x1)
                    {
                        state = ButtonState.Pressed;
                    }
                    else if ((buttonBit & 0x1) == 0x0)
                    {
                        state = ButtonState.Released;
                    }
                    else
                    {
                        state = ButtonState.None;
                    }

                    // Fires only on a change into Pressed, so a held button that keeps reporting
                    // pressed triggers once. For example, the bit 0 sequence 0, 1, 1, 0, 1 fires
                    // on the second and fifth reports.
                    if (_lastState == ButtonState.Released || _lastState == ButtonState.None)
                    {
                        if (state == ButtonState.Pressed)
                        {
                            LogHelper.Debug("Button pressed, Triggered 7.1 VSS");
                            DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj);
                        }
                    }

                    _lastState = state;
                }
            }
        }
    }
}
