using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// The program's and the firmware SDK's versions, and the way to the firmware update.
    /// </summary>
    public partial class Information : UserControl
    {
        public Information()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Label_Title.Content = Application.Current.MainWindow.Title;
            Label_Version.Content = Assembly.GetEntryAssembly().GetName().Version.ToString();
            Label_FirmwareSDKVersion.Content = FirmwareUpdateWindowCM2026.FirmwareUpdateSDKVersion.ToString();
        }

        /// <summary>
        /// Show, not ShowDialog: the firmware window hides itself in Loaded while it asks for a file.
        /// Owned by the main window, so closing this sub window does not end an update midway.
        /// </summary>
        private void Button_FirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            new FirmwareUpdateWindowCM2026(Application.Current.MainWindow).Show();
        }
    }
}
