/*
 * Shows and sets the left/right balance of one audio endpoint as a slider step from 0 to 20,
 * through the "VolumeLevelScalar" property of XearSDK. On load, InitBalancePanel writes centred
 * labels and disables the panel for one channel or fewer. UpdateUI then reads channels 0 and 1 and
 * turns their ratio into a step. Assigning BalanceValue only redraws the icon and labels. Only a
 * slider move to a new step calls OnBalanceChanged, which resets every channel to the master level
 * and scales down the odd or the even channels.
 */
using Cmedia;
using System;
using System.Windows;
using ElmeZa.UI.Helpers;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelBalance.xaml 的互動邏輯
    /// </summary>
    public partial class PanelBalance : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Which side the icon shows; RefreshBalanceIcon compares against the stored value and
        /// loads an image only when the side changes.
        /// </summary>
        private enum BalanceStatus
        {
            BS_Center,
            BS_Left,
            BS_Right,
        }
        /// <summary>
        /// With 1 or fewer, the panel is disabled and UpdateUI reads nothing; OnBalanceChanged
        /// loops over this many channels.
        /// </summary>
        int _channelCount;
        Guid _endpointUID;
        int _balanceValue;
        /// <summary>
        /// Last icon side applied; it starts at BS_Center, so a centred step loads no new image.
        /// </summary>
        BalanceStatus _balanceStatus;
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the border's layout space.
        /// </summary>
        public void ShowGamingBorder(bool show) { Border_IsCMDevice.Visibility = show?Visibility.Visible:Visibility.Hidden; }
        /// <summary>
        /// Slider step in 0..20. Setting it swaps the icon and relabels both sides; only a slider
        /// move pushes channel volumes. Each step is 5%, so 6 shows L 70% / R 30%.
        /// </summary>
        private int BalanceValue
        {
            get
            {
                return _balanceValue;
            }
            set
            {
                _balanceValue = value;
                // Steps 0 to 9 lean left, 10 is centre and 11 to 20 lean right.
                if (_balanceValue == 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Center);
                }
                else if (_balanceValue < 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Left);
                }
                else if (_balanceValue > 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Right);
                }

                var percentage = _balanceValue * 5;
                string Balance_RValue = string.Format("{0}%", percentage);
                string Balance_LValue = string.Format("{0}%", 100 - percentage);
                // The label text is queued on the dispatcher rather than set inline, so it appears
                // after the current handler returns.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Label_BalanceValueL.Content = Balance_LValue;
                    Label_BalanceValueR.Content = Balance_RValue;
                }));
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PanelBalance(int channelCount, Guid endpointUID)
        {
            this.InitializeComponent();
            _channelCount = channelCount;
            _endpointUID = endpointUID;

            // Sets the field, not the property, so no icon or label work runs before the control's
            // elements are loaded.
            _balanceValue = 10;
            _balanceStatus = BalanceStatus.BS_Center;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // InitBalancePanel must run first so that a mono endpoint is disabled and still shows
            // 50%/50%, since UpdateUI changes nothing for it.
            InitBalancePanel();
            UpdateUI();
            // Setting the slider fires ValueChanged; it is already the value read, so the device's
            // volumes are left as they are.
            Slider_Balance.Value = _balanceValue;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Channel 0 is taken as left and channel 1 as right, matching OnBalanceChanged, which
        /// lowers odd channels for a left lean. Example: left 0.6 and right 0.3 give a ratio of 0.5
        /// and an offset of 5, so the step is 5, shown as L 75% / R 25%.
        /// </summary>
        public void UpdateUI()
        {
            if (_channelCount > 1)
            {
                float[] volume = new float[2];
                for (int i = 0; i < 2; i++)
                {
                    CmErr error;
                    // The channel index goes in the int array; only outDat[0] is used, and the
                    // error is not checked.
                    XearSDK.GetProperty(_endpointUID, "VolumeLevelScalar", out float[] outDat, out error, new int[] { i });
                    volume[i] = outDat[0];
                }

                // Equal volumes leave this at 0, and the balance is centred below.
                double multiply = 0;
                // Divides the quieter channel by the louder one, so the ratio stays within 0..1.
                if (volume[0] < volume[1])
                {
                    multiply = (float)(volume[0] / volume[1]);
                }
                else if (volume[0] > volume[1])
                {
                    multiply = (float)(volume[1] / volume[0]);
                }
                // Truncates the quieter/louder ratio to one decimal, e.g. 0.57 becomes 0.5, giving
                // offset 5. Rounding first keeps floating error from dropping a ratio such as 0.7,
                // which OnBalanceChanged writes as a float just below it, one step short.
                double roundedGreaterThanN = Math.Truncate(Math.Round(multiply * 10, 4)) / 10;
                // Offset runs from 0 to 10; a silent channel gives a ratio of 0 and so a step of 0
                // or 20.
                int balanceOffset = (int)Math.Round((1 - roundedGreaterThanN) * 10);
                LogHelper.Debug($"balanceOffset: {balanceOffset}");
                if (volume[0] < volume[1])
                {
                    // Right is louder, so the step lands in 11..20; the branch below mirrors it
                    // into 0..9.
                    BalanceValue = 10 + balanceOffset;
                }
                else if (volume[0] > volume[1])
                {
                    BalanceValue = 10 - balanceOffset;
                }
                else
                {
                    BalanceValue = 10;
                }

            }
        }
        
        /// <summary>
        /// Writes the labels directly from _balanceValue, which is still 10 here, so both sides
        /// read 50%.
        /// </summary>
        private void InitBalancePanel()
        {
            var percentage = Convert.ToInt32(_balanceValue) * 5;
            string Balance_RValue = string.Format("{0}%", percentage);
            string Balance_LValue = string.Format("{0}%", 100 - percentage);

            Label_BalanceValueL.Content = Balance_LValue;
            Label_BalanceValueR.Content = Balance_RValue;

            if (_channelCount <= 1)
            {
                Grid_Balance.IsEnabled = false;
                // This image stays while the step is 10, because RefreshBalanceIcon sees BS_Center
                // unchanged and skips the swap.
                Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Disable");
            }
        }

        private void Slider_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only a new step moves the device's channels, not the slider following UpdateUI's read.
            bool changed = Convert.ToInt32(e.NewValue) != _balanceValue;
            // Goes through the setter even when unchanged, so the icon and labels follow every
            // ValueChanged event.
            BalanceValue = Convert.ToInt32(e.NewValue);
            if (changed)
                OnBalanceChanged();
            LogHelper.Debug($"Balance Value: {_balanceValue}");
        }

        private void RefreshBalanceIcon(BalanceStatus balanceStatus)
        {
            // Invoke runs synchronously on the UI thread, so the icon is current when the setter
            // continues.
            Dispatcher.Invoke(() =>
            {
                if (_balanceStatus != balanceStatus)
                {
                    LogHelper.Debug($"Balance status changed.");
                    _balanceStatus = balanceStatus;
                    switch (_balanceStatus)
                    {
                        case BalanceStatus.BS_Center:
                            Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Center");
                            break;
                        case BalanceStatus.BS_Right:
                            Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Right");
                            break;
                        case BalanceStatus.BS_Left:
                            Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Left");
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Channel -1 is passed to read the level that all channels are first set to. Then one side
        /// is scaled by the step's distance from its end. Example: step 6 with level 0.8 leaves
        /// even channels at 0.8 and sets odd channels to 0.48, which UpdateUI reads back as step 6.
        /// Step 10 leaves every channel at that level.
        /// </summary>
        private void OnBalanceChanged()
        {
            LogHelper.Trace();
            int channel = -1;
            CmErr error;
            XearSDK.GetProperty(_endpointUID, "VolumeLevelScalar", out float[] outDat, out error, new int[] { channel });
            // Every zero-based channel, 0 to _channelCount - 1, takes the master level first.
            for (channel = 0; channel < _channelCount; channel ++)
            {
                XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume
                {
                    Channel = channel,
                    Volume = outDat[0] 
                }, out error);
            }
            // Left lean: odd channels (the right side) are lowered.
            if (_balanceValue < 10)//adjust left
            {
                float multiply = 0;
                // Step 0 silences the odd channels outright instead of multiplying by zero.
                if(_balanceValue == 0)
                {
                    outDat[0] = 0;
                }
                else
                {
                    multiply = (float)_balanceValue / 10;
                    outDat[0] *= multiply;
                }


                // Odd indices 1, 3, 5 and so on; a two-channel endpoint touches only channel 1.
                for (channel = 1; channel < _channelCount; channel += 2)
                {
                    XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume
                    {
                        Channel = channel,
                        Volume = outDat[0]
                    }, out error);
                }
            }
            else if (_balanceValue > 10)//adjust right
            {
                float multiply = 0;
                // Step 20 silences every even channel.
                if(_balanceValue == 20)
                {
                    outDat[0] = 0;
                }
                else
                {
                    // Example: step 14 gives (20 - 14) / 10 = 0.6 of the level.
                    multiply = (float)(20 - _balanceValue) / 10;
                    outDat[0] *= multiply;
                }

                // Even indices 0, 2, 4 and so on, the left side.
                for (channel = 0; channel <= _channelCount-1; channel += 2)
                {
                    XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume
                    {
                        Channel = channel,
                        Volume = outDat[0]
                    }, out error);
                }
            }
        }

        /// <summary>
        /// Setting 10 fires ValueChanged only if the slider was off centre; that path writes the
        /// level to every channel with no scaling. When already centred, nothing is written.
        /// </summary>
        public void VolMinimizeTriggered(object sender, EventArgs e)
        {
            LogHelper.Debug("");
            Slider_Balance.Value = 10;
        }
    }
}
