/*
 * A single on/off checkbox for the recording effect of one audio endpoint. On load it creates a
 * RecordingEffectHandler for AudioEndpointUID and shows whether the effect is enabled. Clicking
 * the box either restores the last mode saved in the recording-effect INI file or sets the mode to
 * None.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using ElmeZa.UI.Driver;
using ElmeZa.UI.EffectControls.RecordingEffect;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// Interaction logic for RecEffectSwitchControl.xaml
    /// </summary>
    public partial class RecEffectSwitchControl : UserControl
    {
       
        public Guid AudioEndpointUID { get; set; }
        RecordingEffectHandler recordingEffectHandler;
        IniFileHelper iniRecordingEffect;


        public RecEffectSwitchControl()
        {
            InitializeComponent();
            iniRecordingEffect = DriverInstance.getInstance().iniRecordingEffect;
        }

        private void RecEffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            // AudioEndpointUID must be set before the control loads, and RefreshEffect must not be
            // called before Loaded, because the handler only exists from this point on.
            recordingEffectHandler = new EffectControls.RecordingEffect.RecordingEffectHandler(AudioEndpointUID);
            RefreshEffect(); 
        }

        public void RefeshLang()
        {
            // Resource lookups run on the UI thread through the dispatcher, so callers need not be
            // on the UI thread themselves.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_EffectName.Content = this.FindResource("Effect_ShortName_REC_Effect").ToString();

                CheckBox_EffectSwitch.ToolTip = this.FindResource("ToolTip_CheckBox_REC_Switch").ToString();

            }));
        }

        public void RefreshEffect()
        {
            if (recordingEffectHandler.IsEnabled())
            {
                this.CheckBox_EffectSwitch.IsChecked = true;
            }
            else
            {
                this.CheckBox_EffectSwitch.IsChecked = false;
            }
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_EffectSwitch.IsChecked == true)
            {
                // Reads LastMode from the Settings section; an empty, missing or unrecognized
                // value falls through to Compressor, e.g. "AINR" selects AINR but "ainr" selects
                // Compressor.
                string modeStr = iniRecordingEffect.ReadString("LastMode", "", "Settings");
                if (modeStr == "Compressor")
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                }
                else if (modeStr == "LDR")
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
                }
                else if (modeStr == "AINR")
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
                }
                else
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                }
            }
            else
            {
                recordingEffectHandler.SetMode(RecordingEffectMode.None);
            }

        }

    }
}
