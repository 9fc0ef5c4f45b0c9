/*
 * Sets up the main window and manages its lifetime. The constructor starts the audio and HID SDKs
 * and creates the native callback delegates. Window_Loaded registers events, the tray and the
 * hotkey, then builds the endpoint consoles. Window_Closing removes the callbacks before shutting
 * the SDKs down. If either SDK fails to start, an error is shown and the window closes, and
 * AutoSize picks one of three fixed widths from the number of shown consoles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.Keyboard;
using ElmeZa.UI.UserControls;
using ElmeZa.UI.UserControls.EndpointControl;
using static ElmeZa.UI.Driver.DriverInstance;
using static ElmeZa.UI.Driver.HIDSDK;

namespace ElmeZa.UI
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        private SystemTray _systemTray;
        /// <summary>
        /// Set by the -s argument; it hides the window once Window_Loaded finishes.
        /// </summary>
        bool isSilent = false;

        private RegisterHotKeyHelper registerHotKeyHelper;

        /// <summary>
        /// This window's handle, used as the HID callback user data and for the hotkey
        /// registration.
        /// </summary>
        IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// Window widths in pixels that AutoSize uses for four or more, exactly three, and at most
        /// two shown consoles.
        /// </summary>
        private const int FullSize = 1366;
        private const int TripleSize = 1042;
        private const int DualSize = 730;


        public MainWindow()
        {
            InitializeComponent();
            // The title comes from the entry assembly's title attribute and is null when that
            // attribute is missing.
            this.Title = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false).OfType<System.Reflection.AssemblyTitleAttribute>().FirstOrDefault()?.Title;

            // 添加DriverInstance初始化
            DriverInstance.getInstance();

            // SIT Drive & HID SDK-底層初始化
            if (!Cmedia.XearSDK.Initialize(out var _))
            {
                MessageBox.Show("SDK Initial fail!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Close in the constructor does not end it, so it returns before the later steps.
                Close();
                return;
            }

            if (!DriverInstance.getInstance().HIDSDKInit())
            {
                MessageBox.Show("HIDSDK Initial fail!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }

            // 取得Window元件做為CallbackFunctions_UserData
            Window currentWindow = Window.GetWindow(this);
            // EnsureHandle creates the native window now, before it is shown, so the handle exists
            // when the HID callback and the hotkey are registered.
            hWnd = new WindowInteropHelper(currentWindow).EnsureHandle();

            // 註冊Event Callback
            EventCallbackFuncPtr = new Cmedia.XearSDK.CmFuncPtrCallback(EventCallbackDispatcher);
            // Holding the delegates in fields keeps them reachable while native code can still
            // call them.
            HIDEventCallbackFuncPtr = new fp_NotifyEventHIDData(HIDeventCallback);

            LaunchArguments();
        }

        /// <summary>
        /// Launch Arguments
        /// </summary>
        private void LaunchArguments()
        {
            // Options match case-insensitively, and the first element, the program path, matches
            // neither. The text after -log: must parse as a LogHelper.LogLevel name, ignoring
            // case; an unknown name only logs a warning and leaves the level as it was.
            string[] args = Environment.GetCommandLineArgs();

            foreach (var arg in args)
            {
                if (arg.Equals("-s", StringComparison.OrdinalIgnoreCase)) isSilent = true;
                else if (arg.StartsWith("-log:", StringComparison.OrdinalIgnoreCase))
                {
                    string levelStr = arg.Substring("-log:".Length);
                    if (Enum.TryParse(levelStr, true, out LogHelper.LogLevel level))
                    {
                        LogHelper.CurrentLevel = level;
                        LogHelper.Info("Log level set to " + level.ToString());
                    }
                    else
                    {
                        LogHelper.Warning("Invalid log level specified: " + levelStr);
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters here. The license is activated and SDK events are enabled before the
            // handlers are attached, and the driver's device list is rebuilt before the HID
            // registration and the console build read it.
            LogHelper.Trace("Begin");
            // 激活GUID
            DriverInstance.getInstance().ActivateGUIDLicense();

            // Set Event Settings
            Cmedia.XearSDK.SetEventSettings(CreateEventSettings(true), out var _);
            RegisterCallbackFunction();

            // Initial SystemTray
            _systemTray = new SystemTray();
            // Restoring from the tray shows and activates the window. Closing from the tray goes
            // through Close, which runs Window_Closing and the application shutdown.
            _systemTray.ResumeWindowRequested += () =>
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.Show();
                this.Activate();
            };
            _systemTray.CloseWindowRequested += () =>
            {
                Close();
            };


            // Register Shortcut
            if (DriverInstance.getInstance().LoadHotKey())
            {
                // The hotkey is registered only when the saved setting asks for it.
                registerHotKeyHelper = new RegisterHotKeyHelper();
                registerHotKeyHelper.RegisterHotKey(hWnd);
            }

            DriverInstance.getInstance().RebuildAllDeviceList();

            InitHIDDevice();
            RebuildEndpointConsoleList();
            RefreshCanvas();

            InitGuideControl();

            RefreshProfileButton();

            if (isSilent)
                this.Hide();

            LogHelper.Trace("End");
        }

        /// <summary>
        /// Unregisters the hotkey and clears the SDK and HID callbacks before deinitializing, so no
        /// event reaches the window during teardown. Then it disposes the tray and shuts the
        /// application down.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Console.WriteLine("MainWindow: Window_Closing()");
            if (registerHotKeyHelper != null)
            {
                registerHotKeyHelper.UnregisterHotKey(hWnd);
            }

            #region Close SDK
            Cmedia.XearSDK.SetEventSettings(CreateEventSettings(false), out var _);

            DriverInstance.getInstance().SetHIDEventCallbackValue(new CmValueEventCallbackHIDRemovalArrival
            {
                callback = null,
                userData = IntPtr.Zero
            });

            Cmedia.XearSDK.Deinitialize(out var _);
            DriverInstance.getInstance().HIDSDKUninit();
            #endregion

            _systemTray?.Dispose();
            Application.Current.Shutdown();
        }

        private void InitHIDDevice()
        {
            // HIDeventCallback ignores calls with zero user data, so hWnd must already be set, as
            // the constructor does.
            DriverInstance.getInstance().RegisterHIDCallBack(new CmValueEventCallbackHIDData
            {
                callback = HIDEventCallbackFuncPtr,
                userData = hWnd
            });
        }

        /// <summary>
        /// A config value of 1 turns the guide off entirely; otherwise it is shown unless the saved
        /// setting disables it. Removing the guide calls AutoSize, because while the guide is
        /// present the window is forced to full width.
        /// </summary>
        private void InitGuideControl()
        {
            if (DriverInstance.getInstance().configManager.jsonAppConfig.DisableMainGuide == 1)
            {
                return;
            }

            if (!DriverInstance.getInstance().LoadIsDisableMainGuide())
            {
                MainGuideControl mainGuide = new MainGuideControl();
                mainGuide.RequestRemoval += (s, e) =>
                {
                    Panel_GuideControl.Children.Remove((MainGuideControl)s);
                    AutoSize(true);
                };
                Panel_GuideControl.Children.Add(mainGuide);
            }
        }

        /// <summary>
        /// Passing false forces full width, and a guide on screen also forces full width. Otherwise
        /// the shown count chooses the width: 0 to 2 consoles give 730, 3 give 1042, and 4 or more
        /// give 1366. When called from RefreshCanvas it is already on the UI thread, so Invoke runs
        /// inline.
        /// </summary>
        public void AutoSize(bool enable = true)
        {
            if (!enable)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.Width = FullSize;
                    Rect_Background.Width = FullSize;
                });
                return;
            }
            foreach (var item in Panel_GuideControl.Children)
            {
                if (item is MainGuideControl)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Width = FullSize;
                        Rect_Background.Width = FullSize;
                    });
                    return;
                }
            }

            int countShown = 0;
            foreach (EndpointConsole endpointConsole in epConsoleList)
            {
                if (endpointConsole.isShow) countShown++;
            }

            this.Dispatcher.Invoke(() =>
            {
                if (countShown <= 2)
                {
                    this.Width = DualSize;
                    Rect_Background.Width = DualSize;
                }
                else if (countShown == 3)
                {
                    this.Width = TripleSize;
                    Rect_Background.Width = TripleSize;
                }
                else
                {
                    this.Width = FullSize;
                    Rect_Background.Width = FullSize;
                }
            });
        }
    }
}
