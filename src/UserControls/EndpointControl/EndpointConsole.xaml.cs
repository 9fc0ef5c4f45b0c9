using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cmedia;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.UserControls.EndpointControl.PropertyPanel;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl
{
    /// <summary>
    /// One endpoint's panel on the main window's canvas: name, default mark, mute, master volume,
    /// session count, and the effect, balance and battery panels.
    /// </summary>
    public partial class EndpointConsole : UserControl
    {
        public JackDeviceInfo devInfo;
        public bool isShow;
        public int orderInCanvas;

        private readonly PanelEffect panelEffect;
        private readonly PanelBalance panelBalance;
        private readonly PanelBattery panelBattery;

        /// <summary>
        /// Set while a refresh sets the controls, so their handlers do not write the value back.
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Pointer position on the canvas at the last drag step; null when no drag runs.
        /// </summary>
        private Point? dragPoint;

        private MainWindow MW => (MainWindow)Application.Current.MainWindow;

        public EndpointConsole(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.devInfo = devInfo;

            panelEffect = new PanelEffect(devInfo);
            panelBalance = new PanelBalance(devInfo.channelCount, devInfo.audEndptUID);
            panelBattery = new PanelBattery(devInfo.HeadTrackingHIDObj);
            panelEffect.ShowGamingBorder(devInfo.isCMDevice);
            panelBalance.ShowGamingBorder(devInfo.isCMDevice);
            Content_Effect.Content = panelEffect;
            Content_Balance.Content = panelBalance;
            Content_Battery.Content = panelBattery;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshPanelJackInformation();
            RefreshPanelMute();
            RefreshPanelVolume();
            RefreshPanelSession();
            RefreshLang();
        }

        public void RefreshPanelJackInformation()
        {
            TextBlock_FriendlyName.Text = devInfo.friendlyName;
            XearSDK.GetProperty(devInfo.audEndptUID, "IsDefault", out int isDefault, out CmErr _);
            Label_Default.Visibility = isDefault == 1 ? Visibility.Visible : Visibility.Hidden;
        }

        public void RefreshPanelMute()
        {
            XearSDK.GetProperty(devInfo.audEndptUID, "Mute", out int mute, out CmErr _);
            CheckBox_Mute.IsChecked = mute == 1;
        }

        public void RefreshPanelVolume()
        {
            if (XearSDK.GetProperty(devInfo.audEndptUID, "VolumeLevelScalar", out float[] volume, out CmErr _, new int[] { -1 }))
            {
                isRefreshing = true;
                Slider_Volume.Value = Math.Round(volume[0] * 100);
                isRefreshing = false;
            }
        }

        public void RefreshPanelSession()
        {
            XearSDK.GetProperty(devInfo.audEndptUID, "AudioSessionCount", out int sessionCount, out CmErr _);
            Label_Session.Content = $"Sessions: {sessionCount}";
        }

        /// <summary>
        /// Called from worker threads too, so it runs on the panel's dispatcher.
        /// </summary>
        public void RefreshPanelEffect(string prop)
        {
            Dispatcher.Invoke(() => panelEffect.UpdateUI(prop));
        }

        public void RefreshPanelBattery(int percentage, int chargingState)
        {
            panelBattery.UpdateUI(percentage, chargingState);
        }

        public void RefreshLang()
        {
            panelEffect.RefreshLang();
        }

        private void CheckBox_Mute_Click(object sender, RoutedEventArgs e)
        {
            XearSDK.SetProperty(devInfo.audEndptUID, "Mute", CheckBox_Mute.IsChecked == true ? 1 : 0, out CmErr _);
        }

        /// <summary>
        /// Only the user's change is written; a master volume set to 0 also recentres the balance.
        /// </summary>
        private void Slider_Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isRefreshing)
                return;

            XearSDK.SetProperty(devInfo.audEndptUID, "VolumeLevelScalar", new ChannelVolume { Channel = -1, Volume = (float)(e.NewValue / 100) }, out CmErr _);
            if (e.NewValue == 0)
            {
                panelBalance.VolMinimizeTriggered(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dragging the header moves the panel on the canvas; the main window reorders the others.
        /// </summary>
        private void Grid_Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Canvas canvas = Parent as Canvas;
            if (e.ChangedButton != MouseButton.Left || canvas == null || canvas.Children.Count < 2)
                return;

            dragPoint = e.GetPosition(canvas);
            Grid_Header.CaptureMouse();
            MW.OnEndpointConsoleMoved();
            // Handled, so the main window does not start its own DragMove.
            e.Handled = true;
        }

        private void Grid_Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragPoint == null)
                return;

            Point point = e.GetPosition((Canvas)Parent);
            double movedPixel = point.X - dragPoint.Value.X;
            Canvas.SetLeft(this, Canvas.GetLeft(this) + movedPixel);
            dragPoint = point;
            MW.OnEndpointConsoleOrderdChanged(this, movedPixel);
        }

        private void Grid_Header_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                Grid_Header.ReleaseMouseCapture();
        }

        /// <summary>
        /// The drag ends when the button is released or the capture is lost otherwise.
        /// </summary>
        private void Grid_Header_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (dragPoint == null)
                return;

            dragPoint = null;
            MW.AlignConsole();
        }
    }
}
