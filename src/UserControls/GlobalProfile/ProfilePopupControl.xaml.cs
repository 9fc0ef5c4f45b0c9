/*
 * Builds the profile list panel. Refresh clears it, adds one ProfileItemControl per profile in the
 * driver's collection in collection order, and puts a single ProfileAddControl at the end. Every
 * child's RefreshProfileList is wired back to Refresh, so adding or deleting a profile rebuilds
 * the whole panel from the current collection.
 */
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using System;
using System.Windows.Controls;
using System.Windows;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// Interaction logic for ProfilePopupControl.xaml
    /// </summary>
    public partial class ProfilePopupControl : UserControl
    {
        public ProfilePopupControl()
        {
            InitializeComponent();
        }

        private void ProfilePopupControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void Refresh()
        {
            LogHelper.Trace();

            // Old children are dropped rather than updated.
            Panel_Profiles.Children.Clear();

            foreach (var profileItem in DriverInstance.getInstance().ProfileCollection)
            {
                ProfileItemControl profileItemControl = new ProfileItemControl(profileItem.profileName);
                profileItemControl.RefreshProfileList += RefreshProfileList;
                Panel_Profiles.Children.Add(profileItemControl);
            }

            ProfileAddControl profileAddControl = new ProfileAddControl();
            profileAddControl.RefreshProfileList += RefreshProfileList;
            Panel_Profiles.Children.Add(profileAddControl);
        }

        private void RefreshProfileList(object sender, EventArgs e)
        {
            Refresh();
        }

    }
}
