using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using Microsoft.Win32;

namespace ElmeZa.UI.ControlWindow.Content.AutoSwitch
{
    /// <summary>
    /// Binds programs to profiles: the profile becomes current when its program comes to the
    /// foreground.
    /// </summary>
    public partial class ProfileAutoSwitch : UserControl
    {
        public ProfileAutoSwitch()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// One row per binding: the program, its profile and a remove button.
        /// </summary>
        private void Rebuild()
        {
            Panel_AutoSwitch.Children.Clear();
            foreach (AutoSwitchConfig autoSwitch in DriverInstance.getInstance().AutoSwitchCollection)
            {
                DockPanel row = new DockPanel { Margin = new Thickness(0, 0, 0, 5) };

                Button remove = new Button { Content = "X", Width = 24 };
                remove.Click += (s, e) =>
                {
                    DriverInstance.getInstance().AutoSwitchCollection.Remove(autoSwitch);
                    DriverInstance.getInstance().SaveAutoSwitch();
                    Rebuild();
                };
                DockPanel.SetDock(remove, Dock.Right);
                row.Children.Add(remove);

                // The selection is set before the handler is added, so only the user's choice is saved.
                ComboBox profiles = new ComboBox
                {
                    Width = 140,
                    ItemsSource = DriverInstance.getInstance().ProfileCollection.Select(x => x.profileName).ToList(),
                    SelectedItem = autoSwitch.bindingProfileName,
                };
                profiles.SelectionChanged += (s, e) =>
                {
                    autoSwitch.bindingProfileName = (string)profiles.SelectedItem;
                    DriverInstance.getInstance().SaveAutoSwitch();
                };
                DockPanel.SetDock(profiles, Dock.Right);
                row.Children.Add(profiles);

                row.Children.Add(new TextBlock { Text = autoSwitch.appPath, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center, ToolTip = autoSwitch.appPath });
                Panel_AutoSwitch.Children.Add(row);
            }
        }

        /// <summary>
        /// A new program is bound to the current profile.
        /// </summary>
        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Programs (*.exe)|*.exe" };
            if (dlg.ShowDialog() == true)
            {
                DriverInstance.getInstance().AutoSwitchCollection.Add(new AutoSwitchConfig { appPath = dlg.FileName, bindingProfileName = DriverInstance.getInstance().CurrentProfileName });
                DriverInstance.getInstance().SaveAutoSwitch();
                Rebuild();
            }
        }
    }
}
