/*
 * Keeps the power-button state from the last five-byte HID report. With it, HIDeventCallback acts
 * only on a change into Pressed, not on every pressed report.
 */
using System.Timers;
using System.Windows.Controls;
using System.Windows.Interop;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;
using static ElmeZa.UI.Driver.DriverInstance;
using static ElmeZa.UI.Driver.HIDSDK;
namespace ElmeZa.UI
{
    partial class MainWindow
    {
        private enum ButtonState
        {
            None = 0,
            Pressed = 1,
            Released = 2,
        }

        private ButtonState _lastState = ButtonState.None;
    }
}
