/*
 * Builds the effect panel for one endpoint. The constructor asks the driver instance for the
 * endpoint's supported effect categories in order and adds one EffectSwitchControl per category.
 * It shows the recording-mode group only when a capture endpoint supports all three modes. After
 * loading, the control registers RefreshEffect with the main window, so later changes re-read the
 * matching switches and the radio buttons. Unloading removes that registration. Radio clicks go to
 * a RecordingEffectHandler bound to the same endpoint UID.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.AudioUtility;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.EffectControls.RecordingEffect;
using ElmeZa.UI.UserControls;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// The effect settings of one endpoint: a switch per effect and, for a microphone that holds
    /// them, the recording effect's mode.
    /// </summary>
    public partial class EffectControl : UserControl
    {
        private readonly JackDeviceInfo _devInfo;
        private readonly RecordingEffectHandler recordingEffectHandler;

        /// <summary>
        /// The main window is cast again on every use, so this throws an InvalidCastException if
        /// the application's main window is not a MainWindow.
        /// </summary>
        private MainWindow MW => (MainWindow)Application.Current.MainWindow;

        public EffectControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            _devInfo = devInfo;
            recordingEffectHandler = new RecordingEffectHandler(devInfo.audEndptUID);
            Label_FriendlyName.Content = devInfo.friendlyName;

            List<CmLicenseCategory> orderedEffectLicense = new List<CmLicenseCategory>();
            // The list is filled by reference, and its order sets the order of the switches in the
            // panel.
            DriverInstance.getInstance().GetOrderedSupportedEffectList(devInfo, ref orderedEffectLicense);
            foreach (CmLicenseCategory elc in orderedEffectLicense)
            {
                // The UID, category and data flow are set before the switch is added, because the
                // switch's Loaded handler reads them to show its state.
                Panel_Effects.Children.Add(new EffectSwitchControl
                {
                    AudioEndpointUID = devInfo.audEndptUID,
                    licenseCategoryObj = elc,
                    dataFlow = devInfo.dataFlow,
                    Margin = new Thickness(0, 0, 0, 5),
                });
            }

            // All three categories are required because the radio buttons choose among exactly
            // these effects. For example, a capture endpoint with Compressor and LDR but no AI
            // noise reduction keeps the group at the visibility its XAML gives it.
            if (devInfo.dataFlow == CmDataFlow.CDF_Capture &&
                orderedEffectLicense.Contains(CmLicenseCategory.CLC_Compressor) &&
                orderedEffectLicense.Contains(CmLicenseCategory.CLC_LDR) &&
                orderedEffectLicense.Contains(CmLicenseCategory.CLC_AINoiseReduction))
            {
                GroupBox_RecordingMode.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshRecordingMode();
            MW.RegisterEventRefreshEffect(RefreshEffect);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MW.UnregisterEventRefreshEffect();
        }

        private void RefreshEffect(string prop)
        {
            // The cast holds only while the panel contains nothing but the switches the
            // constructor adds.
            foreach (EffectSwitchControl control in Panel_Effects.Children)
            {
                if (control.PropertyName() == prop)
                {
                    control.RefreshEffect();
                }
            }
            // The radio buttons are re-read on every event, not only when prop names one of the
            // three recording effects.
            RefreshRecordingMode();
        }

        /// <summary>
        /// The mode whose effect is on is checked; none is when the recording effect is off.
        /// </summary>
        private void RefreshRecordingMode()
        {
            RadioButton_Compressor.IsChecked = AudioEffectUtility.IsEffectOn(_devInfo.audEndptUID, CmLicenseCategory.CLC_Compressor);
            RadioButton_LDR.IsChecked = AudioEffectUtility.IsEffectOn(_devInfo.audEndptUID, CmLicenseCategory.CLC_LDR);
            RadioButton_AINR.IsChecked = AudioEffectUtility.IsEffectOn(_devInfo.audEndptUID, CmLicenseCategory.CLC_AINoiseReduction);
        }

        private void RadioButton_RecordingMode_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than the first two, RadioButton_AINR included, selects AINR.
            if (sender == RadioButton_Compressor)
                recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
            else if (sender == RadioButton_LDR)
                recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
            else
                recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
        }
    }
}
