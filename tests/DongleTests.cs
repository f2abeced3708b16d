using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CT868BLEManagementTool;
using CySmart.DongleCommunicator.API;
using Xunit;

namespace CT868BLEManagementTool.Tests
{
    /// <summary>
    /// BleDongle as the program calls it, on the dongle stand-in with the example peers file (stubs/peers.txt).
    /// BleDongle's state is static, so these run one at a time (see FunctionsTests.cs).
    /// </summary>
    public class DongleTests
    {
        /// <summary>
        /// Peer addresses as 48-bit integers, most significant byte first: CTBEACON,
        /// 0x00A050200001, is the peers file entry "peer 00:A0:50:20:00:01" that the firmware
        /// failure test searches for.
        /// </summary>
        private const ulong CONFIGURABLE_BEACON = 0x00A050100001, CTBEACON = 0x00A050200001,
                            FAR_BEACON = 0x00A050300001, UNDISCOVERABLE_BEACON = 0x00A050400001,
                            FOREIGN_ADVERTISER = 0x5CF370000001;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and resets the
        /// process-wide variable that UpdateFirmware_FailsOnABeaconWithout redirects to a temporary
        /// file.
        /// </summary>
        public DongleTests()
        {
            Environment.SetEnvironmentVariable("DONGLE_PEERS_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "peers.txt"));
            Assert.True(BleDongle.ConnectToDongle("/dev/ttyUSB0", CyDongleInfo.CySmartDongleType.CY_PSOC4_BLE_ALPHA).IsOK);
        }

        /// <summary>
        /// Fails the test with the result's Message as the reason, so a failed connect shows why
        /// instead of a bare false.
        /// </summary>
        private static void Connect(ulong address)
        {
            var result = BleDongle.ConnectPairAndDiscover(address, null);
            Assert.True(result.IsOK, result.Message);
        }

        [Fact]
        public void StartScan_DeliversTheCompanysPeersOnly()
        {
            BleDongle.scanResults.Clear();

            Assert.True(BleDongle.StartScan(CyScanType.ACTIVE).IsOK);
            // Gives the scan time to collect advertisements before it is stopped; with a shorter
            // wait the expected peers may be missing from scanResults.
            Thread.Sleep(600);
            Assert.True(BleDongle.StopScan().IsOK);

            var addresses = BleDongle.scanResults.Select(r => r.PeerDeviceAddress.Address).ToList();
            Assert.Contains(CONFIGURABLE_BEACON, addresses);
            Assert.Contains(FAR_BEACON, addresses);
            Assert.DoesNotContain(FOREIGN_ADVERTISER, addresses);
            // First throws if CTBEACON was not seen, so this also asserts that it appears; its
            // advertisement must carry more than one data item.
            Assert.True(BleDongle.scanResults.First(r => r.PeerDeviceAddress.Address == CTBEACON).AdvertisementData.Items.Count > 1);
        }

        [Fact]
        public void ConnectPairAndDiscover_ReadsTheDeviceInformation()
        {
            Connect(CONFIGURABLE_BEACON);

            BleDongle.PeerGenericInfo info = BleDongle.peerConnectionInfo.GenericInfo;
            Assert.Equal("CT301BEACON", info.DeviceName);
            Assert.Equal("Valsavan", info.ManufacturerName);
            Assert.Equal("CT301BEACON", info.ModelNumber);
            Assert.Equal("1.0", info.HardwareRevision);
            Assert.Equal("3.4.8", info.FirmwareRevision);
            Assert.Equal("2.0.1", info.BootloaderRevision);
            Assert.True(BleDongle.DisconnectFromPeer().IsOK);
            Assert.False(BleDongle.peerConnectionInfo.Connected);
        }

        [Theory]
        [InlineData(0x00A0509999FF)]
        [InlineData(UNDISCOVERABLE_BEACON)]
        public async Task ConnectPairAndDiscover_GivesUpOnAnAddressNotInRangeOrAPeerItCannotDiscover(ulong address)
        {
            // Runs the call on the thread pool so that a call which never returns can be timed out
            // by WhenAny instead of hanging the test run.
            var attempts = Task.Run(() => BleDongle.ConnectPairAndDiscover(address, null));

            // WhenAny returns whichever task finishes first; the assert fails if the 120 second
            // delay wins. The connect task is not cancelled in that case.
            Assert.Same(attempts, await Task.WhenAny(attempts, Task.Delay(TimeSpan.FromSeconds(120))));
            Assert.True((await attempts).IsNotOK);
            Assert.False(BleDongle.peerConnectionInfo.Connected);
        }

        [Theory]
        [InlineData(0x4016, CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT16, "4660")]
        [InlineData(0x4A00, CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING, "BEACON42")]
        [InlineData(0x4C20, CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_4, "0A1B2C3D")]
        public void WriteThenReadCharacteristic_RoundTripsTheValue(ushort handle, CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES format, string value)
        {
            Connect(CONFIGURABLE_BEACON);
            // Both ref arguments start null; ReadCharacteristic fills them, and only the string
            // form is compared with what was written.
            string read = null;
            byte[] bytes = null;

            Assert.True(BleDongle.WriteCharacteristic(handle, format, value, null).IsOK);
            Assert.True(BleDongle.ReadCharacteristic(handle, format, ref read, ref bytes).IsOK);

            Assert.Equal(value, read);
            BleDongle.DisconnectFromPeer();
        }

        [Fact]
        public void ReadCustomInfo_ReadsTheSettingsTableAndSkipsAbsentEntries()
        {
            Connect(CONFIGURABLE_BEACON);
            var entries = new System.Collections.Generic.List<BleDongle.PeerCustomInfo>();

            Assert.True(BleDongle.ReadCustomInfo(ref entries, true).IsOK);

            // The exact sequence of 13 handles is compared, so both the table's order and which
            // entries are left out are fixed by this assert.
            Assert.Equal(new ushort[] { 0x4010, 0x4000, 0x4A00, 0x401E, 0x4016, 0x401C, 0x4032, 0x4C00, 0x4C10, 0x4C20, 0x4DE0, 0x4DF0, 0x40C0 },
                         entries.Select(e => e.Handle));
            Assert.Equal("HW Version", entries[0].Description);
            Assert.Equal("1.0", entries[0].Value);
            Assert.Equal("Sensor Power Mode", entries.Last().Description);
            // Every entry must report the UTF-8 string format, stored as the enum's ushort value.
            Assert.All(entries, e => Assert.Equal((ushort)CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING, e.Format));
            BleDongle.DisconnectFromPeer();
        }

        [Fact]
        public void ReadCustomInfo_RefusesAnotherModel()
        {
            // CTBEACON is a different model from CONFIGURABLE_BEACON, so ReadCustomInfo must fail
            // and leave the list it was given empty.
            Connect(CTBEACON);
            var entries = new System.Collections.Generic.List<BleDongle.PeerCustomInfo>();

            Assert.True(BleDongle.ReadCustomInfo(ref entries, true).IsNotOK);
            Assert.Empty(entries);
            BleDongle.DisconnectFromPeer();
        }

        [Fact]
        public void UpdateFirmware_ProgramsTheImageForTheBeaconsChip()
        {
            Connect(CTBEACON);
            // Precondition: the peers file starts this beacon on 3.4.0, so a passing check at 135
            // shows the update actually changed the revision.
            Assert.Equal("3.4.0", BleDongle.peerConnectionInfo.GenericInfo.FirmwareRevision);

            var result = BleDongle.UpdateFirmware(CTBEACON, null, FirmwareCTBEACON.CTBEACON_V201_latest_data, "CTBEACON", null, null, new Form());

            Assert.True(result.IsOK, result.Message);
            // Reconnects so that the revision is read from a new connection after the update.
            Connect(CTBEACON);
            Assert.Equal(FirmwareCTBEACON.CTBEACON_V201_latest_version, BleDongle.peerConnectionInfo.GenericInfo.FirmwareRevision);
            BleDongle.DisconnectFromPeer();
        }

        [Theory]
        [InlineData("bootmode ")] // it does not restart into its bootloader
        [InlineData("attr 80 ")]  // its bootloader cannot notify
        public void UpdateFirmware_FailsOnABeaconWithout(string line)
        {
            // The example file's CTBEACON, without the line.
            string peers = Path.Combine(Path.GetTempPath(), "peers-without-" + line.Split(' ')[0] + ".txt");
            // Builds a peers file holding only CTBEACON's block: lines are skipped up to its
            // "peer" header, taken up to the first empty line, and those starting with the given
            // prefix are dropped. The trailing space in each prefix matches the keyword as a whole
            // word only.
            File.WriteAllLines(peers, File.ReadAllLines(Environment.GetEnvironmentVariable("DONGLE_PEERS_FILE"))
                                          .SkipWhile(l => l != "peer 00:A0:50:20:00:01").TakeWhile(l => l != "")
                                          .Where(l => !l.StartsWith(line)));
            // Left pointing at the temporary file; the constructor of the next test sets it back.
            Environment.SetEnvironmentVariable("DONGLE_PEERS_FILE", peers);
            Connect(CTBEACON);
            // Closes the error box that UpdateFirmware shows.
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            // A Windows Forms timer ticks only while a message loop runs, which the modal error
            // box provides; without this the box would wait for a click and UpdateFirmware would
            // never return.
            closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList().ForEach(form => form.Close());
            closer.Start();

            var result = BleDongle.UpdateFirmware(CTBEACON, null, FirmwareCTBEACON.CTBEACON_V201_latest_data, "CTBEACON", null, null, new Form());

            closer.Stop();
            Assert.True(result.IsNotOK);
        }
    }
}
