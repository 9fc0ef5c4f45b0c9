/*
 * Lists every endpoint the driver instance reports as a check box on the main window. Ticking or
 * clearing a box calls MainWindow.ShowDevice for that endpoint's UID. The list is rebuilt when the
 * control loads and on each refresh event the main window raises while the control is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// Shows or hides each endpoint's panel on the main window.
    /// </summary>
    public partial class EndpointList : UserControl
    {
        private MainWindow MW => (MainWindow)Application.Current.MainWindow;

        public EndpointList()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Rebuild();
            MW.RegisterEventRefresh(Rebuild);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MW.UnregisterEventRefresh();
        }

        /// <summary>
        /// One CheckBox per endpoint, ticked when its panel is shown.
        /// </summary>
        private void Rebuild()
        {
            // Clearing first keeps repeated rebuilds from stacking duplicate boxes.
            Panel_Endpoints.Children.Clear();
            foreach (JackDeviceInfo devInfo in DriverInstance.getInstance().GetDeviceList())
            {
                EndpointConsole epConsole = MW.GetEndpointConsole(devInfo.audEndptUID);
                CheckBox checkBox = new CheckBox
                {
                    Content = devInfo.friendlyName,
                    IsChecked = epConsole != null && epConsole.isShow,
                    Margin = new Thickness(0, 0, 0, 5),
                };
                // Each closure captures its own iteration's devInfo and checkBox. The "== true"
                // comparison turns an unset IsChecked into false.
                checkBox.Click += (s, e) => MW.ShowDevice(checkBox.IsChecked == true, devInfo.audEndptUID);
                Panel_Endpoints.Children.Add(checkBox);
            }
        }
    }
}
