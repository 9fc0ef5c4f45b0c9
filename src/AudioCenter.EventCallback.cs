using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls;
using ElmeZa.UI.UserControls.EndpointControl;
using static ElmeZa.UI.Driver.HIDSDK;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        
    }
}
