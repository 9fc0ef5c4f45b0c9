/*
 * Shows the battery level and charging state of one HID device. On load, it asks the driver for
 * battery data; if the request is accepted, it shows the content and starts a timer that repeats
 * the request. UpdateUI takes a percentage and a charging-state code from its caller and picks the
 * images and label. BatteryInfoLost switches to the disconnected image when a request fails or
 * state 0x1A arrives. Unloading stops the timer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelBattery.xaml 的互動邏輯
    /// </summary>
    public partial class PanelBattery : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// IntPtr.Zero hides the panel and starts no polling.
        /// </summary>
        IntPtr _hidObj;
        int _percentage = 0;
        int _chargingState = 0;
        /// <summary>
        /// A System.Threading.Timer fires on a thread-pool thread, which is why UI changes in the
        /// callbacks go through the dispatcher.
        /// </summary>
        Timer batteryQueryTimer;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PanelBattery(IntPtr hidObj)
        {
            this.InitializeComponent();
            _hidObj = hidObj;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            bool isShow = false;
            if (_hidObj == IntPtr.Zero)
            {
                isShow = false;
            }
            else
            {
                // The panel is shown and polled only if this first request returns true.
                if (DriverInstance.getInstance().RequestBattery(_hidObj))
                {
                    isShow = true;
                }
                else
                {
                    isShow = false;
                }
            }

            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (isShow)
                {
                    Grid_Content.Visibility = Visibility.Visible;
                }
                else
                {
                    Grid_Content.Visibility = Visibility.Hidden;
                }
            }));

            resetTimerMonitorBattery(isShow);
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            resetTimerMonitorBattery(false);
        }

        /// <summary>
        /// Stops and drops any current timer before deciding whether to start a new one. A due time
        /// of 0 fires the first request at once, then every updateInterval ms (10 s by default).
        /// </summary>
        private void resetTimerMonitorBattery(bool monitor, int updateInterval = 10000)
        {
            batteryQueryTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            batteryQueryTimer = null;

            if (monitor == true)
            {
                batteryQueryTimer = new Timer((obj) =>
                {
                    OnUpdateUI();
                }, this, 0, updateInterval);
            }
        }

        /// <summary>
        /// Runs on the timer's thread-pool thread; it shows no level itself and only marks the
        /// battery lost when the request is refused.
        /// </summary>
        public void OnUpdateUI()
        {
            Console.WriteLine("OnUpdateUI()");
            if (!DriverInstance.getInstance().RequestBattery(_hidObj))
            {
                BatteryInfoLost();
            }
        }

        /// <summary>
        /// Levels map to five images: 75–100 → 100, 50–74 → 75, 25–49 → 50, 5–24 → 25 and 0–4 → 00.
        /// For example, 62 selects Img_BatteryLevel_75. A value outside 0..100 leaves bImage null,
        /// so the level image is cleared.
        /// </summary>
        public void UpdateUI(int percentage, int chargingState)
        {
            LogHelper.Debug($"{_hidObj}: percentage: {percentage}, chargingState: 0x{chargingState:X2}");

            _percentage = percentage;
            _chargingState = chargingState;

            BitmapImage bImage = null;

            if (_percentage <= 100 && _percentage >= 75)
            {
                bImage = (BitmapImage)FindResource("Img_BatteryLevel_100");
            }
            else if (_percentage < 75 && _percentage >= 50)
            {
                bImage = (BitmapImage)FindResource("Img_BatteryLevel_75");
            }
            else if (_percentage < 50 && _percentage >= 25)
            {
                bImage = (BitmapImage)FindResource("Img_BatteryLevel_50");
            }
            else if (_percentage < 25 && _percentage >= 5)
            {
                bImage = (BitmapImage)FindResource("Img_BatteryLevel_25");
            }
            else if (_percentage < 5 && _percentage >= 0)
            {
                bImage = (BitmapImage)FindResource("Img_BatteryLevel_00");
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Only Collapsed is restored; content hidden at load by a refused request stays
                // Hidden.
                if (Grid_Content.Visibility == Visibility.Collapsed)
                {
                    Grid_Content.Visibility = Visibility.Visible;
                }
                Img_Battery.Source = bImage;
                Img_Battery.Visibility = Visibility.Visible;
                Label_Battery.Content = $"{_percentage}%";
                Label_Battery.Visibility = Visibility.Visible;
                Img_Battery_Disconnect.Visibility = Visibility.Hidden;
                // Codes 0x02 and 0x04 hide the state image, 0x03 shows Img_BatteryState_Charging
                // and 0x1A goes to the lost view. Any other code leaves the state image as it was.
                if((_chargingState == 0x02) || (_chargingState == 0x04))
                {
                    Img_Battery_State.Visibility = Visibility.Hidden;
                }
                else if (_chargingState == 0x03)
                {
                    Img_Battery_State.Visibility = Visibility.Visible;
                    Img_Battery_State.Source = (BitmapImage)FindResource("Img_BatteryState_Charging");
                }
                else if (_chargingState == 0x1A)
                {
                    // Queues another dispatcher action, which then hides the level image and label
                    // that were just made visible.
                    BatteryInfoLost();
                }
            }));
        }

        /// <summary>
        /// Grid_Content's visibility is left unchanged; only the images and label inside it switch.
        /// </summary>
        private void BatteryInfoLost()
        {
            Console.WriteLine("BatteryInfoLost()");
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Img_Battery.Visibility = Visibility.Hidden;
                Img_Battery_State.Visibility = Visibility.Hidden;
                Label_Battery.Visibility = Visibility.Hidden;
                Img_Battery_Disconnect.Visibility = Visibility.Visible;
            }));
        }
    }
}
