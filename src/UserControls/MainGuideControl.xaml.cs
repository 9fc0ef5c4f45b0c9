using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// Interaction logic for MainGuideControl.xaml: the guide beside the panels until it is closed.
    /// </summary>
    public partial class MainGuideControl : UserControl
    {
        /// <summary>
        /// Asks the owner to remove this guide, the sender.
        /// </summary>
        public event EventHandler RequestRemoval;

        public MainGuideControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The main window sizes itself to the panels it shows; with the guide beside them it takes
        /// the full width.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).AutoSize();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_DoNotShowAgain.IsChecked == true)
            {
                DriverInstance.getInstance().SaveIsDisableMainGuide(true);
            }
            RequestRemoval?.Invoke(this, EventArgs.Empty);
        }
    }
}
