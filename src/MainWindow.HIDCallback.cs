/*
 * Byte values that HIDeventCallback compares with the first byte of a report. For head-tracking
 * reports it also compares the second byte, which chooses command-response, battery or coordinate
 * handling.
 */
using System.Timers;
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
        // HID Report ID for Xear
        private const byte reportID_XearHID = 0xED;
        private const byte reportID_XSH = 0x02;

        // Header
        // HID Report ID for HeadTracking
        private const byte htReportID = 0x55;
        private const byte htCommandID = 0x6F;
        private const byte htBatteryID = 0x65;
        private const byte htCoordinateQ4 = 0x87;
        private const byte htCoordinateRAW = 0x88;
    }
}
