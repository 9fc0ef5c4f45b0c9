/*
 * Shows and toggles one effect category on one endpoint. The parent sets the UID and category
 * before adding the control. On load, the control reads the effect's on/off state and its
 * localized label. A click writes 1 or 0 through XearSDK.SetProperty under the property name
 * AudioEffectUtility gives for the category.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cmedia;
using ElmeZa.UI.Driver.AudioUtility;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// Interaction logic for EffectSwitchControl.xaml: turns one effect category on or off.
    /// </summary>
    public partial class EffectSwitchControl : UserControl
    {
        /// <summary>
        /// Must be set before the control loads.
        /// </summary>
        public Guid AudioEndpointUID { get; set; }
        public CmLicenseCategory licenseCategoryObj { get; set; }
        public CmDataFlow dataFlow { get; set; }

        public EffectSwitchControl()
        {
            InitializeComponent();
        }

        private void EffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshEffect();
            RefeshLang();
        }

        /// <summary>
        /// EffectControl.RefreshEffect compares this name with the changed property to decide which
        /// switches to re-read.
        /// </summary>
        public string PropertyName()
        {
            return AudioEffectUtility.GetPropertyName(licenseCategoryObj);
        }

        public void RefreshEffect()
        {
            CheckBox_EffectSwitch.IsChecked = AudioEffectUtility.IsEffectOn(AudioEndpointUID, licenseCategoryObj);
        }

        public void RefeshLang()
        {
            // The resource key is "Effect_ShortName_" followed by the property name. FindResource
            // throws when no resource has that key.
            Label_EffectName.Content = FindResource("Effect_ShortName_" + PropertyName()).ToString();
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            // An unset IsChecked writes 0, and the returned error is discarded, so the box keeps
            // its new state until the next RefreshEffect.
            XearSDK.SetProperty(AudioEndpointUID, PropertyName(), CheckBox_EffectSwitch.IsChecked == true ? 1 : 0, out CmErr _);
        }
    }
}
