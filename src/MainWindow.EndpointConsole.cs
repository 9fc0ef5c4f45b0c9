/*
 * Builds one console control per audio endpoint and lays the controls out on the main canvas.
 * RebuildEndpointConsoleList creates the consoles from the driver's device list, merging in the
 * saved left-to-right order and each endpoint's saved visibility. RefreshCanvas then places the
 * shown consoles side by side. During a drag, OnEndpointConsoleMoved snapshots the on-screen
 * order, and OnEndpointConsoleOrderdChanged swaps order values with a neighbour and saves the
 * result. The rebuild and the layout both hold consoleListLock while they read or replace
 * epConsoleList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.UserControls.EndpointControl;
using static ElmeZa.UI.Driver.DriverInstance;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        private List<EndpointConsole> epConsoleList = new List<EndpointConsole>();
        private readonly object consoleListLock = new object();
        /// <summary>
        /// Fixed horizontal spacing used when consoles are realigned during and after a drag.
        /// RefreshCanvas spaces consoles by each one's width plus 10 instead.
        /// </summary>
        public readonly int ControlGap = 320;

        /// <summary>
        /// Discards the existing console controls and creates a new one for every device.
        /// </summary>
        private void RebuildEndpointConsoleList()
        {
            lock (consoleListLock)
            {
                epConsoleList.Clear();
                List<JackDeviceInfo> devList = DriverInstance.getInstance().GetDeviceList();
                List<string> instanceIDList = DriverInstance.getInstance().LoadAllOrder();
                // An empty saved order is treated as first use: order follows the device list, and
                // visibility is worked out and saved for every device.
                if (instanceIDList.Count == 0)
                {
                    Console.WriteLine("There have no order list. Build new one.");
                    for (int i = 0; i < devList.Count(); i++)
                    {
                        EndpointConsole epConsole = new EndpointConsole(devList[i]);
                        epConsole.orderInCanvas = i;
                        // A device is shown when it has more than one license category, or when
                        // another endpoint on the same USB device does. For example, two endpoints
                        // of one USB device are both shown if either of them has two categories.
                        if (devList[i].licenseCategoryList.Count > 1)
                        {
                            epConsole.isShow = true;
                        }
                        else
                        {
                            var deviceInstanceID = devList[i].usbDeviceInstanceID;
                            for (int wayi = 0; wayi < devList.Count(); wayi++)
                            {
                                if (wayi != i && devList[wayi].usbDeviceInstanceID.Equals(deviceInstanceID) && devList[wayi].licenseCategoryList.Count > 1)
                                {
                                    epConsole.isShow = true;
                                    break;
                                }
                            }
                        }

                        DriverInstance.getInstance().SaveEndpointShow(devList[i].instanceID, epConsole.isShow);
                        epConsoleList.Add(epConsole);
                        // instanceIDList starts empty here, so appending in loop order makes slot
                        // i hold device i, matching orderInCanvas = i.
                        instanceIDList.Add(devList[i].instanceID);
                    }
                    DriverInstance.getInstance().SaveAllOrder(instanceIDList);
                }
                else
                {
                    Console.WriteLine("Order list exist.");

                    for (int i = 0; i < devList.Count; i++)
                    {
                        EndpointConsole epConsole = new EndpointConsole(devList[i]);
                        // Devices missing from the saved order go after everything saved. For
                        // example, saved [B, A] with devices A, B and C gives A order 1, B order 0
                        // and C order 2, and [B, A, C] is saved. IDs of absent devices stay in the
                        // list, so orders can have gaps, which the sort tolerates.
                        if (!instanceIDList.Contains(devList[i].instanceID))
                        {
                            epConsole.orderInCanvas = instanceIDList.Count;
                            instanceIDList.Add(devList[i].instanceID);
                        }
                        else
                        {
                            epConsole.orderInCanvas = instanceIDList.FindIndex(x => x.Equals(devList[i].instanceID));
                        }

                        int showValue = DriverInstance.getInstance().LoadEndpointShow(devList[i].instanceID);
                        // -1 means no saved visibility: the default comes from the license count
                        // alone, without the same-USB check used on first use, and is then saved.
                        // 0 means hidden, and any other value means shown.
                        if (showValue == -1)
                        {
                            if (devList[i].licenseCategoryList.Count > 1)
                                epConsole.isShow = true;
                            else
                            {
                                epConsole.isShow = false;
                            }

                            DriverInstance.getInstance().SaveEndpointShow(epConsole.devInfo.instanceID, epConsole.isShow);
                        }
                        else if (showValue == 0)
                        {
                            epConsole.isShow = false;
                        }
                        else
                        {
                            epConsole.isShow = true;
                        }

                        epConsoleList.Add(epConsole);
                    }

                    DriverInstance.getInstance().SaveAllOrder(instanceIDList);
                    // Devices were visited in device-list order, so sorting makes the list follow
                    // the saved order.
                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                }
            }
        }

        /// <summary>
        /// Redraws the canvas from epConsoleList on the UI thread and waits until it is done.
        /// Hidden consoles are skipped, and each shown console starts where the previous one ends
        /// plus 10 px. For example, two 300 px consoles land at 0 and 310, and the canvas becomes
        /// 620 wide. AutoSize then chooses the window width from the shown count.
        /// </summary>
        public void RefreshCanvas()
        {
            Console.WriteLine("RebuildCanvasFromConsoleList()");
            Dispatcher.Invoke(() =>
            {
                EndpointControlCanvas.Children.Clear();
                EndpointControlCanvas.Width = 0;

                lock (consoleListLock)
                {
                    int addLeft = 0;
                    // 使用order來排序
                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();

                    for (int i = 0; i < epConsoleList.Count; i++)
                    {
                        if (epConsoleList[i].isShow)
                        {
                            Canvas.SetLeft(epConsoleList[i], addLeft);
                            Canvas.SetTop(epConsoleList[i], 0);
                            EndpointControlCanvas.Children.Add(epConsoleList[i]);
                            addLeft += (int)epConsoleList[i].Width + 10;
                            EndpointControlCanvas.Width = addLeft;
                            Console.WriteLine($"EndpointControlCanvas.Width: {EndpointControlCanvas.Width}");
                        }
                    }
                }

                AutoSize();
            });
        }

        /// <summary>
        /// Finds the console by endpoint GUID, saves the new visibility under the device instance
        /// ID, and redraws, which also resizes the window.
        /// </summary>
        public void ShowDevice(bool isShow, Guid audEndptUID)
        {
            EndpointConsole epConsole = epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
            epConsole.isShow = isShow;
            DriverInstance.getInstance().SaveEndpointShow(epConsole.devInfo.instanceID, epConsole.isShow);
            RefreshCanvas();
        }

        public void AlignConsole()
        {
            Console.WriteLine("AlignConsole()");
            // Only consoles on the canvas, i.e. the shown ones, are realigned; this local list
            // hides the field. Positions are multiples of ControlGap, so the third console goes to
            // 640.
            var epConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
            epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();
            for (int i = 0; i < epConsoleList.Count; i++)
            {
                Canvas.SetLeft(epConsoleList[i], i * ControlGap);
            }
        }

        /// <summary>
        /// Snapshot of the canvas consoles sorted by left position. OnEndpointConsoleOrderdChanged
        /// treats the entries at index ±1 as a console's neighbours. OnEndpointConsoleMoved must
        /// fill the snapshot first; otherwise the Contains check finds nothing and the changed
        /// handler returns.
        /// </summary>
        private List<EndpointConsole> tempConsoleList = new List<EndpointConsole>();
        public void OnEndpointConsoleMoved()
        {
            tempConsoleList.Clear();
            tempConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
            tempConsoleList = tempConsoleList.OrderBy(child => Canvas.GetLeft(child)).ToList();
        }

        /// <summary>
        /// Swaps orderInCanvas with a neighbour once the moved console's left edge passes that
        /// neighbour's left edge. The end consoles react only to movement inward, as given by the
        /// sign of movedPixel. A middle console checks its right neighbour first and then its left,
        /// whatever movedPixel is.
        /// </summary>
        public void OnEndpointConsoleOrderdChanged(EndpointConsole epConsole, double movedPixel)
        {
            if (tempConsoleList.Contains(epConsole))
            {
                EndpointConsole movedConsole = tempConsoleList.Find(x => x == epConsole);
                int index = tempConsoleList.FindIndex(x => x == epConsole);

                bool reOrder = false;
                if (index == 0)
                {
                    Console.WriteLine("The Leftest Console.");
                    // Example: A has order 0 at left 0 and B has order 1 at left 320. Dragging A
                    // right to left 350 with movedPixel 30 passes 320, so A takes order 1 and B
                    // takes order 0.
                    if (movedPixel > 0 && tempConsoleList.Count > 1 && Canvas.GetLeft(movedConsole) > Canvas.GetLeft(tempConsoleList[index + 1]))
                    {
                        int temp = movedConsole.orderInCanvas;

                        movedConsole.orderInCanvas = tempConsoleList[index + 1].orderInCanvas;
                        tempConsoleList[index + 1].orderInCanvas = temp;

                        reOrder = true;
                    }
                }
                else if (index == tempConsoleList.Count - 1)
                {
                    Console.WriteLine("The Rightest Console.");
                    if (movedPixel < 0 && Canvas.GetLeft(tempConsoleList[index - 1]) > Canvas.GetLeft(movedConsole))
                    {
                        int temp = movedConsole.orderInCanvas;

                        movedConsole.orderInCanvas = tempConsoleList[index - 1].orderInCanvas;
                        tempConsoleList[index - 1].orderInCanvas = temp;

                        reOrder = true;
                    }
                }
                else
                {
                    Console.WriteLine("The middle Console.");
                    if (Canvas.GetLeft(movedConsole) > Canvas.GetLeft(tempConsoleList[index + 1]))
                    {
                        int temp = movedConsole.orderInCanvas;

                        movedConsole.orderInCanvas = tempConsoleList[index + 1].orderInCanvas;
                        tempConsoleList[index + 1].orderInCanvas = temp;

                        reOrder = true;
                    }
                    else if (Canvas.GetLeft(tempConsoleList[index - 1]) > Canvas.GetLeft(movedConsole))
                    {
                        int temp = movedConsole.orderInCanvas;

                        movedConsole.orderInCanvas = tempConsoleList[index - 1].orderInCanvas;
                        tempConsoleList[index - 1].orderInCanvas = temp;

                        reOrder = true;
                    }
                }

                if (reOrder)
                {
                    // Re-sorting by the new orders keeps the snapshot's indexes in step with the
                    // visual order, so a second crossing in the same drag compares against the new
                    // neighbour. The dragged console is not moved here and stays where the pointer
                    // put it.
                    tempConsoleList = tempConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                    for (int i = 0; i < tempConsoleList.Count; i++)
                    {
                        if (tempConsoleList[i] != movedConsole)
                        {
                            Canvas.SetLeft(tempConsoleList[i], i * ControlGap);
                        }
                    }

                    // Update Order List
                    List<string> tempInstanceIDList = DriverInstance.getInstance().LoadAllOrder();
                    // Writes each console's instance ID into the saved slot its order points to,
                    // skipping orders past the end of the saved list. Hidden consoles are included
                    // and keep their slots, because their orders did not change.
                    foreach (EndpointConsole child in epConsoleList)
                    {
                        if (child.orderInCanvas < tempInstanceIDList.Count)
                        {
                            tempInstanceIDList[child.orderInCanvas] = child.devInfo.instanceID;
                        }
                    }

                    DriverInstance.getInstance().SaveAllOrder(tempInstanceIDList);
                }
            }
        }

        /// <summary>
        /// Returns null when no console has that endpoint GUID. Hidden consoles are searched too.
        /// </summary>
        public EndpointConsole GetEndpointConsole(Guid audEndptUID)
        {
            return epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
        }
    }
}
