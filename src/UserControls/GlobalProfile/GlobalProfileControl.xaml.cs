/*
 * Shows the current profile name from the driver instance and forwards clicks on the profile
 * button to the main window's global profile handler.
 */
using ElmeZa.UI.Driver;
using System;
using System.Windows.Controls;
using System.Windows;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// Interaction logic for GlobalProfileControl.xaml
    /// </summary>
    public partial class GlobalProfileControl : UserControl
    {
        public GlobalProfileControl()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            RefreshCurrentProfile();
        }

        private void GlobalProfileControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RefreshCurrentProfile()
        {
            // Queued through BeginInvoke so Refresh can be called from any thread; the label
            // updates later on the UI thread, not before Refresh returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_ProfileName.Content = DriverInstance.getInstance().CurrentProfileName;

            }));
        }

        private void Button_Profile_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Button_GlobalProfile_Click(this, e);
        }
    }
}
