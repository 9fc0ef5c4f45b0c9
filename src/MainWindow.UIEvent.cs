/*
 * Handles the window's frame and toolbar clicks. Closing only hides the window, so the program
 * keeps running and the tray can bring it back. Pressing the left button anywhere on the main grid
 * drags the window. Toolbar buttons open their content through OpenSubWindow, which blocks until
 * that sub-window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.ControlWindow.Content.AutoSwitch;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;
using ElmeZa.UI.UserControls.GlobalProfile;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so Window_Closing and the SDK teardown do not run; a full
            // exit goes through the tray's close request.
            Hide();
        }

        private void Btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_Main_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Btn_AddDevice_Click(object sender, RoutedEventArgs e)
        {
            EndpointList ep = new EndpointList();
            OpenSubWindow(ep);
        }

        private void Btn_Info_Click(object sender, RoutedEventArgs e)
        {
            Information info = new Information();
            OpenSubWindow(info);
        }

        public void Button_GlobalProfile_Click(object sender, RoutedEventArgs e)
        {
            ProfilePopup.IsOpen = true;
        }

        private void Button_ProfileAutoSwitch_Click(object sender, RoutedEventArgs e)
        {
            ProfileAutoSwitch psa = new ProfileAutoSwitch();
            OpenSubWindow(psa);
        }

        private void ProfilePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace();
            if (ProfilePopup.Child is ProfilePopupControl popupControl)
            {
                // Reloads the popup content each time it opens, so it shows the current profile
                // state.
                popupControl.Refresh();
            }
        }

        private void ProfilePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace();
        }

        private void Btn_Test_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
