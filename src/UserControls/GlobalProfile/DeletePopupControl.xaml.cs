/*
 * Confirmation content for a delete popup: the OK and Cancel buttons both raise Confirmed,
 * carrying true for OK and false for Cancel, so a subscriber handles both outcomes in one handler.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// Interaction logic for DeletePopupControl.xaml
    /// </summary>
    public partial class DeletePopupControl : UserControl
    {

        public event EventHandler<bool> Confirmed;

        public DeletePopupControl()
        {
            InitializeComponent();
        }


        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, true);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, false);
        }
    }
}
