/*
 * Runs a firmware update for one USB device through the FirmwareUpdateSDK wrapper. On load, the
 * window stays hidden while it initializes the SDK, asks for a .fot file, reads the file's project
 * ID and version, and reads the device's TX and RX entries. It shows itself only if all of that
 * succeeds; otherwise it closes. The update button checks the file against the matching device
 * entry, checks the battery for RX firmware, and then runs the blocking StartUpdating call on a
 * worker task. Progress and state reach the window through an event callback that is registered
 * only for that call and is matched by the handle stored in hWnd.
 */
using Cmedia;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Cmedia.FirmwareUpdateSDK;

namespace ElmeZa.UI
{
    /// <summary>
    /// FirmwareUpdateWindowCM2026.xaml 的互連邏輯
    /// </summary>
    public partial class FirmwareUpdateWindowCM2026 : Window
    {
        /// <summary>
        ///  <para>程式路徑。</para>
        /// </summary>
        public static readonly string DemoAppPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;

        /// <summary>
        ///  <para>程式目錄。</para>
        /// </summary>
        public static readonly string DemoAppDir = System.IO.Path.GetDirectoryName(DemoAppPath);

        /// <summary>
        ///  <para>固件SDK路徑。</para>
        /// </summary>
        public static readonly string FirmwareUpdateSDKPath = System.IO.Path.Combine(DemoAppDir, "CmFirmwareUpdateSDK.dll");

        /// <summary>
        ///  <para>固件SDK版本。</para>
        /// </summary>
        public static readonly Version FirmwareUpdateSDKVersion = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(FirmwareUpdateSDKPath).FileVersion);

        /// <summary>
        /// <para>固件信息。</para>
        /// </summary>
        struct FirmwareInfo
        {
            /// <summary>
            /// For the file, this is 2 when its project ID equals guidOtaDongle and 3 when it
            /// equals guidOtaHeadset, otherwise 0. For a device entry, it is the value the SDK
            /// reports for "FirmwareType".
            /// </summary>
            public int FirmwareType { get; set; }
            public Guid ProjectID { get; set; }
            /// <summary>
            /// Always set to the modelName constant, both for the file and for each device entry,
            /// so it never reflects what the device reports.
            /// </summary>
            public string ModelName { get; set; }
            public string FirmwareVersion { get; set; }
        }

        /// <summary>
        /// <para>設備的供應商 ID (VID)。</para>
        /// </summary>
        private const int deviceVid = (int)0x3837;

        /// <summary>
        /// <para>設備的產品 ID (PID)。</para>
        /// </summary>
        private const int devicePid = (int)0x6005;

        /// <summary>
        /// <para>設備的型號名稱。</para>
        /// </summary>
        private const string modelName = "PELVIRIO G9 V2";

        /// <summary>
        /// <para>視窗句柄。</para>
        /// </summary>
        private IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// <para>固件檔案路徑。</para>
        /// </summary>
        private string fwFullpath = string.Empty;

        /// <summary>
        /// <para>接收器 (Dongle) 的 GUID。</para>
        /// </summary>
        private Guid guidOtaDongle = new Guid("454DB434-ACCF-4965-B912-052C434BE817");

        /// <summary>
        /// <para>頭戴設備的 GUID。</para>
        /// </summary>
        private Guid guidOtaHeadset = new Guid("377110D3-2DB4-4A7C-BDEA-44439568B2AC");

        /// <summary>
        /// <para>設備的 GUID。</para>
        /// </summary>
        private Guid deviceGuid = Guid.Empty;

        /// <summary>
        /// <para>不可用的資訊。</para>
        /// </summary>
        private readonly string notAvailable = "N/A";

        /// <summary>
        /// <para>設備信息集合。</para>
        /// </summary>
        private List<FirmwareInfo> devInfo = new List<FirmwareInfo>();

        /// <summary>
        /// <para>RX是否已連線。</para>
        /// </summary>
        private bool rxConnected = false;

        /// <summary>
        /// <para>電池電量測試閾值。</para>
        /// </summary>
        private int batteryThreshold = 30;

        /// <summary>
        /// <para>讀取的固件資訊。</para>
        /// </summary>
        FirmwareInfo binFile;

        /// <summary>
        /// Holds the event callback delegate in a field, so it stays reachable for as long as the
        /// SDK may call back through it after SetEventSettings.
        /// </summary>
        private CmFuncPtrCallback EventCallbackFuncPtr;

        /// <summary>
        /// Holds the log callback handed to the SDK, for the same reason as EventCallbackFuncPtr.
        /// </summary>
        private CmFuncPtrCallback LogCallbackFuncPtr;

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="FirmwareUpdateWindowCM2026"/> class.</para>
        /// <para>初始化固件視窗的新實例。</para>
        /// </summary>
        /// <param name="owner">The owner window.</param>
        public FirmwareUpdateWindowCM2026(Window owner)
        {
            // The named controls used below exist only after this call.
            InitializeComponent();

            this.Owner = owner;
            // GetWindow on a Window returns that window itself, so the handle below belongs to
            // this dialog, not to the owner.
            Window parent = GetWindow(this);
            // EnsureHandle creates the Win32 handle before the window is shown. This gives hWnd a
            // nonzero value early enough to be passed as UserData to the SDK, and both callback
            // dispatchers compare usrDat against it.
            this.hWnd = new System.Windows.Interop.WindowInteropHelper(parent).EnsureHandle();
        }

        /// <summary>
        /// <para>窗口加载事件。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window stays hidden while the SDK starts and the file dialog is open. It is
            // shown at the end only if the file and the device were both read.
            Hide();

            // Stays false on every failure path, which ends in CloseWindow and so in
            // Window_Closing calling Deinitialize.
            bool success = false;

            // If Initialize fails, no callback is set up and no file is asked for; the window
            // closes after the error box.
            if (!Cmedia.FirmwareUpdateSDK.Initialize(out CmErr sdkCmErr))
            {
                MessageBox.Show("Update SDK Failed.", "SDK Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // The SDK's log reaches the console from here on.
                this.LogCallbackFuncPtr = LogCallbackDispatcher;
                // The return value is discarded, so a failure here does not stop loading. UserData
                // is hWnd, which satisfies the nonzero check in LogCallbackDispatcher.
                _ = Cmedia.FirmwareUpdateSDK.SetLogSettings(new EventSettings() { Callback = this.LogCallbackFuncPtr, UserData = this.hWnd }, out CmErr logCmErr);

                // The delegate is only stored here. It is handed to the SDK later by
                // CreateEventSettings(true) inside FirmwareUpdate, after this assignment.
                this.EventCallbackFuncPtr = EventCallbackDispatcher;

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = Environment.CurrentDirectory;
                dlg.Filter = "fot files |*.fot";

                // ShowDialog returns a nullable bool, so a cancelled dialog (false) and no result
                // (null) both skip to closing.
                var result = dlg.ShowDialog();

                // Brings this window back to the front after the modal dialog. The same Activate
                // and Focus pair follows every message box in this class.
                Activate();
                Focus();

                if (result == true)
                {
                    fwFullpath = dlg.FileName;

                    // The && short-circuits, so the device is queried only when the file's
                    // properties were read and accepted.
                    if (GetBinFileFirmwareInformation() && GetDeviceFirmwareInformation())
                    {
                        // Update becomes clickable only after both reads succeed. At that point
                        // devInfo holds exactly two entries, which Button_Update_Click indexes.
                        Button_Update.IsEnabled = true;
                        success = true;
                    }
                }
            }

            if (!success)
                CloseWindow();
            else
                Show();
        }

        /// <summary>
        /// <para>更新固件按钮点击事件。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            // The default button is No, so pressing Enter on the box cancels.
            MessageBoxResult confirmResult = MessageBox.Show("Are you sure you want to update the firmware?", "Update Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            Activate();
            Focus();
            if (confirmResult != MessageBoxResult.Yes)
                return;

            // Maps the file's type to the devInfo slot it is checked against: type 2 uses slot 0
            // and type 3 uses slot 1. Any other type keeps slot 0.
            int devIndex = 0;
            if (binFile.FirmwareType == 2)
                devIndex = 0;
            else if (binFile.FirmwareType == 3)
                devIndex = 1;

            // A mismatch only warns. Answering Yes still proceeds to the update with this file.
            if (binFile.ProjectID != devInfo[devIndex].ProjectID)
            {
                MessageBoxResult compatibleResult = MessageBox.Show("This firmware may not be compatible with this device. Are you sure you want to update?", "Update Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                Activate();
                Focus();
                if (compatibleResult != MessageBoxResult.Yes)
                    return;
            }

            // Resets the progress display before any checks, so an earlier run's numbers are
            // cleared even if a check below returns.
            PgBar.Value = 0;
            Label_Percentage.Content = "0%";

            // Only type 3 firmware (shown as RX) goes through the battery checks; type 2 goes
            // straight to the update.
            if (binFile.FirmwareType == 3)
            {
                // Status 0 also covers the case where the device lookup did not find exactly one
                // device, because CheckBatteryStatus then returns its initial 0.
                int batteryStatus = CheckBatteryStatus();
                if (batteryStatus == 0)
                {
                    MessageBox.Show("Please check if the RX is connected.", "Rx Disconnected Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    Activate();
                    Focus();

                    return;
                }

                // Only status 1 leads to a battery-level reading. Statuses 2 and 3 skip it, and
                // any other value passes with no battery check.
                if (batteryStatus == 1)
                {
                    if (!CheckBatteryLevel())
                    {
                        // {0} is filled in twice from batteryThreshold, for example "below 30 ...
                        // above 30" with the default threshold.
                        MessageBox.Show(string.Format("Current battery level is below {0}. Please charge the device above {0} before updating.", batteryThreshold), "Battery Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        Activate();
                        Focus();

                        return;
                    }
                }
                else if (batteryStatus == 2 || batteryStatus == 3)
                {
                    rxConnected = true;
                }
            }

            Console.WriteLine("Updating Check PASS");

            // FirmwareUpdate is async void and returns at its first await, so this handler
            // finishes while the update runs on a worker task.
            FirmwareUpdate();
        }

        /// <summary>
        /// <para>窗口关闭事件。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including after a failed Initialize in Window_Loaded.
            if (!Cmedia.FirmwareUpdateSDK.Deinitialize(out CmErr sdkCmErr))
            {
                // If Deinitialize reports failure, the close is cancelled and the window remains
                // open.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// <para>选择文件按钮点击事件。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_SelectFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = Environment.CurrentDirectory;
            dlg.Filter = "fot files |*.fot";

            // Unlike Window_Loaded, a failed read here leaves the window open with Update
            // disabled. devInfo is cleared only when a device read succeeds, so on failure it
            // keeps its earlier entries.
            if (dlg.ShowDialog() == true)
            {
                fwFullpath = dlg.FileName;
                // The && short-circuits, so the device is queried only when the file read
                // succeeds.
                Button_Update.IsEnabled = GetBinFileFirmwareInformation() && GetDeviceFirmwareInformation();
            }
        }

        /// <summary>
        /// <para>开始固件更新。</para>
        /// </summary>
        private async void FirmwareUpdate()
        {
            // The work runs on a thread-pool thread because StartUpdating blocks until the update
            // ends. Every control change inside goes back through the Dispatcher.
            await Task.Run(() =>
            {
                // Select File, Update and Close are disabled before the update starts and stay
                // disabled until one of two things happens: the failure branch below, or the
                // CFUS_Finished state callback.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Button_SelectFile.IsEnabled = false;
                    Button_Update.IsEnabled = false;
                    Btn_Close.IsEnabled = false;
                    Grid_UpdateWarning.Visibility = Visibility.Visible;
                }));

                // This value is overwritten by the out argument of StartUpdating on the next
                // lines.
                CmErr updateCmErr = CmErr.CE_UpdateError;

                // Registers the event callback just before the update, so progress and state
                // callbacks reach EventCallbackDispatcher only while StartUpdating runs.
                _ = Cmedia.FirmwareUpdateSDK.SetEventSettings(CreateEventSettings(true), out CmErr cmErr);
                // deviceGuid holds the most recent lookup. CheckBatteryStatus and
                // CheckBatteryLevel refresh it just before this call for RX firmware. 120000 is
                // passed through to the SDK as the call's timeout argument.
                var result = Cmedia.FirmwareUpdateSDK.StartUpdating(deviceGuid, fwFullpath, 120000, out updateCmErr);

                // Clears the registration: a null callback with UserData IntPtr.Zero, which also
                // fails the usrDat check in EventCallbackDispatcher.
                _ = Cmedia.FirmwareUpdateSDK.SetEventSettings(CreateEventSettings(false), out CmErr cmErrReset);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Grid_UpdateWarning.Visibility = Visibility.Collapsed;
                    // A failed update gives the buttons back; completion is shown by the
                    // CFUS_Finished state callback instead.
                    if (!result)
                    {
                        Button_SelectFile.IsEnabled = true;
                        Button_Update.IsEnabled = true;
                        Btn_Close.IsEnabled = true;
                    }
                    // Only these two error codes raise the failure box.
                    if (updateCmErr == CmErr.CE_UpdateError || updateCmErr == CmErr.CE_DeviceError)
                    {
                        MessageBox.Show("Update Failed! Please check device status and bin file.", "Update Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Activate();
                        Focus();
                    }
                }));
            });
        }

        /// <summary>
        /// <para>获取固件资讯。</para>
        /// </summary>
        /// <returns><c>true</c> if the firmware file information was read, <c>false</c> otherwise.</returns>
        private bool GetBinFileFirmwareInformation()
        {
            StringBuilder sb = new StringBuilder();
            bool success = false;
            // Every file property in this method is read with this one IC type.
            CmFirmwareIC icType = CmFirmwareIC.CFI_CM2206;
            binFile = new FirmwareInfo();

            // If either property cannot be read, the method returns false without showing a
            // message box.
            if (Cmedia.FirmwareUpdateSDK.GetProperty(fwFullpath, "ProjectID", out Guid[] projectIDs, out CmErr CmErr, icType)
                && Cmedia.FirmwareUpdateSDK.GetProperty(fwFullpath, "FirmwareVersion", out string[] fwVersions, out CmErr, icType))
            {
                // Stays empty when the first project ID matches neither guidOtaDongle nor
                // guidOtaHeadset. In that case FirmwareType remains 0 and no type label is set.
                int[] fwTypes = new int[0];
                if (projectIDs.Length > 0)
                {
                    if (projectIDs[0] == guidOtaDongle)
                        fwTypes = new int[] { 2 };
                    else if (projectIDs[0] == guidOtaHeadset)
                        fwTypes = new int[] { 3 };
                }
                #region Add
                if (projectIDs.Length > 0)
                    binFile.ProjectID = projectIDs[0];

                binFile.ModelName = modelName;

                if (fwVersions.Length > 0)
                    binFile.FirmwareVersion = fwVersions[0];

                if (fwTypes.Length > 0)
                    binFile.FirmwareType = fwTypes[0];

                // FirmwareVersion stays null when the file reports no versions.
                if (binFile.ProjectID == Guid.Empty || string.IsNullOrEmpty(binFile.FirmwareVersion))
                {
                    MessageBox.Show("This file CAN NOT be updated to current device, Please check the file.", "Bin File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Activate();
                    Focus();
                    return success;
                }
                #endregion

                {
                    sb.AppendFormat("GetProperty: {0}", fwFullpath).AppendLine();
                    sb.AppendFormat("    ProjectID      : {0}", projectIDs[0]).AppendLine();
                    sb.AppendFormat("    FirmwareVersion: {0}", fwVersions[0]).AppendLine();
                    Console.WriteLine(sb.ToString());
                }
                // Queued rather than run at once. When called from a UI-thread handler, the labels
                // change after that handler returns.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Label_BinName.Content = new TextBlock() { Text = System.IO.Path.GetFileName(fwFullpath) };
                    Label_BinDeviceName.Content = new TextBlock() { Text = binFile.ModelName };
                    // A type other than 2 or 3 leaves Label_BinType with whatever it showed
                    // before.
                    if (binFile.FirmwareType == 2)
                        Label_BinType.Content = "TX";
                    else if (binFile.FirmwareType == 3)
                        Label_BinType.Content = "RX";
                    Label_BinFwVer.Content = new TextBlock() { Text = binFile.FirmwareVersion };
                }));

                success = true;
            }
            return success;
        }

        /// <summary>
        /// <para>获取当前设备的固件资讯。</para>
        /// </summary>
        /// <returns><c>true</c> if the device firmware information was read, <c>false</c> otherwise.</returns>
        private bool GetDeviceFirmwareInformation()
        {
            bool updateDeviceExisted = false;
            StringBuilder sb = new StringBuilder();

            // Cleared on every device read. Only Button_Update_Click sets it back to true, for
            // battery status 2 or 3.
            rxConnected = false;

            // If enumeration itself fails, the method returns false without a message box.
            if (Cmedia.FirmwareUpdateSDK.GetDevices(deviceVid, devicePid, out Guid[] deviceGuids, out CmErr CmErr))
            {
                // Exactly one matching device is required. Two or more, or none, ends in one of
                // the message boxes below.
                if (deviceGuids.Length == 1)
                {
                    deviceGuid = deviceGuids[0];

                    // The properties below are requested for both TX and RX at once. The result
                    // arrays are read by position: index 0 is shown as TX and index 1 as RX.
                    CmFirmwareType[] fwTypes = new CmFirmwareType[] { CmFirmwareType.CFT_TXDevice, CmFirmwareType.CFT_RXDevice };

                    Guid[] projectIDs;
                    string[] fwVersions;
                    int[] fwTypes2;
                    int retry = 0;
                    // Makes at most three attempts. It stops early once all three arrays have at
                    // least two entries. For example, if the first attempt returns one version,
                    // the second attempt runs.
                    do
                    {
                        _ = Cmedia.FirmwareUpdateSDK.GetProperty(deviceGuids[0], "ProjectID", out projectIDs, out CmErr, fwTypes);
                        _ = Cmedia.FirmwareUpdateSDK.GetProperty(deviceGuids[0], "FirmwareVersion", out fwVersions, out CmErr, fwTypes);
                        _ = Cmedia.FirmwareUpdateSDK.GetProperty(deviceGuids[0], "FirmwareType", out fwTypes2, out CmErr, fwTypes);
                        retry++;

                        if (projectIDs.Length >= 2 && fwVersions.Length >= 2 && fwTypes2.Length >= 2)
                            break;
                    } while (retry < 3);

                    // After the retries, the arrays must have exactly two entries each. A result
                    // that is still short, such as lengths 2, 2, 1, shows the device error
                    // instead.
                    if (projectIDs.Length == 2 && fwVersions.Length == 2 && fwTypes2.Length == 2)
                    {
                        // Clearing only here means a failed read keeps the previous entries in
                        // devInfo.
                        devInfo.Clear();
                        for (int i = 0; i < 2; i++)
                        {
                            FirmwareInfo info = new FirmwareInfo();
                            info.FirmwareType = fwTypes2[i];
                            info.ProjectID = projectIDs[i];
                            info.ModelName = modelName;
                            info.FirmwareVersion = fwVersions[i];

                            devInfo.Add(info);

                            // fwTypes[i] is the type that was requested, while fwTypes2[i] is the
                            // type the device reported. Both are logged for each entry.
                            sb.AppendFormat("GetProperty: {0}", fwTypes[i]).AppendLine();
                            sb.AppendFormat("    ProjectID      : {0}", projectIDs[i]).AppendLine();
                            sb.AppendFormat("    FirmwareVersion: {0}", fwVersions[i]).AppendLine();
                            sb.AppendFormat("    FirmwareType   : {0}", (CmFirmwareType)fwTypes2[i]).AppendLine();
                        }
                        Console.WriteLine(sb.ToString());

                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Label_DevTxName.Content = new TextBlock() { Text = devInfo[0].ModelName };
                            Label_DevTxFwVer.Content = new TextBlock() { Text = devInfo[0].FirmwareVersion };
                            if (devInfo[1].ModelName.Equals(""))
                            {
                                Label_DevRxName.Content = new TextBlock() { Text = notAvailable };
                            }
                            else
                            {
                                Label_DevRxName.Content = new TextBlock() { Text = devInfo[1].ModelName };
                            }
                            // The RX version shows notAvailable when it equals either of the two
                            // strings compared here. Otherwise the reported version is shown.
                            if (devInfo[1].FirmwareVersion.Equals("0.0.0.0_0000000000") || devInfo[1].FirmwareVersion.Equals(""))
                            {
                                Label_DevRxFwVer.Content = new TextBlock() { Text = notAvailable };
                            }
                            else
                            {
                                Label_DevRxFwVer.Content = new TextBlock() { Text = devInfo[1].FirmwareVersion };
                            }
                        }));

                        updateDeviceExisted = true;
                    }
                    else
                    {
                        MessageBox.Show("Get Device Infomation Failed, Please check device's status", "Device Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        Activate();
                        Focus();
                    }
                }
                else if (deviceGuids.Length > 1)
                {
                    MessageBox.Show("Multiple devices have been detected. Please remove devices you DO NOT wish to update.", "Device Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    Activate();
                    Focus();
                }
                else
                {
                    MessageBox.Show("Get Device Infomation Failed, Please check device's status", "Device Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    Activate();
                    Focus();
                }
            }

            return updateDeviceExisted;
        }

        /// <summary>
        /// <para>固件调度器回报</para>
        /// </summary>
        /// <param name="cbType"></param>
        /// <param name="reserved"></param>
        /// <param name="datType"></param>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="usrDat"></param>
        private void EventCallbackDispatcher(CmCallbackType cbType, Guid reserved, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat)
        {
            // Accepts only callbacks tagged with this window's handle whose data the SDK can wrap
            // into a managed array. An unregistered call, with UserData set to zero, fails the
            // first check.
            if (usrDat != IntPtr.Zero && usrDat == this.hWnd && Cmedia.FirmwareUpdateSDK.ToCSWrappedArray(datType, arrLen, arrDat, out object csArrDat))
            {
                switch (cbType)
                {
                    case CmCallbackType.CCT_FirmwareUpdatingState:
                        // Every UI change is posted to the Dispatcher, so it runs on the window's
                        // thread whichever thread the SDK calls from.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Console.WriteLine("Update State: {0}", ((CmFirmwareUpdatingState[])csArrDat)[0].ToString());
                            {
                                var state = ((CmFirmwareUpdatingState[])csArrDat)[0].ToString();
                                // The label key is taken from the text after the first underscore
                                // of the enum name. For example, CFUS_Finished has '_' at index 4,
                                // so the key becomes "Label_UpdatingState_Finished". A name
                                // without '_' gives index -1, and Substring(0) keeps the whole
                                // name.
                                var stateIndex = state.IndexOf('_');
                                var keyStr = $"Label_UpdatingState_{state.Substring(stateIndex + 1)}";
                                try
                                {
                                    // FindResource throws when no resource has that key. The catch
                                    // below then shows the raw suffix, such as "Finished", instead
                                    // of the localized text.
                                    var texture = (string)FindResource(keyStr);
                                    Label_Status.Content = texture;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine($"Get updating state failed: {ex.ToString()}");

                                    Label_Status.Content = state.Substring(stateIndex + 1);
                                }
                            }

                            // CFUS_Finished brings back the close button; FirmwareUpdate gives the
                            // buttons back after a failed update.
                            if (((CmFirmwareUpdatingState[])csArrDat)[0] == CmFirmwareUpdatingState.CFUS_Finished)
                            {
                                // On success, Update is hidden and Done is shown. Only Close is
                                // re-enabled; Select File stays disabled.
                                Button_Update.Visibility = Visibility.Hidden;
                                Button_Done.Visibility = Visibility.Visible;
                                Btn_Close.IsEnabled = true;
                                Grid_UpdateWarning.Visibility = Visibility.Collapsed;
                            }
                        }));
                        break;
                    case CmCallbackType.CCT_FirmwareDataTransmittedRatio:
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The SDK reports a fraction, which is scaled to the bar's value. For
                            // example, 0.456 gives 45.6, and the label shows "45%" because the
                            // cast truncates.
                            PgBar.Value = ((float[])csArrDat)[0] * 100;
                            int percentValue = (int)PgBar.Value;
                            Label_Percentage.Content = string.Format("{0}%", percentValue.ToString());
                        }));
                        break;
                }
            }
        }


        /// <summary>
        /// <para>注册事件回调。</para>
        /// </summary>
        /// <param name="doReg">If set to <c>true</c> [do reg].</param>
        /// <returns>EventSettings.</returns>
        private EventSettings CreateEventSettings(bool doReg)
        {
            // Runs on the UI thread through Invoke, because FirmwareUpdate calls this from a
            // worker task and Window.GetWindow needs access to the visual tree.
            return this.Dispatcher.Invoke(new Func<EventSettings>(() =>
                new EventSettings()
                {
                    Callback = doReg ? this.EventCallbackFuncPtr : null,
                    UserData = doReg && Window.GetWindow(this) != null ? this.hWnd : IntPtr.Zero
                }
            ));
        }

        /// <summary>
        /// <para>LOG 记录回调器。</para>
        /// </summary>
        /// <param name="cbType">Type of the cb.</param>
        /// <param name="audEndptUID">The aud endpt uid.</param>
        /// <param name="datType">Type of the dat.</param>
        /// <param name="arrLen">Length of the arr.</param>
        /// <param name="arrDat">The arr dat.</param>
        /// <param name="usrDat">The usr dat.</param>
        private void LogCallbackDispatcher(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat)
        {

            // Only log-type callbacks with a nonzero usrDat are printed, and only the first string
            // of the wrapped array.
            if (cbType == CmCallbackType.CCT_Log && usrDat != IntPtr.Zero && Cmedia.FirmwareUpdateSDK.ToCSWrappedArray(datType, arrLen, arrDat, out object csArrDat))
            {
                Console.WriteLine(((string[])csArrDat)[0]);
            }
        }

        /// <summary>
        /// <para>关闭视窗。</para>
        /// </summary>
        private void CloseWindow()
        {
            // Close this window.
            this.Close();

            // Ensure owner window is focused.
            this.Owner.Focus();
        }

        /// <summary>
        /// <para>关闭按钮点击事件。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // This closes through Window_Closing as well, so a failed Deinitialize keeps the
            // window open.
            CloseWindow();
        }

        /// <summary>
        /// <para>标题滑鼠按下事件。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left mouse button is not down, hence this check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// <para>测试按钮点击事件，读取电池电量。</para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private async void Button_Test_Click(object sender, RoutedEventArgs e)
        {
            // Reads the level on a worker task and only writes it to the console. The GetProperty
            // result is discarded, so whatever value the SDK leaves in levelValue is printed.
            await Task.Run(() =>
            {
                StringBuilder sb = new StringBuilder();

                if (Cmedia.FirmwareUpdateSDK.GetDevices(deviceVid, devicePid, out Guid[] deviceGuids, out CmErr cmErr) && deviceGuids.Length == 1)
                {
                    // A side effect of this test read: it replaces deviceGuid with the device just
                    // found.
                    deviceGuid = deviceGuids[0];

                    _ = Cmedia.FirmwareUpdateSDK.GetProperty(deviceGuids[0], "BatteryLevel", out float levelValue, out cmErr);
                    sb.AppendFormat("GetProperty: {0}", deviceGuids[0]).AppendLine();
                    sb.AppendFormat("    BatteryLevel      : {0}", levelValue).AppendLine();

                    Console.WriteLine(sb.ToString());
                }
            });
        }

        /// <summary>
        /// <para>检查电池电量。</para>
        /// </summary>
        /// <returns><c>true</c> if the battery level is above the threshold, <c>false</c> otherwise.</returns>
        bool CheckBatteryLevel()
        {
            bool pass = false;
            StringBuilder sb = new StringBuilder();

            // The device is looked up again rather than reusing deviceGuid, and deviceGuid is
            // refreshed from the result. StartUpdating then uses that result.
            if (Cmedia.FirmwareUpdateSDK.GetDevices(deviceVid, devicePid, out Guid[] deviceGuids, out CmErr cmErr) && deviceGuids.Length == 1)
            {
                deviceGuid = deviceGuids[0];

                if (Cmedia.FirmwareUpdateSDK.GetProperty(deviceGuids[0], "BatteryLevel", out float levelValue, out cmErr))
                {
                    sb.AppendFormat("GetProperty: {0}", deviceGuids[0]).AppendLine();
                    sb.AppendFormat("    BatteryLevel      : {0}", levelValue).AppendLine();

                    Console.WriteLine(sb.ToString());

                    // The level is a fraction, scaled to a percentage, truncated, and compared
                    // strictly against the threshold. For example, 0.305 gives 30, which fails
                    // against 30, while 0.31 gives 31, which passes.
                    pass = ((int)(levelValue * 100d) > batteryThreshold);
                }
            }

            return pass;
        }

        /// <summary>
        /// <para>检查电池状态。</para>
        /// </summary>
        /// <returns>System.Int32.</returns>
        int CheckBatteryStatus()
        {
            // Returned unchanged when enumeration fails or does not find exactly one device.
            // Button_Update_Click treats that 0 as "RX not connected".
            int batteryStatus = 0;
            StringBuilder sb = new StringBuilder();

            if (Cmedia.FirmwareUpdateSDK.GetDevices(deviceVid, devicePid, out Guid[] deviceGuids, out CmErr cmErr) && deviceGuids.Length == 1)
            {
                deviceGuid = deviceGuids[0];

                // The out argument overwrites batteryStatus, so the value returned is whatever the
                // SDK writes, even when this call reports failure.
                if (Cmedia.FirmwareUpdateSDK.GetProperty(deviceGuids[0], "BatteryStatus", out batteryStatus, out cmErr))
                {
                    sb.AppendFormat("GetProperty: {0}", deviceGuids[0]).AppendLine();
                    sb.AppendFormat("    BatteryStatus      : {0}", batteryStatus).AppendLine();

                    Console.WriteLine(sb.ToString());
                }
            }

            return batteryStatus;
        }
    }

}
