/*
 * Drives MainForm, DeviceInfoUserControl and AboutForm end to end. Each test writes INI files into
 * a fresh temp folder that WINDIR points to, and may copy the native test library in under an
 * adapter's DLL name. It then shows the form and pumps its message loop until the UI settles.
 * Private designer controls are read by reflection through Field, so renaming one of those fields
 * breaks these tests. A test run is asynchronous: WaitFor pumps messages until the start button's
 * text returns to "Start Test".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.PortableExecutable;
using System.Threading;
using System.Windows.Forms;
using DLATest;
using Xunit;

// The tests share the WINDIR environment variable and the temp folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DLATest.Tests
{
    /// <summary>
    /// Runs the forms as Program creates them, each test with its own Windows folder (WINDIR),
    /// read through the kernel32 stand-in that the README's test command preloads.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Device100 feeds the version label, for example "Version 2.0 / Firmware 1.0". Tests
        /// append protocol lines to it: CAN1=500000,5 is expected to give Yes|500k|Yes and
        /// CAN3=250000,0 to give Yes|250k|No.
        /// </summary>
        private const string Vehicle = "[Device100]\nApiVersion=3.0\nDllVersion=2.0\nFirmwareVersion=1.0\n";
        /// <summary>
        /// The GUID suffix gives each test its own folder, so files from another test or an earlier
        /// run are never seen.
        /// </summary>
        private readonly string _windir = Path.Combine(Path.GetTempPath(), "DLATest.Tests." + Guid.NewGuid());
        private readonly List<Form> _forms = new List<Form>();

        /// <summary>
        /// WINDIR is process-wide, which is why the assembly turns off parallel test runs.
        /// </summary>
        public MainFormTests()
        {
            Directory.CreateDirectory(this._windir);
            Environment.SetEnvironmentVariable("WINDIR", this._windir);
        }

        /// <summary>
        /// Forms are disposed first, then the folder is deleted recursively.
        /// </summary>
        public void Dispose()
        {
            this._forms.ForEach(form => form.Dispose());
            Directory.Delete(this._windir, true);
        }

        [Fact]
        public void MainWindowShowsAPanelPerSupportedAdapterInProgramOrder()
        {
            // The list mixes letter case and includes VNDR32, which has no panel. The expected
            // panels come out uppercased in Program's order rather than the INI's order. DLAUSB32
            // takes its name from its own ini file, NORTDA32 from a built-in name.
            this.Write("RP121032.INI", "[RP1210Support]\nAPIImplementations=nortda32,VNDR32,DLAUSB32\n");
            this.Write("DLAUSB32.ini", "[VendorInformation]\nName=DLAUSB32,USB Link\n");

            var panels = Panels(this.ShowMainForm());

            Assert.Equal(new[] { "DLAUSB32", "NORTDA32" }, panels.Select(panel => panel.Vendor));
            Assert.Equal("USB Link", Field<Label>(panels[0], "deviceNameLabel").Text);
            Assert.Equal("JPRO Trailer Diagnostic Adapter", Field<Label>(panels[1], "deviceNameLabel").Text);
            // Column 0 and column 1 of each row are joined, giving the protocol name plus the
            // interface. The width check after this makes sure no column header text is clipped.
            Assert.Equal(new[] { "CAN / J1939 Auto Ch. 1 USB", "CAN / J1939 Auto Ch. 2 USB", "CAN / J1939 Auto Ch. 3 USB", "J1708 USB" }, Rows(panels[0]).Select(row => row[0] + " " + row[1]));
            Assert.Equal(new[] { "PLC USB" }, Rows(panels[1]).Select(row => row[0] + " " + row[1]));
            var listView = Field<ListView>(panels[1], "protocolInfoListView");
            Assert.All(listView.Columns.Cast<ColumnHeader>(), column => Assert.True(column.Width >= TextRenderer.MeasureText(column.Text, listView.Font).Width, column.Text));
        }

        [Fact]
        public void WithNoSupportedAdapterTheNotInstalledLabelShowsAndStartIsDisabled()
        {
            // The only listed name is unsupported, so no panel is added.
            this.Write("RP121032.INI", "[RP1210Support]\nAPIImplementations=VNDR32\n");

            var form = this.ShowMainForm();

            Assert.Empty(Panels(form));
            Assert.True(Field<Label>(form, "noDevicesLabel").Visible);
            Assert.False(Field<Button>(form, "startButton").Enabled);
        }

        [Fact]
        public void StartTestFillsEachRowFromTheAdapterInOrder()
        {
            // Only DLAUSB32 gets a library copy, so every row of the second panel reads "Not
            // Installed".
            this.Write("RP121032.INI", "[RP1210Support]\nAPIImplementations=NORCAN32,DLAUSB32\n");
            this.Write("VEHICLE.INI", Vehicle + "CAN1=500000,5\nCAN3=250000,0\nJ1708=9600,5\n");
            this.InstallAdapter("DLAUSB32");
            var form = this.ShowMainForm();

            RunUntilDone(form);

            var panels = Panels(form);
            Assert.Equal("Version 2.0 / Firmware 1.0", Field<Label>(panels[0], "versionLabel").Text);
            // Skip(2) drops the name and interface columns. CAN2 is absent from VEHICLE.INI and
            // fails with 136. J1708 is skipped because CAN3 found a speed.
            Assert.Equal(
                new[]
                {
                    "Yes|500k|Yes",
                    "No (136) Protocol not supported by this device||--",
                    "Yes|250k|No",
                    "Skipped - CAN3 present||",
                },
                Rows(panels[0]).Select(row => string.Join("|", row.Skip(2))));
            Assert.All(Rows(panels[1]), row => Assert.Equal("Not Installed", row[2]));
            Assert.Equal("Start Test", Field<Button>(form, "startButton").Text);
        }

        [Fact]
        public void CancelTestMarksTheRowsNotYetRunCanceled()
        {
            this.Write("RP121032.INI", "[RP1210Support]\nAPIImplementations=DLAUSB32\n");
            this.Write("VEHICLE.INI", Vehicle + "CAN1=500000,0\nCAN2=500000,0\nCAN3=500000,0\nJ1708=9600,0\n");
            this.InstallAdapter("DLAUSB32");
            var form = this.ShowMainForm();
            var panel = Panels(form)[0];

            // The first click starts the run; waiting for the first row to read "Yes" makes sure
            // the run is under way before the second click cancels it.
            Field<Button>(form, "startButton").PerformClick();
            WaitFor(() => Rows(panel)[0][2] == "Yes");
            Field<Button>(form, "startButton").PerformClick();
            WaitFor(() => Field<Button>(form, "startButton").Text == "Start Test");

            // The second row's result column is still empty, which shows it never ran.
            Assert.All(Rows(panel), row => Assert.Equal("Canceled", row[4]));
            Assert.Equal(string.Empty, Rows(panel)[1][2]);
        }

        [Fact]
        public void HoveringAFailedCellShowsTheAdapterErrorText()
        {
            this.Write("RP121032.INI", "[RP1210Support]\nAPIImplementations=NORTDA32\n");
            // No protocol lines are given, so the first row fails with 136.
            this.Write("VEHICLE.INI", Vehicle);
            this.InstallAdapter("NORTDA32");
            var form = this.ShowMainForm();
            var panel = Panels(form)[0];
            var listView = Field<ListView>(panel, "protocolInfoListView");
            var toolTip = Field<ToolTip>(panel, "toolTip1");

            RunUntilDone(form);

            Assert.Equal("No (136) Protocol not supported by this device", listView.Items[0].SubItems[2].Text);
            // Hovering the result column shows the error text without the "No (136)" prefix;
            // hovering column 0 clears the tool tip.
            Hover(panel, listView.Items[0].SubItems[4].Bounds);
            Assert.Equal("Protocol not supported by this device", toolTip.GetToolTip(listView));
            Hover(panel, listView.Items[0].SubItems[0].Bounds);
            Assert.Equal(string.Empty, toolTip.GetToolTip(listView));
        }

        [Fact]
        public void AboutShowsTheVersionCopyrightAndMode()
        {
            // The expected description names the 64-bit mode the test process runs in.
            using (var about = new AboutForm())
            {
                Assert.Equal("4.1.183+g236b643107", Field<Label>(about, "versionNumberLabel").Text);
                Assert.Equal("Copyright (c) 2023 Pelroria Systems, LLC.", Field<Label>(about, "copyrightLabel").Text);
                Assert.Equal("Pelroria Adapter Connectivity Test (64-bit Mode)", Field<Label>(about, "descriptionLabel").Text);
            }
        }

        [Fact]
        public void RestartIn32BitModeStartsAFlaggedCopy()
        {
            // An empty implementation list keeps the form free of panels.
            this.Write("RP121032.INI", "[RP1210Support]\nAPIImplementations=\n");
            var form = this.ShowMainForm();
            // The button is expected to run a copy of the executable from the temp folder under
            // the same file name; the closer thread looks for that path in each process's command
            // line.
            var copy = Path.Combine(Path.GetTempPath(), Path.GetFileName(Application.ExecutablePath));
            // This is System.Reflection.PortableExecutable.CorFlags, the header flag enum.
            CorFlags flags = 0;
            var started = false;

            // The click waits for the copy to exit, so another thread finds the copy and closes it.
            var closer = new Thread(() =>
            {
                // Polls every 100 ms for at most 300 tries, about 30 seconds, and stops once the
                // copy is found. Non-numeric /proc entries are skipped by TryParse.
                for (var tries = 0; tries < 300 && !started; tries++)
                {
                    Thread.Sleep(100);
                    foreach (var process in Directory.GetDirectories("/proc"))
                    {
                        int id;
                        if (int.TryParse(Path.GetFileName(process), out id) && ReadOrEmpty(Path.Combine(process, "cmdline")).Contains(copy))
                        {
                            // The flags are read from the copy's header before the process is
                            // killed; killing it ends the wait inside the click handler.
                            using (var stream = File.OpenRead(copy))
                            {
                                flags = new PEReader(stream).PEHeaders.CorHeader.Flags;
                            }

                            started = true;
                            Process.GetProcessById(id).Kill();
                        }
                    }
                }
            });
            closer.Start();
            // PerformClick blocks this thread until the copy exits, which is why the closer runs
            // on a separate thread and is joined afterwards.
            Field<Button>(form, "btnStartAs32Bit").PerformClick();
            closer.Join();

            Assert.True(started);
            // ILOnly stays set, and both 32-bit flags are added by the CorFlags tool.
            Assert.Equal(CorFlags.ILOnly | CorFlags.Requires32Bit | CorFlags.Prefers32Bit, flags);
        }

        /// <summary>
        /// A process can exit between listing and reading; the IOException becomes an empty string
        /// so the scan goes on.
        /// </summary>
        private static string ReadOrEmpty(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled or renamed field fails here
        /// with NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Keeps only the adapter panels, in the order flowLayoutPanel1 lays them out.
        /// </summary>
        private static List<DeviceInfoUserControl> Panels(MainForm form)
        {
            return Field<FlowLayoutPanel>(form, "flowLayoutPanel1").Controls.OfType<DeviceInfoUserControl>().ToList();
        }

        /// <summary>
        /// Each row holds the text of every subitem: index 0 is the name, 1 the interface, and
        /// results start at 2.
        /// </summary>
        private static List<string[]> Rows(DeviceInfoUserControl panel)
        {
            return Field<ListView>(panel, "protocolInfoListView").Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToList();
        }

        private static void RunUntilDone(MainForm form)
        {
            Field<Button>(form, "startButton").PerformClick();
            WaitFor(() => Field<Button>(form, "startButton").Text == "Start Test");
        }

        /// <summary>
        /// The test thread owns the forms, so DoEvents must run here for the form to handle its
        /// queued updates; the wait fails after 30 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Calls the private MouseMove handler directly with the cell's centre, so a cell at (100,
        /// 20) of size 60×18 gives (130, 29). The sender argument is null.
        /// </summary>
        private static void Hover(DeviceInfoUserControl panel, System.Drawing.Rectangle cell)
        {
            var center = new MouseEventArgs(MouseButtons.None, 0, cell.X + (cell.Width / 2), cell.Y + (cell.Height / 2), 0);
            typeof(DeviceInfoUserControl).GetMethod("protocolInfoListView_MouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, center });
        }

        /// <summary>
        /// DoEvents after Show lets the form's load-time work finish before the test inspects it.
        /// </summary>
        private MainForm ShowMainForm()
        {
            var form = new MainForm();
            this._forms.Add(form);
            form.Show();
            Application.DoEvents();
            return form;
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(this._windir, name), text);
        }

        private void InstallAdapter(string id)
        {
            // The five ".." steps climb from the test output folder (framework, configuration,
            // bin, project, tests) to the repository root. The file is copied under the adapter id
            // plus ".dll" so that the adapter's library load finds it in WINDIR.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin/rp1210.so"), Path.Combine(this._windir, id + ".dll"));
        }
    }
}
