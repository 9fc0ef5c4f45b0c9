/*
 * One row in the profile list, made of two parts. A radio button switches the driver's current
 * profile, and any profile other than "Default" also gets a delete button that opens a
 * confirmation popup. The constructor sets the default and current flags and makes the control its
 * own data context, and Loaded applies those flags to the buttons. A confirmed, successful delete
 * rebinds the profile to default and raises RefreshProfileList so the owner rebuilds the list.
 */
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// Interaction logic for ProfileItemControl.xaml
    /// </summary>
    public partial class ProfileItemControl : UserControl
    {
        public string profileName { get; set; }
        public bool isDefaultProfile { get; set; }
        public bool isCurrentProfile { get; set; }

        public event EventHandler RefreshProfileList;

        public ProfileItemControl(string _profileName)
        {
            InitializeComponent();

            DataContext = this;
            profileName = _profileName;

            // Ordinal, case-sensitive match, so only a profile named exactly "Default" hides its
            // delete button.
            if (profileName.Equals("Default"))
            {
                isDefaultProfile = true;
            }

            if (profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                isCurrentProfile = true;
            }

        }

        private void ProfileItemControl_Loaded(object sender, RoutedEventArgs e)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isDefaultProfile)
                {
                    Button_Delete.Visibility = Visibility.Collapsed;

                }
                else
                {
                    Button_Delete.Visibility = Visibility.Visible;
                }

                if (isCurrentProfile)
                {
                    RadioButton_Profile.IsChecked = true;
                }

            }));

        }


        private void RadioButton_Profile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the profile that is already current does nothing, so no redundant profile
            // change is sent.
            if (!profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                DriverInstance.getInstance().ProfileChanged(profileName);
                RefreshProfileButton();
            }
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            this.DeletePopup.IsOpen = true;
        }

        private void DeletePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace();
            if (DeletePopup.Child is DeletePopupControl popupControl)
            {
                // Removing before adding keeps exactly one subscription, since the popup can be
                // opened many times with the same child control.
                popupControl.Confirmed -= DeletePopupControl_Confirmed;
                popupControl.Confirmed += DeletePopupControl_Confirmed;
            }
        }
        private void DeletePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace();
        }
        private void DeletePopupControl_Confirmed(object sender, bool isOk)
        {
            if (isOk)
            {
                if (!DriverInstance.getInstance().DeleteProfile(profileName))
                {
                    // When the driver reports that the delete failed, the method returns here,
                    // leaving the popup open and the list and button unchanged.
                    return;
                }
                DriverInstance.getInstance().BindProfileToDefault(profileName);

                RefreshProfileList?.Invoke(this, EventArgs.Empty);
            }
            // Runs for Cancel as well as for a successful delete, and then the popup is closed.
            RefreshProfileButton();
            DeletePopup.IsOpen = false;
        }

        private void RefreshProfileButton()
        {
            ((MainWindow)Application.Current.MainWindow).RefreshProfileButton();
        }
    }
}
