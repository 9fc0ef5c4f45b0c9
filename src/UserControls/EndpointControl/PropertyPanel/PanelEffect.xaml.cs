/*
 * Lists the effect switches of one audio endpoint and mirrors its "SystemEffectsControl" property
 * in a master checkbox. On load, ArrangeEffectButton builds switch controls from the device's
 * license categories and the driver's ordered list, and sets _isEffectPanelEnabled.
 * RefreshSystemEffectsControl then reads that flag to sync or disable the checkbox. UpdateUI and
 * RefreshLang forward property changes and language changes to the child switches. The settings
 * button opens EffectControl through the main window.
 */
using Cmedia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.AudioUtility;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelEffect.xaml 的互動邏輯
    /// </summary>
    public partial class PanelEffect : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies audEndptUID for every XearSDK call, and licenseCategoryList and dataFlow for
        /// deciding which switches exist.
        /// </summary>
        JackDeviceInfo _devInfo;

        /// <summary>
        /// Indicate effect panel enabled or not.
        /// </summary>
        bool _isEffectPanelEnabled;

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the border's layout space.
        /// </summary>
        public void ShowGamingBorder(bool show) { Border_IsCMDevice.Visibility = show?Visibility.Visible:Visibility.Hidden; }
        /// <summary>
        /// Main window.
        /// </summary>
        private MainWindow MW => (MainWindow)System.Windows.Application.Current.MainWindow;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PanelEffect(JackDeviceInfo devInfo)
        {
            this.InitializeComponent();
            _devInfo = devInfo;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run before RefreshSystemEffectsControl, which depends on the enabled flag this
            // call sets.
            ArrangeEffectButton();

            RefreshSystemEffectsControl();
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A generic EffectSwitchControl refreshes only when its PropertyName equals propName. The
        /// recording and MV2 switches refresh on any property change. The master checkbox is
        /// re-read only for "SystemEffectsControl".
        /// </summary>
        public void UpdateUI(string propName)
        {
            if (StackPanel_EffectButtonList.Children.Count > 0)
            {
                foreach (var ec in StackPanel_EffectButtonList.Children)
                {
                    EffectSwitchControl control = ec as EffectSwitchControl;

                    if (control != null)
                    {
                        if ((ec as EffectSwitchControl).PropertyName().CompareTo(propName) == 0)
                        {
                            control.RefreshEffect();
                        }
                    } 
                    else
                    {
                        // Children are tried in turn as each switch type; any other element is
                        // skipped.
                        RecEffectSwitchControl recControl = ec as RecEffectSwitchControl;

                        if (recControl != null)
                        {
                            recControl.RefreshEffect();
                        }
                        else
                        {
                            MV2SwitchControl mv2Control = ec as MV2SwitchControl;

                            if (mv2Control != null)
                            {
                                mv2Control.RefreshEffect();
                            }
                        }
                    }   
                }
            }
            if (propName == "SystemEffectsControl")
            {
                RefreshSystemEffectsControl();
            }
        }

        public void RefreshLang()
        {
            // The walk over the children is queued on the dispatcher, so it runs on the UI thread
            // whatever thread calls RefreshLang.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (StackPanel_EffectButtonList.Children.Count > 0)
                {
                    foreach (var ec in StackPanel_EffectButtonList.Children)
                    {
                        EffectSwitchControl control = ec as EffectSwitchControl;
                        if (control != null)
                        {
                            control.RefeshLang();
                        }
                        else
                        {
                            RecEffectSwitchControl recControl = ec as RecEffectSwitchControl;

                            if (recControl != null)
                            {
                                recControl.RefeshLang();
                            }
                            else
                            {
                                MV2SwitchControl mv2Control = ec as MV2SwitchControl;

                                if (mv2Control != null)
                                {
                                    mv2Control.RefeshLang();
                                }
                            }
                        }
                    }
                }
            }));
        }

        private void CheckBox_EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            CmErr error;
            // An indeterminate (null) IsChecked is written as 0; the returned error is not
            // checked.
            XearSDK.SetProperty(_devInfo.audEndptUID, "SystemEffectsControl", CheckBox_EffectSwitch.IsChecked == true ? 1 : 0, out error);
        }

        private void Button_EffectSetting_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new EffectControl for the same device.
            EffectControl control = new EffectControl(_devInfo);

            MW.OpenSubWindow(control);
        }

        private void ArrangeEffectButton()
        {
            // Cleared first so that a repeated Loaded event does not add a second set of switches.
            StackPanel_EffectButtonList.Children.Clear();

            // Needs more than one license category; with one or none, the disabled overlay covers
            // the panel and the checkbox is later unchecked and disabled.
            if (_devInfo.licenseCategoryList.Count > 1)
            {

                Rect_EffectPanel_Disbale.Visibility = Visibility.Hidden;
                _isEffectPanelEnabled = true;

                List<CmLicenseCategory> orderedEffectLicense = new List<CmLicenseCategory>();
                // The driver fills orderedEffectLicense by ref; its order becomes the order of the
                // generic switches.
                DriverInstance.getInstance().GetOrderedSupportedEffectList(_devInfo, ref orderedEffectLicense);

                // Capture endpoints get the recording and MV2 switches at the top of the list,
                // before any generic switch.
                if (_devInfo.dataFlow == CmDataFlow.CDF_Capture)
                { 
                    // The combined recording switch appears only when all four categories are
                    // licensed; those categories still get their own generic switches in the loop
                    // below.
                    if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_NoiseGate) &&
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_Compressor) &&
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_LDR) &&
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))
                    {
                        var recControl = new RecEffectSwitchControl();
                        recControl.AudioEndpointUID = _devInfo.audEndptUID;
                        recControl.Margin = new Thickness(0, 0, 0, 5);
                        StackPanel_EffectButtonList.Children.Add(recControl);
                    }

                    if (orderedEffectLicense.Contains(CmLicenseCategory.CLC_AIMagicVoice))
                    {
                        var mv2Control = new MV2SwitchControl();
                        mv2Control.AudioEndpointUID = _devInfo.audEndptUID;
                        mv2Control.Margin = new Thickness(0, 0, 0, 5);
                        StackPanel_EffectButtonList.Children.Add(mv2Control);
                    }
                }

                

                // AIMagicVoice is skipped here, so on a non-capture endpoint it gets no switch at
                // all.
                foreach (CmLicenseCategory elc in orderedEffectLicense)
                {
                    if (elc != CmLicenseCategory.CLC_AIMagicVoice)
                    {
                        var control = new EffectSwitchControl();
                        control.AudioEndpointUID = _devInfo.audEndptUID;
                        control.licenseCategoryObj = elc;
                        control.dataFlow = _devInfo.dataFlow;
                        control.Margin = new Thickness(0, 0, 0, 5);
                        StackPanel_EffectButtonList.Children.Add(control);
                    } 
                }
            }
            else
            {
                Rect_EffectPanel_Disbale.Visibility = Visibility.Visible;
                _isEffectPanelEnabled = false;
            }
        }

        /// <summary>
        /// When enabled, the checkbox is checked only if the property reads exactly 1. A failed
        /// read is logged, and the checkbox keeps its state.
        /// </summary>
        private void RefreshSystemEffectsControl()
        {
            if (_isEffectPanelEnabled)
            {
                CmErr cmErr;
                if (XearSDK.GetProperty(_devInfo.audEndptUID, "SystemEffectsControl", out int outDat, out cmErr))
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        CheckBox_EffectSwitch.IsChecked = outDat == 1;
                    }));
                }
                else
                {
                    Console.WriteLine("Get SystemEffectsControl Failed.");
                }
            }
            else
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Both values are false on this branch, so the checkbox is cleared and locked.
                    CheckBox_EffectSwitch.IsChecked = _isEffectPanelEnabled;
                    CheckBox_EffectSwitch.IsEnabled = _isEffectPanelEnabled;
                }));
            }
        }
    }
}
