/*
 * Shows one device's name and a row per TestInfo, then lets test code write results into row cells
 * and a version line. The parameterized constructor stores vendor, name and list; the Load handler
 * builds rows from that list, tagging each with its TestInfo so UpdateListView can find it by
 * Equals. UpdateListView and UpdateDeviceVersionInfo re-enter themselves on the UI thread when
 * called from elsewhere, and ClearTestResults empties the result columns and hides the version
 * label again. Each result cell's Tag carries tooltip text that the MouseMove handler reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DLATest
{
    public partial class DeviceInfoUserControl : UserControl
    {
        /// <summary>
        /// Sub-item indexes in the designer's column order; the first two hold fixed protocol and
        /// interface text, the last three hold results.
        /// </summary>
        public const int ProtocolColumnIndex    = 0;
        public const int InterfaceColumnIndex   = 1;
        public const int ConnectionColumnIndex  = 2;
        public const int SpeedColumnIndex       = 3;
        public const int TrafficColumnIndex     = 4;

        /// <summary>
        /// Leaves Vendor, DeviceName and TestInfo unset.
        /// </summary>
        public DeviceInfoUserControl()
        {
            InitializeComponent();
        }

        public DeviceInfoUserControl( string vendor, string deviceName, List<TestInfo> testInfoList)
        {
            InitializeComponent();

            this.Vendor = vendor;
            this.DeviceName = deviceName;
            this.TestInfo = testInfoList;

            this.deviceNameLabel.Text = this.DeviceName;

            // Hidden until UpdateDeviceVersionInfo supplies versions.
            this.versionLabel.Text = string.Empty;
            this.versionLabel.Visible = false;
        }

        public string Vendor { get; private set; }
        public string DeviceName { get; private set; }

        public List<TestInfo> TestInfo { get; private set; }

        /// <summary>
        /// Protocol and interface text stay; only the three result cells of every row are reset.
        /// </summary>
        public void ClearTestResults()
        {
            List<int> subItemsToClear = new List<int>(new int[] { ConnectionColumnIndex, SpeedColumnIndex, TrafficColumnIndex });

            foreach( ListViewItem item in this.protocolInfoListView.Items)
            {
                foreach( int subItem in subItemsToClear )
                {
                    item.SubItems[subItem].ForeColor = Color.Black;
                    item.SubItems[subItem].Text = string.Empty;
                    // An empty Tag makes the MouseMove handler drop the cell's tooltip.
                    item.SubItems[subItem].Tag = string.Empty;

                    TestInfo testInfo = item.Tag as TestInfo;
                    if (testInfo != null)
                    {
                        // The row's TestInfo also goes back to a speed of "0", so its data matches
                        // the cleared cell.
                        testInfo.ConnectionSpeed = "0";
                    }
                }
            }

            this.versionLabel.Text = string.Empty;
            this.versionLabel.Visible = false;
        }

        /// <summary>
        /// Runs when the control first loads, so rows are built once from the constructor's list.
        /// </summary>
        private void DeviceInfoUserControl_Load(object sender, EventArgs e)
        {
            foreach( TestInfo tInfo in this.TestInfo)
            {
                ListViewItem lvItem = new ListViewItem(new string[] { tInfo.ProtocolFriendlyName, tInfo.Interface, "", "", ""})
                {
                    // Turning off item style lets each result cell keep the ForeColor that
                    // UpdateListView gives it.
                    Tag = tInfo,
                    UseItemStyleForSubItems = false
                };

                this.protocolInfoListView.Items.Add(lvItem);
            }

            // resize the list view - grow it vertically to accommodate all rows in the list view
            Rectangle lastItemRect = this.protocolInfoListView.Items[this.protocolInfoListView.Items.Count-1].Bounds;
            // Height becomes the last row's bottom plus one row height, e.g. bottom 90 and height
            // 17 give 107.
            this.protocolInfoListView.Size = new Size(this.protocolInfoListView.Width, lastItemRect.Bottom + lastItemRect.Height);

            // auto-size the columns in the list view
            foreach ( ColumnHeader header in this.protocolInfoListView.Columns )
            {
                header.Width = -2; // sized to the header text, which the designer pads for the results
            }
        }

        private delegate void UpdateListViewHandler(TestInfo testInfo, int subItem, string text, Color foreColor,  string tooltipText);
        /// <summary>
        /// Invoke blocks the caller until the UI thread reruns this method, where InvokeRequired is
        /// false. Every row whose TestInfo Equals the argument is updated, and with no match
        /// nothing changes; subItem is meant to be one of the column index constants.
        /// </summary>
        public void UpdateListView(TestInfo testInfo, int subItem, string text, Color foreColor, string tooltipText)
        {
            if( this.InvokeRequired )
            {
                UpdateListViewHandler handler = UpdateListView;
                this.Invoke(handler, new object[] { testInfo, subItem, text, foreColor, tooltipText });
                return;
            }

            foreach (ListViewItem item in this.protocolInfoListView.Items)
            {
                if (!(item.Tag is TestInfo tag) || !tag.Equals(testInfo)) continue;

                item.SubItems[subItem].Text = text;
                item.SubItems[subItem].ForeColor = foreColor;
                item.SubItems[subItem].Tag = tooltipText;
            }
        }

        private delegate void UpdateDeviceVersionInfoHandler(string apiVersion, string dllVersion, string firmwareVersion);
        public void UpdateDeviceVersionInfo(string apiVersion, string dllVersion, string firmwareVersion)
        {
            if( this.InvokeRequired)
            {
                UpdateDeviceVersionInfoHandler handler = UpdateDeviceVersionInfo;
                this.Invoke(handler, new object[] { apiVersion, dllVersion, firmwareVersion });
                return;
            }

            Rectangle deviceNameLabelBounds = this.deviceNameLabel.Bounds;
            // Places the label 3 pixels right of the auto-sized device name, e.g. a name label at
            // left 8 and width 102 puts it at x 113.
            this.versionLabel.SetBounds(deviceNameLabelBounds.Left + deviceNameLabelBounds.Width + 3, this.versionLabel.Bounds.Y, this.versionLabel.Bounds.Width, this.versionLabel.Bounds.Height);

            this.versionLabel.Text = $"Version {dllVersion} / Firmware {firmwareVersion}";
            this.versionLabel.Visible = true;
        }

        private void protocolInfoListView_MouseMove(object sender, MouseEventArgs e)
        {
            // The cell under the mouse shows the text UpdateListView kept on it, if any. Setting
            // it only when it changes keeps the tooltip from restarting on every move.
            string text = this.protocolInfoListView.HitTest(e.Location).SubItem?.Tag as string;
            // GetToolTip gives an empty string when none is set, so a null text (no cell or no
            // tag) counts as no tooltip.
            if (this.toolTip1.GetToolTip(this.protocolInfoListView) != (text ?? string.Empty))
            {
                this.toolTip1.SetToolTip(this.protocolInfoListView, text);
            }
        }
    }
}
