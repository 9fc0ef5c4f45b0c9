/*
 * Adds a new profile from the name typed in the text box. A non-empty name that no existing
 * profile already uses is passed to the driver instance. After that, RefreshProfileList lets the
 * owning list rebuild itself and the main window's profile button is refreshed. Empty or duplicate
 * names are logged as warnings and shown in the error label instead.
 */
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using System;
using System.Windows.Controls;
using System.Windows;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// Interaction logic for ProfileAddControl.xaml
    /// </summary>
    public partial class ProfileAddControl : UserControl
    {
        public event EventHandler RefreshProfileList;
        public ProfileAddControl()
        {
            InitializeComponent();
        }

        private void ProfileAddControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_AddProfile_Click(object sender, RoutedEventArgs e)
        {
            string profileName = TextBox_ProfileName.Text;
            if (!string.IsNullOrEmpty(profileName))
            {
                bool isProfileExit = false;
                // The duplicate check is an exact, case-sensitive match against the driver's
                // profile collection, so a name differing only in case counts as new.
                ProfileConfig profileConfig = DriverInstance.getInstance().ProfileCollection.Find(x => x.profileName == profileName);
                if (profileConfig != null)
                {
                    isProfileExit = true;
                }

                if (!isProfileExit)
                {
                    LogHelper.Info("Save Profile: " + profileName);
                    DriverInstance.getInstance().AddNewProfile(profileName);

                    // Raised before the main window refresh; the owning popup list rebuilds its
                    // children in response.
                    RefreshProfileList?.Invoke(this, EventArgs.Empty);
                    RefreshProfileButton();
                }
                else
                {
                    LogHelper.Warning("Profile already exist: "+ profileName);
                    ShowErrorText("Name already exist !");
                }
            }
            else
            {
                LogHelper.Warning("Profile name is empty");
                ShowErrorText("Name can NOT empty !");
            }
        }

        private void ShowErrorText(string errorMsg)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_Error.Content = errorMsg;
            }));
        }

        private void RefreshProfileButton()
        {
            ((MainWindow)Application.Current.MainWindow).RefreshProfileButton();
        }
    }
}
