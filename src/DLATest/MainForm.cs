/*
 * Builds the adapter test window from the RP1210 implementations listed in RP121032.INI, creating
 * one DeviceInfoUserControl per listed vendor with a fixed set of protocol tests. Start Test runs
 * the tests on a background thread. For each test it connects through RP1210, reports the
 * connection speed and listens briefly for bus traffic, writing results into that device's
 * control. The worker and the UI share _stopEvent for cancellation, and the worker hands back
 * through Invoke to TestComplete, which restores the button. On a 64-bit OS the form can relaunch
 * a 32-bit-preferred copy of itself, and it reappears when that copy exits with a special code.
 */
namespace DLATest
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    public class MainForm : Form
    {
        // Exit code indicates return to 64-bit mode when running in 32-bit mode
        private const int ReturnTo64BitModeExitCode = 1234;

        /// <summary>
        /// Lets the worker thread pass TestComplete to Invoke so the end of a run is handled on the
        /// UI thread.
        /// </summary>
        private delegate void TestCompleteDelegate(string message);

        /// <summary>
        /// Cancellation flag shared by the UI and worker threads: the Cancel click sets it,
        /// TestThread resets it when a run begins, and the test and traffic loops poll it with
        /// zero-timeout waits. After a cancel it stays set until the next run starts.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private IContainer components;
        private Button startButton;
        private Label testingLabel;
        private Button aboutButton;
        private ToolTip _toolTip = new ToolTip();
        private FlowLayoutPanel flowLayoutPanel1;
        private Label noDevicesLabel;
        private StatusStrip statusStrip1;
        private Label foundDevicesLabel;
        private Button btnStartAs32Bit;

        public MainForm()
        {
            this.InitializeComponent();

            // Start stays disabled, and noDevicesLabel stays visible, unless at least one vendor
            // is found below.
            this.startButton.Enabled = false;
            this.testingLabel.Text = string.Empty;
            this.foundDevicesLabel.Visible = false;

            var foundVendors = this.FindAllPelroriaSupportedDevices();
            // With no vendors the constructor returns here, leaving the panel empty and the "not
            // installed" label showing.
            if (foundVendors.Count == 0)
            {
                return;
            }

            // Every id from FindAllPelroriaSupportedDevices matches a case in DeviceInfoFactory, so
            // each one yields a control.
            foreach (var vendorId in foundVendors)
            {
                var diuc = this.DeviceInfoFactory(vendorId);
                if (diuc != null)
                {
                    this.flowLayoutPanel1.Controls.Add(diuc);
                }
            }

            this.foundDevicesLabel.Visible = true;
            this.noDevicesLabel.Visible = false;
            this.startButton.Enabled = true;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // On a 32-bit OS the designer texts are kept, and the last line hides the restart
            // button.
            if (Environment.Is64BitOperatingSystem)
            {
                // Title, button and label follow the current process bitness; the button offers
                // the opposite mode, which btnStartAs32Bit_Click switches to.
                this.Text = Environment.Is64BitProcess ? (Application.ProductName + " (64-bit Mode)") : (Application.ProductName + " (32-bit Mode)");
                this.btnStartAs32Bit.Text = Environment.Is64BitProcess ? "Restart in 32 bit Mode ..." : "Restart in 64 bit Mode ...";
                this.foundDevicesLabel.Text = Environment.Is64BitProcess ? "The following 64-bit Pelroria supported devices were found on this machine:" : "The following 32-bit Pelroria supported devices were found on this machine:";
            }

            this.btnStartAs32Bit.Visible = Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Returns the known implementation ids that also appear in the APIImplementations value of
        /// RP121032.INI, in the order of the fixed list rather than the INI order; for example
        /// "norcan32,DLAWIR32" yields DLAWIR32 then NORCAN32.
        /// </summary>
        private List<string> FindAllPelroriaSupportedDevices()
        {
            //All possible Pelroria API Implementations
            var allApiImplementations = new List<string> { "DLAWIR32", "NORWIR32", "DLAUSB32", "NORCAN32", "NORPLC32", "NORTDA32" };

            // Get a list of all purchased Pelroria API Implementations
            var iniFile = new IniFile("RP121032.INI");
            // The value is upper-cased with the invariant culture and split on commas with empty
            // entries dropped, so ",,norcan32," gives one entry; entries are not trimmed, so one
            // with surrounding spaces does not equal a known id.
            var purchasedPelroriaApiImplementations = new List<string>(iniFile.IniReadStringValue("RP1210Support", "APIImplementations", string.Empty).ToUpper(CultureInfo.InvariantCulture).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            var foundVendors = new List<string>();

            foreach (var apiImplementation in allApiImplementations)
            {
                if (purchasedPelroriaApiImplementations.Contains(apiImplementation))
                {
                    foundVendors.Add(apiImplementation);
                }
            }
            
            return foundVendors;
        }

        /// <summary>
        /// Reads the display name from &lt;vendorId&gt;.ini. The Name value must split on commas
        /// into exactly two non-empty parts, and the second is returned; otherwise the caller's
        /// default is used, e.g. for "A,B,C" or an absent key.
        /// </summary>
        private string GetVendorName(string vendorId, string defaultVendorName)
        {
            var vendorIniFile = new IniFile(string.Format("{0}.ini", vendorId));

            // VendorInformation.Name = DLAWIR32,DLA+ 2.0 Wireless
            var vendorInformationName = vendorIniFile.IniReadStringValue("VendorInformation", "Name", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (vendorInformationName.Length != 2)
            {
                // Should not happen
                return defaultVendorName;
            }

            return vendorInformationName[1];
        }

        /// <summary>
        /// Maps a vendor id to a control listing its tests. Each TestInfo carries the vendor id as
        /// adapter name, the protocol string for Connect, a device id (100 on the USB entries, 200
        /// on the wireless ones), an interface label and the traffic window. An id with no case
        /// leaves deviceName empty and returns null, which the constructor skips.
        /// </summary>
        private DeviceInfoUserControl DeviceInfoFactory(string vendor)
        {
            // This timeout duration is for detecting traffic after connecting. Note that we also ignore the traffic that existed before
            // connecting.
            var trafficCheckDuration = TimeSpan.FromSeconds(2);

            DeviceInfoUserControl diuc = null;
            var deviceName = string.Empty;
            var testInfos = new List<TestInfo>();

            // Vendor specific test info
            switch (vendor)
            {
                case "NORCAN32": // DLA+
                    deviceName = this.GetVendorName(vendor, "DLA+");
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    break;
                case "NORWIR32": // DLA+ Wireless
                    deviceName = this.GetVendorName(vendor, "DLA+ Wireless");
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    break;
                case "NORPLC32": // DLA+ PLC
                    deviceName = this.GetVendorName(vendor, "DLA+ PLC");
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.PLC, "PLC", "PLC", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    break;
                case "DLAUSB32": // DLA+ 2.0
                    deviceName = this.GetVendorName(vendor, "DLA+ 2.0");
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    // CAN channel 3 is listed before J1708 here because TestThread decides whether
                    // to skip J1708 from the CAN3 speed recorded earlier in the same list.
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel3, "CAN:Baud=Auto,Channel=3", "CAN / J1939 Auto Ch. 3", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    break;
                case "DLAWIR32": // DLA+ 2.0 Wireless
                    deviceName = this.GetVendorName(vendor, "DLA+ 2.0 Wireless");
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel3, "CAN:Baud=Auto,Channel=3", "CAN / J1939 Auto Ch. 3", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    // The wireless block repeats the same order, so its own CAN3 result governs
                    // the wireless J1708 entry.
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel1, "CAN:Baud=Auto,Channel=1", "CAN / J1939 Auto Ch. 1", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel2, "CAN:Baud=Auto,Channel=2", "CAN / J1939 Auto Ch. 2", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.CanAutoChannel3, "CAN:Baud=Auto,Channel=3", "CAN / J1939 Auto Ch. 3", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    testInfos.Add(new TestInfo(vendor, TestType.J1708, "J1708", "J1708", 200, InterfaceType.WiFi, "Wireless", trafficCheckDuration));
                    break;
                case "NORTDA32": // JPRO Trailer Diagnostic Adapter
                    deviceName = this.GetVendorName(vendor, "JPRO Trailer Diagnostic Adapter");
                    testInfos.Add(new TestInfo(vendor, TestType.PLC, "PLC", "PLC", 100, InterfaceType.USB, "USB", trafficCheckDuration));
                    break;
            }

            if (!string.IsNullOrEmpty(deviceName))
            {
                diuc = new DeviceInfoUserControl(vendor, deviceName, testInfos);
            }

            return diuc;
        }

        /// <summary>
        /// Asks every device control in the panel to clear its previous results before a new run;
        /// other child controls are ignored.
        /// </summary>
        private void ClearTestResults()
        {
            foreach (var childControl in this.flowLayoutPanel1.Controls)
            {
                var diuc = childControl as DeviceInfoUserControl;
                if (diuc != null)
                {
                    diuc.ClearTestResults();
                }
            }
        }

        /// <summary>
        /// The button text doubles as the run state. "Start Test" launches a run and becomes
        /// "Cancel Test"; any other text means a run is active, so the click sets _stopEvent, and
        /// TestComplete restores the text once the worker ends.
        /// </summary>
        private void startButton_Click(object sender, EventArgs e)
        {
            if (this.startButton.Text == "Start Test")
            {
                this.Cursor = Cursors.AppStarting;
                this.startButton.Text = "Cancel Test";
                this.testingLabel.Text = "Testing...  Please wait.";

                this.ClearTestResults();

                // A background thread keeps the UI responsive during the blocking RP1210 calls and
                // does not keep the process alive if the form closes.
                var testThread = new Thread(this.TestThread) { IsBackground = true };
                testThread.Start();
            }
            else
            {
                this.testingLabel.Text = "Canceling... Please wait.";
                this._stopEvent.Set();
            }
        }

        /// <summary>
        /// Runs every test of every device control in panel order. The reset happens here so a
        /// cancel from an earlier run does not stop this one. Once cancelled, each remaining test
        /// is marked "Canceled" in the traffic column instead of running. Any exception ends the
        /// whole run and becomes the message shown by TestComplete.
        /// </summary>
        private void TestThread()
        {
            string message = null;
            this._stopEvent.Reset();

            try
            {
                foreach (var childControl in this.flowLayoutPanel1.Controls)
                {
                    var diuc = childControl as DeviceInfoUserControl;
                    if (diuc != null)
                    {
                        // Last CAN channel 3 speed text for this device only. It starts at "0" for
                        // each device, so on devices without a CAN3 test J1708 always runs.
                        var lastSpeed = "0";
                        foreach (var test in diuc.TestInfo)
                        {
                            if (this._stopEvent.WaitOne(0, false))
                            {
                                diuc.UpdateListView(test, DeviceInfoUserControl.TrafficColumnIndex, "Canceled", Color.Black, string.Empty);
                            }
                            else
                            {
                                var testIt = true;
                                // J1708 is skipped when the preceding CAN3 test recorded a real
                                // speed, e.g. "500k" from "500000". It still runs when the value
                                // is still "0", is "No" (the adapter reported speed 0), or
                                // contains "failed".
                                if (test.TestType == TestType.J1708 && lastSpeed != "0" && lastSpeed.ToLower() != "no" && !lastSpeed.ToLower().Contains("failed"))
                                {
                                    testIt = false;
                                    diuc.UpdateListView(test, DeviceInfoUserControl.ConnectionColumnIndex, "Skipped - CAN3 present", Color.Black, string.Empty);
                                }

                                if (testIt)
                                {
                                    this.RunTest(diuc, test);
                                }

                                // Recorded after RunTest so the following J1708 entry sees this
                                // run's CAN3 value.
                                if (test.TestType == TestType.CanAutoChannel3)
                                {
                                    lastSpeed = test.ConnectionSpeed;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = string.Format("There was an unexpected exception while running the test.{0}{0}{1}", Environment.NewLine, ex);
            }

            // Invoke blocks until TestComplete has run on the UI thread. message is null after a
            // normal finish or a cancel, so no box is shown then.
            this.Invoke(new TestCompleteDelegate(this.TestComplete), new object[] { message });
        }

        private void TestComplete(string message)
        {
            this.Cursor = Cursors.Default;
            this.testingLabel.Text = string.Empty;
            this.startButton.Text = "Start Test";

            if (message != null)
            {
                MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Returns true as soon as any message arrives within trafficCheckDuration. Filters are
        /// opened so every message is received, pending messages are drained first, then the bus is
        /// polled until a message, the deadline or cancellation. Filters are closed again before
        /// returning. Cancellation yields false, which RunTest reports as "Canceled".
        /// </summary>
        private bool CheckTraffic(RP1210 rp1210, TimeSpan trafficCheckDuration)
        {
            // Put the adapter in "sniffing" mode so we can find out what protocols have traffic.
            rp1210.SetAllFilterStatesToPass();

            var gotMessage = false;
            // One buffer serves every read, and its length is passed as the maximum message size.
            var buffer = new byte[2048];
            var receiveMessageTimeout = new ManualResetEvent(false);

            // Clear the buffers
            while (!this._stopEvent.WaitOne(0, false) && (rp1210.ReadMessage(ref buffer, (short)buffer.Length, 0) > 0))
            {
            }

            // Sniff the wire
            var timeToStop = DateTime.Now.AddSeconds(trafficCheckDuration.TotalSeconds);
            while (!this._stopEvent.WaitOne(0, false) && DateTime.Now < timeToStop && !gotMessage)
            {
                gotMessage = rp1210.ReadMessage(ref buffer, (short)buffer.Length, 0) > 0;
                // Nothing sets this event, so the wait is a pause of about 1 ms between polls.
                receiveMessageTimeout.WaitOne(1, false);
            }

            receiveMessageTimeout.Dispose();

            // Disable the "sniffing" so we don't get the messages later when we do background reads.
            rp1210.SetAllFilterStatesToDiscard();

            return gotMessage;
        }

        /// <summary>
        /// Connects one test's adapter and protocol, then writes connection, speed and traffic
        /// results to the control. Once the RP1210 object is constructed, finally disconnects and
        /// disposes it on every path, including a failed connect. A constructor failure shows as
        /// "Not Installed"; any later exception shows its message in the connection column.
        /// </summary>
        private void RunTest(DeviceInfoUserControl diuc, TestInfo test)
        {
            RP1210 rp1210 = null;

            try
            {
                try
                {
                    rp1210 = new RP1210(test.AdapterName);
                }
                catch
                {
                    diuc.UpdateListView(test, DeviceInfoUserControl.ConnectionColumnIndex, "Not Installed", Color.Red, string.Empty);
                    return;
                }

                var result = rp1210.Connect(test.DeviceId, test.Protocol);
                // RP1210 Connect returns a client id from 0 to 127 on success and a larger error
                // code on failure, so only this range counts as connected.
                if (result >= 0 && result <= 127)
                {
                    var apiVersion = string.Empty;
                    var vendorInfo = string.Empty;
                    var name = string.Empty;
                    // Version details are shown only when ReadDetailedVersion returns 0.
                    result = rp1210.ReadDetailedVersion(ref apiVersion, ref vendorInfo, ref name);
                    if (result == 0)
                    {
                        diuc.UpdateDeviceVersionInfo(apiVersion, vendorInfo, name);
                    }

                    var speed = rp1210.GetConnectionSpeed();
                    var speedForeColor = Color.Green;
                    var supportedForeColor = Color.Green;
                    var supportedMessage = "Yes";
                    // Turns the adapter's bit-rate text into a short green label, e.g. "666666"
                    // becomes "667k", while "9600" stays as is. "0" becomes a red "No" with a red
                    // "Failed to detect speed". Any other value is shown unchanged in red, and
                    // "Yes" is shown in black.
                    switch (speed)
                    {
                        case "250000": speed = "250k"; break;
                        case "500000": speed = "500k"; break;
                        case "666000":
                        case "666666":
                        case "666667":
                        case "667000": speed = "667k"; break;
                        case "1000000": speed = "1Mb"; break;
                        case "9600": break;
                        case "0":
                            speed = "No";
                            speedForeColor = Color.Red;
                            supportedMessage = "Failed to detect speed";
                            supportedForeColor = Color.Red;
                            break;
                        default:
                            speedForeColor = Color.Red;
                            supportedForeColor = Color.Black;
                            break;
                    }

                    // Stored on the TestInfo so TestThread can use a CAN3 speed to decide whether
                    // to skip J1708.
                    test.ConnectionSpeed = speed;
                    diuc.UpdateListView(test, DeviceInfoUserControl.ConnectionColumnIndex, supportedMessage, supportedForeColor, string.Empty);

                    // Update the connection speed
                    diuc.UpdateListView(test, DeviceInfoUserControl.SpeedColumnIndex, speed, speedForeColor, string.Empty);

                    // Check traffic
                    if (this.CheckTraffic(rp1210, test.TrafficCheckDuration))
                    {
                        diuc.UpdateListView(test, DeviceInfoUserControl.TrafficColumnIndex, "Yes", Color.Green, string.Empty);
                    }
                    else
                    {
                        // A false result after cancellation means the traffic window was cut
                        // short, so it is shown as "Canceled" rather than "No".
                        if (!this._stopEvent.WaitOne(0, false))
                        {
                            diuc.UpdateListView(test, DeviceInfoUserControl.TrafficColumnIndex, "No", Color.Red, string.Empty);
                        }
                        else
                        {
                            diuc.UpdateListView(test, DeviceInfoUserControl.TrafficColumnIndex, "Canceled", Color.Black, string.Empty);
                        }
                    }
                }
                else
                {
                    // Did not connect, let's tell the user why.
                    var errorMessage = rp1210.GetErrorMessage(result);
                    // The error text is also passed as the last argument for both columns.
                    diuc.UpdateListView(test, DeviceInfoUserControl.ConnectionColumnIndex, string.Format("No ({0}) {1}", result, errorMessage), Color.Red, errorMessage);
                    diuc.UpdateListView(test, DeviceInfoUserControl.TrafficColumnIndex, "--", Color.Red, errorMessage);
                }
            }
            catch (Exception ex)
            {
                diuc.UpdateListView(test, DeviceInfoUserControl.ConnectionColumnIndex, ex.Message, Color.Red, ex.Message);
            }
            finally
            {
                if (rp1210 != null)
                {
                    rp1210.Disconnect();
                    rp1210.Dispose();
                }
            }
        }

        private void aboutButton_Click(object sender, EventArgs e)
        {
            using (var aboutForm = new AboutForm())
            {
                aboutForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// On a 64-bit OS this switches bitness. A 64-bit process writes the embedded CorFlags tool
        /// to the temp folder, copies this executable there, sets the 32-bit-preferred flag on the
        /// copy, launches it, hides itself and waits. If the copy exits with
        /// ReturnTo64BitModeExitCode the form reappears; any other exit code ends this process too.
        /// A 32-bit process exits with that code, handing control back to the waiting parent.
        /// </summary>
        private void btnStartAs32Bit_Click(object sender, EventArgs e)
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                return;
            }

            if (Environment.Is64BitProcess)
            {
                // Write out the CorFlags executable (used for tweaking the Prefer32 bit flag)
                var corFlagsPath = Path.Combine(Path.GetTempPath(), "corflags.exe");
                using (var file = new FileStream(corFlagsPath, FileMode.Create, FileAccess.Write))
                {
                    var resource = Properties.Resources.CorFlags;
                    file.Write(resource, 0, resource.Length);
                }

                // Copy this executable to the temp directory
                var destinationFilename = Path.Combine(Path.GetTempPath(), Path.GetFileName(Application.ExecutablePath));
                // An earlier copy is deleted first because File.Copy without overwrite throws when
                // the target exists.
                if (File.Exists(destinationFilename))
                {
                    File.Delete(destinationFilename);
                }

                File.Copy(Assembly.GetExecutingAssembly().Location, destinationFilename);

                var args = "/32BITPREF+ /FORCE \"" + destinationFilename + "\"";
                // Waits for CorFlags to finish so the flag is set before the copy is launched.
                this.StartProcess(corFlagsPath, args, ProcessWindowStyle.Hidden, false, true);

                // Delete the CorFlags executable
                if (File.Exists(corFlagsPath))
                {
                    File.Delete(corFlagsPath);
                }

                // Start the new executable in 32 bit mode
                var exitCode = this.StartProcess(destinationFilename, string.Empty, ProcessWindowStyle.Normal, true, true);

                // Check if we need to do anything once we return..
                if (exitCode == ReturnTo64BitModeExitCode)
                {
                    // Shows the form again, centred, after the child handed control back.
                    this.CenterToScreen();
                    this.Visible = true;
                    this.TopLevel = true;
                }
                else
                {
                    Application.Exit();
                }
            }
            else
            {
                // In 32 bit mode, we close down but set the exit code appropriately so the 64 bit process
                // can continue as normal.
                Environment.ExitCode = ReturnTo64BitModeExitCode;
                Application.Exit();
            }
        }

        /// <summary>
        /// Starts a process with the given arguments and window style; ErrorDialog lets the system
        /// show its dialog if the launch fails, and a null Process throws. With waitForExit it
        /// blocks the calling thread and returns the exit code, otherwise 0. Disposing the Process
        /// object does not end the started process.
        /// </summary>
        private int StartProcess(string processFileName, string args, ProcessWindowStyle windowStyle, bool hideParentAfterStartingChild, bool waitForExit)
        {
            var info = new ProcessStartInfo();
            info.ErrorDialog = true;
            info.FileName = processFileName;
            info.Arguments = args;
            info.WindowStyle = windowStyle;

            using (var proc = Process.Start(info))
            {
                if (proc == null)
                {
                    throw new Exception("Failed to start the process.");
                }

                if (hideParentAfterStartingChild)
                {
                    this.Visible = false;
                    // Lets the hide reach the screen before this thread blocks on the child.
                    Application.DoEvents();
                }

                if (waitForExit)
                {
                    proc.WaitForExit();
                    return proc.ExitCode;
                }
            }

            return 0;
        }

        /// <summary>
        /// Disposes the designer components container; the child controls are disposed by the base
        /// Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The "Start Test" text set here is the value startButton_Click compares
        /// against to tell start from cancel.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MainForm));
            this.startButton = new Button();
            this.testingLabel = new Label();
            this.aboutButton = new Button();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.noDevicesLabel = new Label();
            this.statusStrip1 = new StatusStrip();
            this.foundDevicesLabel = new Label();
            this.btnStartAs32Bit = new Button();
            this.SuspendLayout();

            // startButton
            this.startButton.Location = new Point(10, 11);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 23);
            this.startButton.TabIndex = 0;
            this.startButton.Text = "Start Test";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new EventHandler(this.startButton_Click);

            // testingLabel
            this.testingLabel.AutoSize = true;
            this.testingLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.testingLabel.Location = new Point(91, 14);
            this.testingLabel.Name = "testingLabel";
            this.testingLabel.Size = new Size(125, 15);
            this.testingLabel.TabIndex = 1;
            this.testingLabel.Text = "Testing... Please wait.";

            // aboutButton
            this.aboutButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.aboutButton.Location = new Point(901, 11);
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Size = new Size(75, 23);
            this.aboutButton.TabIndex = 22;
            this.aboutButton.Text = "About...";
            this.aboutButton.UseVisualStyleBackColor = true;
            this.aboutButton.Click += new EventHandler(this.aboutButton_Click);

            // flowLayoutPanel1
            this.flowLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.BorderStyle = BorderStyle.FixedSingle;
            this.flowLayoutPanel1.Location = new Point(9, 74);
            this.flowLayoutPanel1.Margin = new Padding(2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(965, 506);
            this.flowLayoutPanel1.TabIndex = 24;

            // noDevicesLabel
            this.noDevicesLabel.Anchor = AnchorStyles.None;
            this.noDevicesLabel.AutoSize = true;
            this.noDevicesLabel.Location = new Point(344, 296);
            this.noDevicesLabel.Name = "noDevicesLabel";
            this.noDevicesLabel.Size = new Size(296, 13);
            this.noDevicesLabel.TabIndex = 26;
            this.noDevicesLabel.Text = "A Pelroria supported device is not installed on this computer.";

            // statusStrip1
            this.statusStrip1.GripStyle = ToolStripGripStyle.Visible;
            this.statusStrip1.Location = new Point(0, 582);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(985, 22);
            this.statusStrip1.TabIndex = 27;
            this.statusStrip1.Text = "statusStrip1";

            // foundDevicesLabel
            this.foundDevicesLabel.AutoSize = true;
            this.foundDevicesLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.foundDevicesLabel.Location = new Point(12, 49);
            this.foundDevicesLabel.Name = "foundDevicesLabel";
            this.foundDevicesLabel.Size = new Size(390, 15);
            this.foundDevicesLabel.TabIndex = 28;
            this.foundDevicesLabel.Text = "The following Pelroria supported devices were found on this machine:";

            // btnStartAs32Bit
            this.btnStartAs32Bit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnStartAs32Bit.Location = new Point(752, 11);
            this.btnStartAs32Bit.Name = "btnStartAs32Bit";
            this.btnStartAs32Bit.Size = new Size(143, 23);
            this.btnStartAs32Bit.TabIndex = 29;
            this.btnStartAs32Bit.Text = "Restart in 32 bit Mode ...";
            this.btnStartAs32Bit.UseVisualStyleBackColor = true;
            this.btnStartAs32Bit.Click += new EventHandler(this.btnStartAs32Bit_Click);

            // MainForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(985, 604);
            this.Controls.Add(this.btnStartAs32Bit);
            this.Controls.Add(this.foundDevicesLabel);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.noDevicesLabel);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.aboutButton);
            this.Controls.Add(this.testingLabel);
            this.Controls.Add(this.startButton);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Pelroria Adapter Connectivity Test";
            this.Load += new EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
