/*
 * Drives the main window's scan handling through reflection. Each test shows a fresh window, stops
 * timer1 and connects the dongle. It then scans, leaves a single advertisement of one beacon in
 * scanResults, puts the window in the SCAN state and calls timer1_Tick directly. Results are read
 * from private controls. Private field and method names are looked up as strings, so renaming them
 * breaks these tests only at run time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CT868BLEManagementTool;
using CySmart.DongleCommunicator.API;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace CT868BLEManagementTool.Tests
{
    /// <summary>
    /// The window's handling of a scanned beacon, its timer tick in the SCAN state, on the dongle stand-in with the
    /// example peers file (stubs/peers.txt). The timer is stopped: each test runs the ticks itself.
    /// </summary>
    public class WindowTests : IDisposable
    {
        private const ulong CONFIGURABLE_BEACON = 0x00A050100001, UNDISCOVERABLE_BEACON = 0x00A050400001;
        private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

        private readonly frmUPDATETOOL m_Window = new frmUPDATETOOL();

        public WindowTests()
        {
            Environment.SetEnvironmentVariable("DONGLE_PEERS_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "peers.txt"));
            // Show creates the window's controls before timer1 is stopped and the RSSI control is
            // set.
            m_Window.Show();
            Field<Timer>("timer1").Stop();
            Assert.True(BleDongle.ConnectToDongle("/dev/ttyUSB0", CyDongleInfo.CySmartDongleType.CY_PSOC4_BLE_ALPHA).IsOK);
            // A NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum
            // and Maximum, so -80 must stay within the control's range.
            Field<NumericUpDown>("numericUpDown_RssiLevel").Value = -80;
        }

        public void Dispose()
        {
            m_Window.Close();
        }

        private T Field<T>(string name)
        {
            // GetField returns null for an unknown name, which ends in a NullReferenceException
            // here rather than a clear message.
            return (T)typeof(frmUPDATETOOL).GetField(name, PRIVATE).GetValue(m_Window);
        }

        private void Tick()
        {
            typeof(frmUPDATETOOL).GetMethod("timer1_Tick", PRIVATE).Invoke(m_Window, new object[] { null, EventArgs.Empty });
            // Stops timer1 again after each handler call, so no real tick runs between test steps.
            Field<Timer>("timer1").Stop();
        }

        /// <summary>Scans, keeps one advertisement of the beacon and lets the window handle it.</summary>
        private void HandleOneAdvertisementOf(ulong address)
        {
            BleDongle.scanResults.Clear();
            Assert.True(BleDongle.StartScan(CyScanType.ACTIVE).IsOK);
            Thread.Sleep(600);
            Assert.True(BleDongle.StopScan().IsOK);
            CyScanRecord advertisement = BleDongle.scanResults.First(r => r.PeerDeviceAddress.Address == address);
            BleDongle.scanResults.Clear();
            BleDongle.scanResults.Add(advertisement);
            // SCAN with NONE as the next state makes the tick treat the one stored record as a
            // fresh scan result.
            typeof(frmUPDATETOOL).GetField("m_ProcessState", PRIVATE).SetValue(m_Window, frmUPDATETOOL.PROCESS_STATES.SCAN);
            typeof(frmUPDATETOOL).GetField("m_ProcessStateNew", PRIVATE).SetValue(m_Window, frmUPDATETOOL.PROCESS_STATES.NONE);
            Tick();
        }

        [Fact]
        public void ConfigurationWrite_ReportsAnEntryTheDeviceDoesNotTake()
        {
            // Values go in column order. Handle 0x4D00 is not among the handles that
            // ReadCustomInfo returns for this beacon in DongleTests, so writing it must end in the
            // error text.
            m_Window.dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.Rows.Add(0x4D00, "1", "Not on this device", 0x19, "2.0.1");

            HandleOneAdvertisementOf(CONFIGURABLE_BEACON);

            Assert.Equal("Writing configuration to device...ERROR", Field<Label>("label_Info").Text);
        }

        [Fact]
        public void FailedConnect_GoesBackToScanning()
        {
            HandleOneAdvertisementOf(UNDISCOVERABLE_BEACON);
            // A second tick lets the window act on the failed connect; scanning must be running
            // again afterwards.
            Tick();

            Assert.True(BleDongle.dongleConnectionInfo.Scanning);
        }
    }
}
