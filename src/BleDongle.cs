/*
 * Drives a CySmart BLE dongle through static methods. It opens the dongle, scans and keeps
 * advertisements whose address falls in two 24-bit prefixes, then connects to, pairs with and
 * discovers a peer. It reads and writes the peer's characteristics and descriptors, and flashes
 * firmware through a packet-based bootloader. All state sits in the two static structs, which
 * every method reads and changes in place. Each asynchronous library call becomes a blocking one:
 * a handler that sets an AutoResetEvent is installed, the request is issued, and the method waits
 * with a timeout. ConnectToDongle must run first, and ConnectPairAndDiscover must succeed before
 * any characteristic access or bootloader command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CySmart.DongleCommunicator.API;
using CySmart.Common.Base;

namespace CT868BLEManagementTool
{

    public static class BleDongle
    {
        #region Constants

        /// <summary>
        /// Wait limits in milliseconds, as passed to WaitOne. DISCONNECT_TIMEOUT is also the wait
        /// for pairing, MTU exchange, discovery, reads and writes. CONNECT_RETRIES bounds the
        /// connect attempts in ConnectPairAndDiscover and also sets its progress bar step.
        /// NOTIFICATION_DISCONNECT_TIMEOUT replaces NOTIFICATION_TIMEOUT only for the bootloader
        /// exit command.
        /// </summary>
        const int
            CONNECT_TIMEOUT = 120,
            CONNECT_RETRIES = 100,
            DISCONNECT_TIMEOUT = 1000,
            SCAN_START_STOP_TIMEOUT = 10000,
            NOTIFICATION_TIMEOUT = 5000,
            NOTIFICATION_DISCONNECT_TIMEOUT = 250,
            BOOTLOADER_DELAY = 3000;

        /// <summary>
        /// ENABLE_NOTIFICATION is sent as its two little-endian bytes 01 00 to the bootloader
        /// descriptor before any bootloader command, because BootloaderCommand expects its replies
        /// as notifications.
        /// </summary>
        const UInt16
            ENABLE_NOTIFICATION = 0x0001,
            DISABLE_NOTIFICATION = 0x0000;

        /// <summary>
        /// Compared with a service's 128-bit UUID written as 32 uppercase hex digits, with the UUID
        /// byte array reversed and no dashes. Only a service matching it receives the firmware
        /// update.
        /// </summary>
        const string
            BOOTLOADER_SERVICE_UUID = "00060000F8CE11E4ABF40002A5D5C51B";

        /// <summary>
        /// Framing bytes placed first and last in every packet that ConvertPacketInfoToByteArray
        /// builds. Only the start byte is counted in the checksum.
        /// </summary>
        const byte
            BOOTLOADER_START_OF_PACKET = 0x01,
            BOOTLOADER_END_OF_PACKET = 0x17;

        /// <summary>
        /// The MTU that SetGattMtuSizeInPeer asks for. The peer's negotiated answer, not this
        /// number, decides between plain and long writes.
        /// </summary>
        const UInt16
            BOOTLOADER_REQUISTED_GAT_MTU_SIZE = 512;

        /// <summary>
        /// Splits the identity record found in the flash data. ReadFirmwareInfo and UpdateFirmware
        /// read fields 1 to 5 of the result.
        /// </summary>
        const char
            FLASH_RECORD_ID_SEPERATOR = ';';

        /// <summary>
        /// A decoded data record counts as the identity record only when its text contains both
        /// markers.
        /// </summary>
        const string
            FLASH_RECORD_ID_START = "<START>",
            FLASH_RECORD_ID_END = "<END>";

        /// <summary>
        /// Model and device-name strings. The shown code compares only DEVICE_NAME_CTBEACON,
        /// DEVICE_NAME_INBEACON and DEVICE_NAME_CTDOS, against the caller's device name, the
        /// firmware file's model field and the model number read from the peer.
        /// </summary>
        public const string
            DEVICE_NAME_CTBLE = "CTBLE",
            DEVICE_NAME_LXBLE = "LXBLE",
            DEVICE_NAME_CT868BLE = "CT868BLE",
            DEVICE_NAME_CT868OEM = "CT868OEM",
            DEVICE_NAME_CT868KFB = "CT868KFB",
            DEVICE_NAME_CT868G1 = "CT868G1",
            DEVICE_NAME_CT868G2 = "CT868G2",
            DEVICE_NAME_CT868CL1 = "CT868CL1",
            DEVICE_NAME_CT868CL2 = "CT868CL2",
            DEVICE_NAME_SE868CL1 = "SE868CL1",
            DEVICE_NAME_SE868G2 = "SE868G2",
            DEVICE_NAME_IN868BLE = "IN868BLE",
            DEVICE_NAME_IN868KFB = "IN868KFB",
            DEVICE_NAME_INREC868 = "INREC868",
            DEVICE_NAME_CTBEACON = "CTBEACON",
            DEVICE_NAME_INBEACON = "INBEACON",
            DEVICE_NAME_CTDOS = "CTDOS000";

        const string
            DEVICE_NAME_CTDOSSTD = "CTDOSSTD",
            DEVICE_NAME_CTDOSPLS = "CTDOSPLS",
            DEVICE_NAME_CTDOSDUO = "CTDOSDUO",
            DEVICE_NAME_CTRECSTD = "CTRECSTD",
            DEVICE_NAME_CTREPSTD = "CTREPSTD",
            DEVICE_NAME_CTDRCTRL = "CTDRCTRL",
            DEVICE_NAME_CTRECWRP = "CTRECWRP",
            DEVICE_NAME_INDRCTRL = "INDRCTRL";

        public const string
            DEVICE_NAME_CT000000 = "CT000000";

        /// <summary>
        /// An advertiser is kept only if the top 24 bits of its 48-bit address, isolated by
        /// VALSAVAN_ID_MASK, equal VALSAVAN_ID1 or VALSAVAN_ID2.
        /// </summary>
        const ulong
            VALSAVAN_ID_MASK = 0xFFFFFF000000,
            VALSAVAN_ID1 = 0x00A050000000,
            VALSAVAN_ID2 = 0x0025B9000000;

        #endregion

        #region Runtime Fields

        /// <summary>
        /// Shared state of the current peer link. It is a struct held in a static field, so methods
        /// change it through the field; a copy in a local would not update what other methods see.
        /// ConnectToDongle replaces it with a default value, which clears flags, handles and read
        /// info.
        /// </summary>
        static public PeerConnectionInfo peerConnectionInfo;
        /// <summary>
        /// Shared state of the open dongle. Its Scanning flag gates every peer operation in this
        /// class.
        /// </summary>
        static public DongleConnectionInfo dongleConnectionInfo;

        /// <summary>
        /// ConnectPairAndDiscover checks this between steps; once it is set, no further connect
        /// retries or setup steps run and the link is torn down. Each ConnectPairAndDiscover call
        /// clears it at the start, so it must be set while that call is running.
        /// </summary>
        static public bool QuitNowFlag = false;
        /// <summary>
        /// True for the whole duration of ConnectPairAndDiscover, and cleared on both its normal
        /// and its exception path.
        /// </summary>
        static public bool WaitingOnConnection = false;

        /// <summary>
        /// Filled by the scan handler, and nothing in this class clears it. StartScan disables
        /// duplicate filtering, so the same device can be added many times.
        /// </summary>
        static public List<CyScanRecord> scanResults = new List<CyScanRecord>();

        #endregion

        #region Structures and classes

        /// <summary>
        /// Dongle-level state. ConnectToDongle creates the two callback objects, which are kept for
        /// the communicator's lifetime; each operation swaps its own handler delegate onto them.
        /// </summary>
        public struct DongleConnectionInfo
        {
            public string Port;
            public CyDongleInfo.CySmartDongleType Type;
            /// <summary>
            /// True between a confirmed scan start and a confirmed stop. While it is true, the
            /// connect, disconnect, pair, discover, read and write methods skip their work and
            /// return OK.
            /// </summary>
            public bool Scanning;
            /// <summary>
            /// Null until ConnectToDongle succeeds. StartScan and StopScan do nothing while it is
            /// null.
            /// </summary>
            public ICySmartDongleCommunicator dongleCommunicator;
            public CyDongleInfo dongleInfo;
            public BleMgrCallback bleManagerCb;
            public BleScanCallback bleScannerCb;
        }

        /// <summary>
        /// Peer-level state. Connected, Paired and Disconnected form the link state the methods
        /// test before acting. ConnectToPeer creates the callback objects fresh, and each operation
        /// installs its one-shot handler on them.
        /// </summary>
        public struct PeerConnectionInfo
        {
            public bool Connected;
            /// <summary>
            /// Set only after a confirmed pairing. Every discovery, read and write method requires
            /// it.
            /// </summary>
            public bool Paired;
            /// <summary>
            /// Raised asynchronously by the disconnection handler that ConnectToPeer installs.
            /// BootloaderCommand reads it to tell a dropped link from a missing notification.
            /// </summary>
            public bool Disconnected;
            /// <summary>
            /// Negotiated MTU from SetGattMtuSizeInPeer; a write whose payload is longer uses the
            /// long-write procedure. It stays 0 if the exchange never completed, and then every
            /// non-empty write goes long.
            /// </summary>
            public ushort GattMtuSize;
            /// <summary>
            /// Filled by ReadGenericInfo and used by the model and revision lookups further down.
            /// </summary>
            public PeerGenericInfo GenericInfo;
            public List<PeerCustomInfo> CustomInfo;
            public ICyBleDevice DeviceHandle;
            public CyBleBdAddress DeviceAddress;
            /// <summary>
            /// Set by DiscoverPrimaryServices. ReadGenericInfo, the two custom discovery methods
            /// and UpdateFirmware iterate it, so it must be non-null when they run.
            /// </summary>
            public List<CyGattService> PrimaryServices;
            public List<CyGattDescriptor> CustomDescriptorsInfo;
            public List<CyGattCharacteristic> CustomCharacteristicsInfo;
            public BleDeviceCallback DeviceCallback;
            public BleGattClientCallback GattClientCallback;
            public BleDiscoverPrimaryServicesCallback DiscoverPrimaryServicesCallback;
            public BleDiscoverCharacteristicsCallback DiscoverCharacteristicsCallback;
            public BleDiscoverDescriptorCallback DiscoverDescriptorCallback;
        }

        /// <summary>
        /// Identity fields that ReadFirmwareInfo pulls from a firmware image. Each stays null when
        /// no identity record is found.
        /// </summary>
        public struct FirmwareInfo
        {
            public string
                Manufacturer,
                Model,
                HardwareRevision,
                FirmwareRevision,
                BootloaderRevision;
        }

        /// <summary>
        /// Values read from the peer by ReadGenericInfo. FirmwareRevision holds the Device
        /// Information software revision string, and BootloaderRevision holds its firmware revision
        /// string; the handle lookups below select rows by ModelNumber and BootloaderRevision.
        /// </summary>
        public struct PeerGenericInfo
        {
            /// <summary>
            /// Handle range of the Device Information service, stored only after all its reads
            /// succeed.
            /// </summary>
            public ushort
                StartHandle,
                EndHandle;
            public string
                DeviceName,
                ManufacturerName,
                ModelNumber,
                HardwareRevision,
                FirmwareRevision,
                BootloaderRevision;
        }

        /// <summary>
        /// One row of custom data that ReadCustomInfo builds from the device table: the value
        /// handle, its presentation format code, and the description and value read as text.
        /// </summary>
        public struct PeerCustomInfo
        {
            public ushort
                Handle,
                Format;
            public string Description;
            public string Value;
            public bool Visible;
        }

        /// <summary>
        /// Parsed from the first line of a flash file: four silicon ID bytes stored in reverse
        /// order of the hex text, then the silicon revision and checksum type. UpdateFirmware
        /// compares the ID and revision with the bootloader's enter response.
        /// </summary>
        public class FlashHeader
        {
            public byte[] SiliconId = new byte[4];
            public byte SiliconRevision;
            public byte ChecksumType;
        }

        /// <summary>
        /// One ':' line of a flash file. RowNumber and Length keep their two bytes in file order,
        /// high byte first, and Checksum is the record's trailing byte.
        /// </summary>
        public class FlashDataRecord
        {
            public byte ArrayId, Checksum;
            public byte[] RowNumber = new byte[2], Length = new byte[2], Data;
        }

        /// <summary>
        /// A parsed flash file: its header, its data records in file order, and the identity fields
        /// taken from the record that carries the start and end markers.
        /// </summary>
        public class FlashFile
        {
            public string Manufacturer, Model, HardwareRevision, FirmwareRevision, BootloaderRevision;
            public FlashHeader Header = new FlashHeader();
            public List<FlashDataRecord> Data = new List<FlashDataRecord>();
        }

        /// <summary>
        /// A bootloader packet: start byte, command/result byte, 16-bit length, data, 16-bit
        /// checksum, end byte.
        /// </summary>
        public class BootloaderPacketInfo
        {
            public byte StartOfPackage = BOOTLOADER_START_OF_PACKET, EndOfPacket = BOOTLOADER_END_OF_PACKET;
            /// <summary>
            /// Holds the command code when sending and the result code when parsed from a
            /// notification.
            /// </summary>
            public CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS CommandResult;
            /// <summary>
            /// Count of data bytes, sent little-endian. ConvertPacketInfoToByteArray writes all of
            /// Data whenever this is above 0.
            /// </summary>
            public ushort DataLength;
            public byte[] Data;
            /// <summary>
            /// Computed by BootLoaderCalculateChecksum and sent low byte first.
            /// </summary>
            public ushort Checksum;
        }

        #endregion

        #region AOTA Methods

        /// <summary>
        /// Opens a communicator for the given port and dongle type, first closing any one already
        /// open. On success it resets the dongle and peer state, creates new manager and scan
        /// callbacks, installs the scan result handler and registers the manager callback. The
        /// returned error is the result of that registration. Other methods call it to recover the
        /// dongle after closing the communicator themselves.
        /// </summary>
        public static CyApiErr ConnectToDongle(String donglePort, CyDongleInfo.CySmartDongleType dongleType)
        {
            //Clean up
            if (dongleConnectionInfo.dongleCommunicator != null)
            {
                // The old communicator is closed and dropped before a new one is requested, so
                // only one is held at a time.
                CySmartDongleMgr.GetInstance().CloseCommunicator(dongleConnectionInfo.dongleCommunicator);
                dongleConnectionInfo.dongleCommunicator = null;
            }

            //Connect to new dongle
            dongleConnectionInfo.dongleInfo = new CyDongleInfo(donglePort, dongleType);
            CyApiErr result = CySmartDongleMgr.GetInstance().TryGetCySmartDongleCommunicator(dongleConnectionInfo.dongleInfo, out dongleConnectionInfo.dongleCommunicator);
            if (result.IsOK)
            {
                dongleConnectionInfo.Port = donglePort;
                dongleConnectionInfo.Type = dongleType;
                dongleConnectionInfo.Scanning = false;
                dongleConnectionInfo.bleManagerCb = new BleMgrCallback();
                dongleConnectionInfo.bleScannerCb = new BleScanCallback();
                // Replacing the peer struct drops any earlier connection flags, handles and read
                // info, so callers must reconnect and rediscover after this.
                peerConnectionInfo = new PeerConnectionInfo();
                // Must follow the creation of bleScannerCb above, because the handler is installed
                // on that object.
                SetupScanResultHandler();
                result = dongleConnectionInfo.dongleCommunicator.BleMgr.RegisterBleMgrCallback(dongleConnectionInfo.bleManagerCb);
            }
            return result;
        }

        /// <summary>
        /// Installs the scan result delegate on the current scan callback. Each record from an
        /// allowed address prefix with one of the five listed advertisement types is appended to
        /// scanResults, and other types are dropped. A null result batch is ignored.
        /// </summary>
        public static void SetupScanResultHandler()
        {
            dongleConnectionInfo.bleScannerCb.ScanResultHandler = (result) =>
            {
                if (result != null)
                {
                    foreach (CyScanRecord record in result.ScanRecords)
                    {
                        // Both prefixes are tested with the same mask. An address whose upper
                        // three bytes equal those of either constant passes, whatever its lower
                        // three bytes are.
                        if (((record.PeerDeviceAddress.Address & VALSAVAN_ID_MASK) == VALSAVAN_ID1) ||
                            ((record.PeerDeviceAddress.Address & VALSAVAN_ID_MASK) == VALSAVAN_ID2))
                        {
                            switch (record.AdvertisementType)
                            {
                                case CyBleAdvEventType.CY_BLE_ADV_IND:
                                    scanResults.Add(record); break;
                                case CyBleAdvEventType.CY_BLE_ADV_DIRECT_IND:
                                    scanResults.Add(record); break;
                                case CyBleAdvEventType.CY_BLE_ADV_SCAN_IND:
                                    scanResults.Add(record); break;
                                case CyBleAdvEventType.CY_BLE_ADV_NONCONN_IND:
                                    scanResults.Add(record); break;
                                case CyBleAdvEventType.CY_BLE_ADV_SCAN_RSP:
                                    scanResults.Add(record); break;
                                default: break;
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Starts a scan and blocks until the scan status callback confirms it, then sets Scanning.
        /// Returns OK without doing anything when no dongle is open or a scan is already marked
        /// running.
        /// </summary>
        public static CyApiErr StartScan(CyScanType scanType)
        {
            var result = CyApiErr.OK;
            if (dongleConnectionInfo.dongleCommunicator != null && dongleConnectionInfo.Scanning == false)
            {
                var waitHandle = new AutoResetEvent(false);

                // The handler is replaced on each call so that it reports into this call's result
                // and event. Any status other than ongoing becomes an error.
                dongleConnectionInfo.bleScannerCb.ScanStatusChangedHandler = (status) =>
                {
                    if (status != CyScanStatus.CY_SCAN_ON_GOING)
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToStartTheScan + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                CyBleScanSettings scanSettings;
                // Active and passive scans differ only in scan type and the two timing values.
                // Both use a public address, no white list, general discovery and no duplicate
                // filtering.
                if (scanType == CyScanType.ACTIVE)
                {
                    scanSettings = new CyBleScanSettings(CyScanType.ACTIVE, 0x000A, 0x000A, CyInitiatorAddrType.DEVICE_PUBLIC,
                            CyScanInitiatorFilterPolicy.WHITE_LIST_NOT_IN_USE, CyDiscoveryType.GENERAL, 0x0000,
                            CyScanDuplicateFilterPolicy.DEVICE_DUPLICATE_FILTERING_DISABLED);
                }
                else
                {
                    scanSettings = new CyBleScanSettings(CyScanType.PASSIVE, 0x0010, 0x0010, CyInitiatorAddrType.DEVICE_PUBLIC,
                            CyScanInitiatorFilterPolicy.WHITE_LIST_NOT_IN_USE, CyDiscoveryType.GENERAL, 0x0000,
                            CyScanDuplicateFilterPolicy.DEVICE_DUPLICATE_FILTERING_DISABLED);
                }

                result = dongleConnectionInfo.dongleCommunicator.BleMgr.StartScan(scanSettings, dongleConnectionInfo.bleScannerCb);
                if (result.IsOK)
                {
                    // If no status arrives within 10 s, the dongle is closed and reopened, which
                    // through ConnectToDongle also clears Scanning and all peer state.
                    if (waitHandle.WaitOne(SCAN_START_STOP_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                        CySmartDongleMgr.GetInstance().CloseCommunicator(dongleConnectionInfo.dongleCommunicator);
                        ConnectToDongle(dongleConnectionInfo.Port, dongleConnectionInfo.Type);
                    }
                    // Scanning follows the final result, so a failed or timed-out start leaves it
                    // false.
                    dongleConnectionInfo.Scanning = result.IsOK;
                }
            }
            return result;
        }

        /// <summary>
        /// Stops a running scan and waits up to 10 s for the stop status. Returns OK without doing
        /// anything when no dongle is open or no scan is marked running.
        /// </summary>
        public static CyApiErr StopScan()
        {
            var result = CyApiErr.OK;
            if (dongleConnectionInfo.dongleCommunicator != null && dongleConnectionInfo.Scanning == true)
            {
                var waitHandle = new AutoResetEvent(false);

                dongleConnectionInfo.bleScannerCb.ScanStatusChangedHandler = (status) =>
                {
                    if (status != CyScanStatus.CY_SCAN_STOP)
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToStopTheScan + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                result = dongleConnectionInfo.dongleCommunicator.BleMgr.StopScan();
                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(SCAN_START_STOP_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                    // Scanning stays true when the stop failed or timed out, so a later StopScan
                    // can try again.
                    dongleConnectionInfo.Scanning = result.IsNotOK;
                }
            }
            return result;
        }

        /// <summary>
        /// Connects to the peer, then pairs, negotiates the MTU, discovers services, custom
        /// characteristics and descriptors, and reads the generic info. The steps run in that order
        /// because each later step relies on state the earlier ones fill in. A failed step after
        /// connect costs an attempt and resets the dongle. On final failure or a quit request the
        /// peer is disconnected and the dongle reopened. Any exception yields a generic connect
        /// error after a best-effort reset. The optional progress bar counts down attempts.
        /// </summary>
        public static CyApiErr ConnectPairAndDiscover(ulong deviceAddress, ToolStripProgressBar pBar)
        {
            var result = CyApiErr.OK;
            try
            {
                int connect_retries = CONNECT_RETRIES;
                if (pBar != null)
                {
                    // The bar starts full and loses Maximum / CONNECT_RETRIES per failed connect.
                    // With a Maximum of 100 that is 1 per attempt, so it reaches 0 after 100
                    // failures.
                    pBar.Value = pBar.Maximum;
                }
                QuitNowFlag = false;
                WaitingOnConnection = true;
                do
                {
                    result = CyApiErr.OK;
                    if (result.IsOK)
                    {
                        result = ConnectToPeer(deviceAddress);
                    }
                    // Only the connect step is retried. A failure after the connection succeeds
                    // resets the dongle, uses up an attempt and falls through to the loop
                    // condition, which retries from connect while attempts remain.
                    if ((result.IsOK == false) && (connect_retries > 0))
                    {
                        connect_retries--;
                        try
                        {
                            if (pBar != null)
                            {
                                // Setting Value below Minimum throws in WinForms, and the catch
                                // below then sets the bar to 0.
                                pBar.Value -= (pBar.Maximum / CONNECT_RETRIES);
                            }
                            // Runs pending UI messages between attempts, so an event handler that
                            // sets QuitNowFlag can take effect before the check below.
                            Application.DoEvents();
                        }
                        catch (Exception)
                        {
                            if (pBar != null)
                            {
                                pBar.Value = 0;
                            }
                        }
                        if (QuitNowFlag)
                        {
                            // Zero attempts left ends the loop after this pass, and the failed
                            // result then triggers the cleanup after the loop.
                            connect_retries = 0;
                        }
                    }
                    else if (result.IsOK)
                    {
                        // Each step runs only while every step before it succeeded and no quit was
                        // requested. The first failure leaves result holding that step's error.
                        if ((result.IsOK) && (!QuitNowFlag))
                        {
                            result = PairWithPeer();
                        }
                        if ((result.IsOK) && (!QuitNowFlag))
                        {
                            result = SetGattMtuSizeInPeer();
                        }
                        if ((result.IsOK) && (!QuitNowFlag))
                        {
                            result = DiscoverPrimaryServices();
                        }
                        if ((result.IsOK) && (!QuitNowFlag))
                        {
                            result = DiscoverCustomCharacteristics();
                        }
                        if ((result.IsOK) && (!QuitNowFlag))
                        {
                            result = DiscoverCustomDescriptors();
                        }
                        if ((result.IsOK) && (!QuitNowFlag))
                        {
                            result = ReadGenericInfo();
                        }

                        // Reached on a step failure or a quit request. The peer and dongle are
                        // reset so the next attempt starts from a fresh communicator with no link
                        // state.
                        if (!result.IsOK || QuitNowFlag)
                        {
                            connect_retries--;
                            DisconnectFromPeer();
                            CySmartDongleMgr.GetInstance().CloseCommunicator(dongleConnectionInfo.dongleCommunicator);
                            ConnectToDongle(dongleConnectionInfo.Port, dongleConnectionInfo.Type);
                        }
                    }
                }
                while ((result.IsOK == false) && (connect_retries > 0));
                // Final cleanup after the attempts run out or a quit was requested. It leaves the
                // dongle reopened and the peer struct cleared.
                if (!result.IsOK || QuitNowFlag)
                {
                    DisconnectFromPeer();
                    CySmartDongleMgr.GetInstance().CloseCommunicator(dongleConnectionInfo.dongleCommunicator);
                    ConnectToDongle(dongleConnectionInfo.Port, dongleConnectionInfo.Type);
                }
                if (pBar != null)
                {
                    pBar.Value = 0;
                }
            }
            catch (Exception)
            {
                try
                {
                    DisconnectFromPeer();
                }
                catch { }
                // The disconnect and the reopen are each wrapped so their own exceptions are
                // swallowed; the close between them is not.
                CySmartDongleMgr.GetInstance().CloseCommunicator(dongleConnectionInfo.dongleCommunicator);
                try
                {
                    ConnectToDongle(dongleConnectionInfo.Port, dongleConnectionInfo.Type);
                }
                catch { }
                result = new CyApiErr(Properties.Resources.error_FailedToConnectToThePeerDevice);
            }
            // Reached on both the normal path and the exception path.
            WaitingOnConnection = false;
            return result;
        }

        /// <summary>
        /// Connects the dongle to the peer's public address and waits up to CONNECT_TIMEOUT (120
        /// ms) for the connection callback. On success it records the device handle, resets pairing
        /// and discovery state, and registers fresh device and GATT client callbacks. The later
        /// pair, MTU, discovery, read and write methods install their handlers on those callbacks.
        /// Does nothing and returns OK when already connected or while scanning.
        /// </summary>
        private static CyApiErr ConnectToPeer(ulong deviceAddress)
        {
            var result = CyApiErr.OK;
            ICyBleDevice connectedDevice = null;
            if (peerConnectionInfo.Connected == false && dongleConnectionInfo.Scanning == false)
            {
                var waitHandle = new AutoResetEvent(false);

                dongleConnectionInfo.bleManagerCb.ConnectionHandler = (connResult, status) =>
                {
                    if (status == CyStatus.CY_OK)
                    {
                        connectedDevice = connResult.Device;
                    }
                    else
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToConnectToThePeerDevice + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };

                // Stays installed after this method returns, so a later link loss raises
                // Disconnected for BootloaderCommand. DisconnectFromPeer replaces it with its own
                // handler.
                dongleConnectionInfo.bleManagerCb.DisconnectionHandler = (currentDeviceAddress, status) =>
                {
                    if (status == CyStatus.CY_OK)
                    {
                        peerConnectionInfo.Disconnected = true;
                    }
                };

                peerConnectionInfo.DeviceAddress = new CyBleBdAddress(deviceAddress, CyBleBdAddressType.DEVICE_PUBLIC);
                var connectionSettings = new CyBleConnectionSettings(0x0006, 0x0006, 0x0000, 0x0000,
                    CyConnectionInitiatorFilterPolicy.WHITE_LIST_NOT_IN_USE, CyInitiatorAddrType.DEVICE_PUBLIC,
                    0x0000, 0x0A, 0x10, 0x10);
                result = dongleConnectionInfo.dongleCommunicator.BleMgr.Connect(new CyConnectInfo(peerConnectionInfo.DeviceAddress, connectionSettings));
                if (result.IsOK)
                {
                    // On timeout the pending connection is cancelled and the cancel confirmation
                    // is awaited for at most another 120 ms. The timeout error is returned either
                    // way.
                    if (waitHandle.WaitOne(CONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                        var cancelHandle = new AutoResetEvent(false);
                        dongleConnectionInfo.bleManagerCb.CancelConnectionHandler = (status) =>
                        {
                            cancelHandle.Set();
                        };
                        dongleConnectionInfo.dongleCommunicator.BleMgr.CancelConnection(peerConnectionInfo.DeviceAddress);
                        cancelHandle.WaitOne(CONNECT_TIMEOUT);
                    }
                    if (result.IsOK)
                    {
                        peerConnectionInfo.DeviceHandle = connectedDevice;
                        peerConnectionInfo.Connected = true;
                        peerConnectionInfo.Disconnected = false;
                        peerConnectionInfo.Paired = false;
                        peerConnectionInfo.PrimaryServices = null;
                        peerConnectionInfo.CustomDescriptorsInfo = null;
                        peerConnectionInfo.CustomCharacteristicsInfo = null;
                        peerConnectionInfo.DiscoverPrimaryServicesCallback = new BleDiscoverPrimaryServicesCallback();
                        peerConnectionInfo.DiscoverCharacteristicsCallback = new BleDiscoverCharacteristicsCallback();
                        peerConnectionInfo.DiscoverDescriptorCallback = new BleDiscoverDescriptorCallback();
                        peerConnectionInfo.DeviceCallback = new BleDeviceCallback();
                        // Registration must follow storing the handle. PairWithPeer sets its
                        // handler on DeviceCallback, and the GATT methods set theirs on
                        // GattClientCallback.
                        peerConnectionInfo.DeviceHandle.RegisterCallback(peerConnectionInfo.DeviceCallback);
                        peerConnectionInfo.GattClientCallback = new BleGattClientCallback();
                        peerConnectionInfo.DeviceHandle.GattClient.RegisterCallback(peerConnectionInfo.GattClientCallback);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the dongle to drop the link and waits up to 1 s for the disconnection callback.
        /// Whatever the outcome, the local flags and device handle are cleared, so the struct reads
        /// as disconnected even after a failed or timed-out request. Services and discovery results
        /// are left in place. Returns OK without action when not connected or while scanning.
        /// </summary>
        public static CyApiErr DisconnectFromPeer()
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Connected == true && dongleConnectionInfo.Scanning == false)
            {
                var waitHandle = new AutoResetEvent(false);

                // Overwrites the handler that ConnectToPeer installed, so link loss no longer
                // raises Disconnected until the next ConnectToPeer.
                dongleConnectionInfo.bleManagerCb.DisconnectionHandler = (deviceAddress, status) =>
                {
                    if (status != CyStatus.CY_OK)
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToDisconnectFromThePeerDevice + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                result = dongleConnectionInfo.dongleCommunicator.BleMgr.Disconnect(peerConnectionInfo.DeviceHandle);
                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                }

                peerConnectionInfo.Connected = false;
                peerConnectionInfo.Disconnected = false;
                peerConnectionInfo.Paired = false;
                peerConnectionInfo.DeviceHandle = null;
            }
            return result;
        }

        /// <summary>
        /// Pairs without bonding and waits up to 1 s for the pairing callback. The OOB security
        /// level is tried first; the no-MITM level is requested instead only if the Pair call
        /// itself is refused. A callback failure or timeout clears the local link and discovery
        /// state.
        /// </summary>
        private static CyApiErr PairWithPeer()
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == false && dongleConnectionInfo.Scanning == false)
            {
                var waitHandle = new AutoResetEvent(false);

                peerConnectionInfo.DeviceCallback.PairingHandler = (status) =>
                {
                    if (status != CyStatus.CY_OK)
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                result = peerConnectionInfo.DeviceHandle.Pair(new CyPairSettings(CySecurityLevel.CY_BLE_GAP_SEC_ENC_ONLY_MIN18_WITH_OOB, false, 0x10, CyPairingProperties.CY_BLE_GAP_NO_BONDING));
                if(result.IsNotOK)
                {
                    result = peerConnectionInfo.DeviceHandle.Pair(new CyPairSettings(CySecurityLevel.CY_BLE_GAP_SEC_ENC_ONLY_MIN18_NO_MITM, false, 0x10, CyPairingProperties.CY_BLE_GAP_NO_BONDING));
                }
                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }

                    if (result.IsOK)
                    {
                        peerConnectionInfo.Paired = true;
                    }
                    else
                    {
                        peerConnectionInfo.DeviceHandle = null;
                        peerConnectionInfo.Connected = false;
                        peerConnectionInfo.Disconnected = false;
                        peerConnectionInfo.Paired = false;
                        peerConnectionInfo.PrimaryServices = null;
                        peerConnectionInfo.CustomDescriptorsInfo = null;
                        peerConnectionInfo.CustomCharacteristicsInfo = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Discovers all primary services and stores the list in PrimaryServices once the callback
        /// reports success within 1 s. Requires Paired; otherwise it returns OK and leaves
        /// PrimaryServices as it was.
        /// </summary>
        private static CyApiErr DiscoverPrimaryServices()
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                List<CyGattService> discoveredServices = null;
                var waitHandle = new AutoResetEvent(false);

                peerConnectionInfo.DiscoverPrimaryServicesCallback.DiscoveredPrimaryServicesHandler = (services, status) =>
                {
                    if (status == CyStatus.CY_OK)
                    {
                        discoveredServices = services;
                    }
                    else
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                result = peerConnectionInfo.DeviceHandle.GattClient.DiscoverPrimaryServices(peerConnectionInfo.DiscoverPrimaryServicesCallback);
                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                    if (result.IsOK)
                    {
                        peerConnectionInfo.PrimaryServices = discoveredServices;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the handle range of a primary service with a 128-bit UUID and at least 10
        /// characteristics, and discovers all characteristics in it. When several services qualify,
        /// the last one in list order is used. When none qualifies, nothing is requested, OK is
        /// returned and CustomCharacteristicsInfo stays null. Requires Paired and a non-null
        /// PrimaryServices.
        /// </summary>
        private static CyApiErr DiscoverCustomCharacteristics()
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                List<CyGattCharacteristic> discoveredCharacteristics = null;
                var waitHandle = new AutoResetEvent(false);

                ushort startHandle = 0;
                ushort endHandle = 0;
                foreach (var service in peerConnectionInfo.PrimaryServices)
                {
                    if (service.UUID.IsUUID16Valid == false)
                    {
                        if (service.Characteristics.Count >= 10)
                        {
                            startHandle = service.StartHandle;
                            endHandle = service.EndHandle;
                        }
                    }
                }

                // A zero start or end handle means no service qualified.
                if (startHandle != 0 && endHandle != 0)
                {
                    peerConnectionInfo.DiscoverCharacteristicsCallback.DiscoveredAllCharacteristicsHandler = (characteristics, status) =>
                    {
                        if (status == CyStatus.CY_OK)
                        {
                            discoveredCharacteristics = characteristics.Characteristics;
                        }
                        else
                        {
                            result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                        }
                        waitHandle.Set();
                    };
                    result = peerConnectionInfo.DeviceHandle.GattClient.DiscoverCharacteristics(new CyDiscoverCharacteristicsInfo(startHandle, endHandle), peerConnectionInfo.DiscoverCharacteristicsCallback);
                    if (result.IsOK)
                    {
                        if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                        {
                            result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                        }
                        if (result.IsOK)
                        {
                            peerConnectionInfo.CustomCharacteristicsInfo = discoveredCharacteristics;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same service selection as DiscoverCustomCharacteristics, then discovers the
        /// descriptors in that handle range and stores them in CustomDescriptorsInfo. With no
        /// qualifying service it returns OK and stores nothing.
        /// </summary>
        private static CyApiErr DiscoverCustomDescriptors()
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                List<CyGattDescriptor> discoveredDescriptors = null;
                var waitHandle = new AutoResetEvent(false);

                ushort startHandle = 0;
                ushort endHandle = 0;
                foreach (var service in peerConnectionInfo.PrimaryServices)
                {
                    if (service.UUID.IsUUID16Valid == false)
                    {
                        if (service.Characteristics.Count >= 10)
                        {
                            startHandle = service.StartHandle;
                            endHandle = service.EndHandle;
                        }
                    }
                }

                if (startHandle != 0 && endHandle != 0)
                {
                    peerConnectionInfo.DiscoverDescriptorCallback.DiscoveredDescriptorHandler = (descriptorsResult, status) =>
                    {
                        if (status == CyStatus.CY_OK)
                        {
                            discoveredDescriptors = descriptorsResult.Descriptors;
                        }
                        else
                        {
                            result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                        }
                        waitHandle.Set();
                    };
                    result = peerConnectionInfo.DeviceHandle.GattClient.DiscoverDescriptors(new CyDiscoverDescriptorsInfo(startHandle, endHandle), peerConnectionInfo.DiscoverDescriptorCallback);
                    if (result.IsOK)
                    {
                        if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                        {
                            result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                        }
                        if (result.IsOK)
                        {
                            peerConnectionInfo.CustomDescriptorsInfo = discoveredDescriptors;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Requests a 512-byte MTU and waits up to 1 s; the callback writes the negotiated value
        /// straight into GattMtuSize. ConnectPairAndDiscover runs it before discovery, so
        /// GattMtuSize is set before any write chooses between plain and long writes.
        /// </summary>
        private static CyApiErr SetGattMtuSizeInPeer()
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                var waitHandle = new AutoResetEvent(false);

                peerConnectionInfo.GattClientCallback.GattMtuExchangedHandler = (exchangeMtuResult, status) =>
                {
                    if (status == CyStatus.CY_OK)
                    {
                        peerConnectionInfo.GattMtuSize = exchangeMtuResult.NegotiatedGattMtu;
                    }
                    else
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                result = peerConnectionInfo.DeviceHandle.GattClient.ExchangeMtu(new CyGattExchangeMtuInfo(BOOTLOADER_REQUISTED_GAT_MTU_SIZE));
                // The && short-circuits, so the wait happens only when the request was accepted.
                if ((result.IsOK) && (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false))
                {
                    result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads every characteristic of the given 16-bit UUID type within a handle range and joins
        /// the bytes of all returned records into text. Each non-zero byte becomes one char and NUL
        /// bytes are dropped, so bytes 41 00 42 give "AB". On success value is always overwritten,
        /// with null when no non-zero byte came back. On failure it is left unchanged.
        /// </summary>
        public static CyApiErr ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS uuid, ushort startHandle, ushort endHandle, ref string value)
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                string readText = null;
                var waitHandle = new AutoResetEvent(false);
                peerConnectionInfo.GattClientCallback.CharacteristicReadByUUIDHandler = (readResult, status) =>
                {
                    if (status == CyStatus.CY_OK)
                    {
                        foreach (var record in readResult.Records)
                        {
                            foreach (var item in record.Value)
                            {
                                if (item != 0)
                                {
                                    readText += Convert.ToChar(item).ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                result = peerConnectionInfo.DeviceHandle.GattClient.ReadCharacteristicByUUID(new CyReadCharacteristicByUUIDInfo(new CyUUID((UInt16)uuid), startHandle, endHandle));
                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                    if (result.IsOK)
                    {
                        value = readText;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one characteristic by handle and turns its bytes into text according to format, or
        /// returns them raw for CYBLE_BYTE_ARRAY. A long read is tried first; if its callback
        /// reports an error, a plain read follows. value and byteArray are replaced only when a
        /// result was produced, so callers keep their old contents otherwise. Failures show a
        /// message box, except an error whose message is the name of status 0xFE0D.
        /// </summary>
        public static CyApiErr ReadCharacteristic(UInt16 handle,
                                                  CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES format, 
                                                  ref string value,
                                                  ref byte[] byteArray)
        {
            var result = CyApiErr.OK;
            string readText = null;
            string status_string = null;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                byte[] readBytes = null;
                var waitHandle = new AutoResetEvent(false);
                peerConnectionInfo.GattClientCallback.CharacteristicReadHandler = (readResult, status) =>
                {
                    status_string = status.ToString();
                    if (status == CyStatus.CY_OK)
                    {
                        // Multi-byte values are little-endian. For example, bytes 34 12 read as
                        // UINT16 give 0x1234 = 4660. A value shorter than the format, or an
                        // unknown format, throws here. The exception is swallowed and leaves
                        // readText null, so the caller's value stays unchanged while the result
                        // is OK.
                        try
                        {
                            switch (format)
                            {
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_BOOLEAN:
                                    // Any non-zero first byte reads as "1".
                                    readText = (readResult.Value[0] != 0) ? ("1") : ("0"); 
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT2:
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT4:
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT8:
                                    // UINT2 and UINT4 show the whole first byte; no bits are
                                    // masked off.
                                    byte uint8Value = Convert.ToByte(readResult.Value[0]);
                                    readText = (uint8Value.ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT12:
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT16:
                                    // UINT12 is read as a full 16-bit value; its upper bits are
                                    // not masked.
                                    UInt16 uint16Value = Convert.ToUInt16(readResult.Value[0] + readResult.Value[1] * 256);
                                    readText = (uint16Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT24:
                                    UInt32 uint24Value = Convert.ToUInt32(readResult.Value[0] +
                                                                         (readResult.Value[1] * 256) +
                                                                         (readResult.Value[2] * 256 * 256));
                                    readText = (uint24Value.ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT32:
                                    UInt32 uint32Value = Convert.ToUInt32(readResult.Value[0] +
                                                                         (readResult.Value[1] * 256) +
                                                                         (readResult.Value[2] * 256 * 256) +
                                                                         (readResult.Value[3] * 256 * 256 * 256));
                                    readText = (uint32Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT48:
                                    UInt64 uint48Value = Convert.ToUInt64(readResult.Value[0] +
                                                                         (readResult.Value[1] * 256) +
                                                                         (readResult.Value[2] * 256 * 256) +
                                                                         (readResult.Value[3] * 256 * 256 * 256) +
                                                                         (readResult.Value[4] * 256 * 256 * 256 * 256L) +
                                                                         (readResult.Value[5] * 256 * 256 * 256 * 256 * 256L));
                                    readText = (uint48Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT64:
                                    UInt64 uint64Value = Convert.ToUInt64(readResult.Value[0] +
                                                                         (readResult.Value[1] * 256) +
                                                                         (readResult.Value[2] * 256 * 256) +
                                                                         (readResult.Value[3] * 256 * 256 * 256) +
                                                                         (readResult.Value[4] * 256 * 256 * 256 * 256L) +
                                                                         (readResult.Value[5] * 256 * 256 * 256 * 256 * 256L) +
                                                                         (readResult.Value[6] * 256 * 256 * 256 * 256 * 256 * 256L) +
                                                                         (readResult.Value[7] * 256 * 256 * 256 * 256 * 256 * 256 * 256L));
                                    readText = (uint64Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT8:
                                    // The cast reinterprets the byte as two's complement, so byte
                                    // FF reads as "-1" and 80 as "-128".
                                    sbyte int8Value = (sbyte)Convert.ToByte(readResult.Value[0]);
                                    readText = int8Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT12:
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT16:
                                    Int16 int16Value = Convert.ToInt16(readResult.Value[0] + readResult.Value[1] * 256);
                                    readText = (int16Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT24:
                                    Int32 int24Value = Convert.ToInt32(readResult.Value[0] +
                                                                      (readResult.Value[1] * 256) +
                                                                      (readResult.Value[2] * 256 * 256));
                                    readText = (int24Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT32:
                                    Int32 int32Value = Convert.ToInt32(readResult.Value[0] +
                                                                      (readResult.Value[1] * 256) +
                                                                      (readResult.Value[2] * 256 * 256) +
                                                                      (readResult.Value[3] * 256 * 256 * 256));
                                    readText = (int32Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT48:
                                    Int64 int48Value = Convert.ToInt64(readResult.Value[0] +
                                                                      (readResult.Value[1] * 256) +
                                                                      (readResult.Value[2] * 256 * 256) +
                                                                      (readResult.Value[3] * 256 * 256 * 256) +
                                                                      (readResult.Value[4] * 256 * 256 * 256 * 256L) +
                                                                      (readResult.Value[5] * 256 * 256 * 256 * 256 * 256L));
                                    readText = (int48Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT64:
                                    Int64 int64Value = Convert.ToInt64(readResult.Value[0] +
                                                                      (readResult.Value[1] * 256) +
                                                                      (readResult.Value[2] * 256 * 256) +
                                                                      (readResult.Value[3] * 256 * 256 * 256) +
                                                                      (readResult.Value[4] * 256 * 256 * 256 * 256L) +
                                                                      (readResult.Value[5] * 256 * 256 * 256 * 256 * 256L) +
                                                                      (readResult.Value[6] * 256 * 256 * 256 * 256 * 256 * 256L) +
                                                                      (readResult.Value[7] * 256 * 256 * 256 * 256 * 256 * 256 * 256L));
                                    readText = (int64Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_1:
                                    // Hex strings keep wire order, one byte per pair of uppercase
                                    // digits. Bytes 1A 2B read as HEX_STRING_2 give "1A2B", not
                                    // reversed as in the integer cases.
                                    readText = BitConverter.ToString(readResult.Value, 0, 1).Replace("-", string.Empty);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_2:
                                    readText = BitConverter.ToString(readResult.Value, 0, 1).Replace("-", string.Empty) +
                                               BitConverter.ToString(readResult.Value, 1, 1).Replace("-", string.Empty);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_3:
                                    readText = BitConverter.ToString(readResult.Value, 0, 1).Replace("-", string.Empty) +
                                               BitConverter.ToString(readResult.Value, 1, 1).Replace("-", string.Empty) +
                                               BitConverter.ToString(readResult.Value, 2, 1).Replace("-", string.Empty);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_4:
                                    readText = BitConverter.ToString(readResult.Value, 0, 1).Replace("-", string.Empty) +
                                               BitConverter.ToString(readResult.Value, 1, 1).Replace("-", string.Empty) +
                                               BitConverter.ToString(readResult.Value, 2, 1).Replace("-", string.Empty) +
                                               BitConverter.ToString(readResult.Value, 3, 1).Replace("-", string.Empty);
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING:
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF16_STRING:
                                    // Bytes are mapped one by one to chars with NULs dropped, as
                                    // in ReadCharacteristicByUUID. An empty value leaves readText
                                    // null and the caller's value unchanged.
                                    if (readResult.Value.Length > 0)
                                    {
                                        foreach (var item in readResult.Value)
                                        {
                                            if (item != 0)
                                            {
                                                readText += Convert.ToChar(item).ToString();
                                            }
                                        }
                                    }
                                    break;
                                case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_BYTE_ARRAY:
                                    // The array is returned as the library delivered it, and only
                                    // byteArray is set for this format.
                                    readBytes = readResult.Value;
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if ((uint)status == 0xFE0D)
                    {
                        // This status is reported with its own name as the whole message. The
                        // final check in this method and ReadCustomInfo recognise it by that text
                        // and handle it apart from other failures.
                        result = new CyApiErr(status.ToString());
                    }
                    else
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };

                result = peerConnectionInfo.DeviceHandle.GattClient.ReadLongCharacteristic(new CyGattReadInfo(handle));
                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                    else if (result.IsNotOK)
                    {
                        // Reset clears any leftover signal before the plain read. The handler
                        // installed above serves both reads.
                        waitHandle.Reset();
                        result = peerConnectionInfo.DeviceHandle.GattClient.ReadCharacteristic(new CyGattReadInfo(handle));
                        if ((result.IsOK) && (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false))
                        {
                            result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                        }
                    }
                    if (result.IsOK)
                    {
                        // A null readText, from a swallowed conversion error or an empty string
                        // value, leaves the caller's value untouched.
                        if (readText != null)
                        {
                            value = readText;
                        }
                        if (readBytes != null)
                        {
                            byteArray = readBytes;
                        }
                    }
                }
            }
            if (result.IsNotOK)
            {
                // The comparison is by message text, so the special status passes silently while
                // every other failure is shown to the user.
                if (result.Message != ((CyStatus)0xFE0D).ToString())
                {
                    MessageBox.Show(result.Message, "ERROR...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts value to bytes according to format, or uses byteArray for CYBLE_BYTE_ARRAY,
        /// writes the bytes to the handle and waits up to 1 s for the write callback. Conversion
        /// errors from Convert or Substring are not caught and reach the caller as exceptions.
        /// Payloads longer than the negotiated MTU go out as a long write. Requires Paired;
        /// otherwise it returns OK without writing.
        /// </summary>
        public static CyApiErr WriteCharacteristic(UInt16 handle,
                                                   CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES format, 
                                                   string value,
                                                   byte[] byteArray)
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                byte[] writeData = null;
                var writeDataList = new List<byte>();
                var waitHandle = new AutoResetEvent(false);
                peerConnectionInfo.GattClientCallback.CharacteristicWriteHandler = (writeResult, status) =>
                {
                    if (status != CyStatus.CY_OK) 
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                switch (format)
                {
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_BOOLEAN:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT2:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT4:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT8:
                        // BOOLEAN and the small unsigned types all write one byte, so the text
                        // must parse as a number from 0 to 255; "1" gives 01.
                        writeData = new byte[] { Convert.ToByte(value) }; 
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT8:
                        // Signed text is stored as its two's complement byte, so "-1" gives FF.
                        writeData = new byte[] { (byte)Convert.ToSByte(value) };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT12:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT16:
                        // BitConverter emits the machine's byte order, little-endian on x86 and
                        // x64. "4660" as UINT16 therefore becomes 34 12, which matches how
                        // ReadCharacteristic decodes it.
                        writeData = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT12:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT16:
                        writeData = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT24:
                        writeData = BitConverter.GetBytes(Convert.ToUInt32(value));
                        // Only the low three bytes are kept: 1193046 (0x123456) becomes 56 34 12,
                        // and any higher byte is dropped.
                        writeData = new byte[] { writeData[0], writeData[1], writeData[2] };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT24:
                        writeData = BitConverter.GetBytes(Convert.ToInt32(value));
                        writeData = new byte[] { writeData[0], writeData[1], writeData[2] };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT32:
                        writeData = BitConverter.GetBytes(Convert.ToUInt32(value)); break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT32:
                        writeData = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT48:
                        writeData = BitConverter.GetBytes(Convert.ToUInt64(value));
                        // Keeps the low six bytes of the 64-bit value.
                        writeData = new byte[] { writeData[0], writeData[1], writeData[2], writeData[3], writeData[4], writeData[5] };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT48:
                        writeData = BitConverter.GetBytes(Convert.ToInt64(value));
                        writeData = new byte[] { writeData[0], writeData[1], writeData[2], writeData[3], writeData[4], writeData[5] };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT64:
                        writeData = BitConverter.GetBytes(Convert.ToUInt64(value)); break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT64:
                        writeData = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_1:
                        // Each hex format takes exactly two digits per byte from the start of
                        // value, in order, so "1A2B" as HEX_STRING_2 gives 1A 2B. Text shorter
                        // than needed throws, and extra text is ignored.
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_2:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(2, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_3:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(2, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(4, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_4:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(2, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(4, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(6, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF16_STRING:
                        // Pads with zero bytes up to 8, counted by the characters of value, so
                        // "abc" gives 61 62 63 followed by five zeros. Values of 8 or more
                        // characters are sent unpadded. The UTF16 format is also sent as UTF-8
                        // here.
                        writeData = System.Text.Encoding.UTF8.GetBytes(value);
                        writeDataList = writeData.ToList<byte>();
                        for(int i = 0; i < 8 - value.Length; i++)
                        {
                            writeDataList.Add(0);
                        }
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_BYTE_ARRAY:
                        // byteArray must be non-null for this format, since its Length is read
                        // below.
                        writeData = byteArray;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // GattMtuSize is compared with the raw payload length. With an MTU of 23, a
                // 23-byte payload uses a plain write and a 24-byte payload a long write.
                if (writeData.Length > peerConnectionInfo.GattMtuSize)
                {
                    result = peerConnectionInfo.DeviceHandle.GattClient.WriteLongCharacteristic(new CyGattWriteInfo(handle, writeData));
                }
                else
                {
                    result = peerConnectionInfo.DeviceHandle.GattClient.WriteCharacteristic(new CyGattWriteInfo(handle, writeData));
                }

                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Descriptor counterpart of WriteCharacteristic, with the same conversions except that the
        /// signed and unsigned formats of each width share the unsigned path. Signed text must
        /// therefore fit the unsigned range: INT8 accepts 0 to 255, so "-1" throws instead of
        /// giving FF. Above the negotiated MTU a long descriptor write is used, and the write
        /// callback is awaited for 1 s.
        /// </summary>
        public static CyApiErr WriteDescriptor(UInt16 handle,
                                               CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES format,
                                               string value,
                                               byte[] byteArray)
        {
            var result = CyApiErr.OK;
            if (peerConnectionInfo.Paired == true && dongleConnectionInfo.Scanning == false)
            {
                byte[] writeData = null;
                var writeDataList = new List<byte>();
                var waitHandle = new AutoResetEvent(false);
                peerConnectionInfo.GattClientCallback.DescriptorWriteHandler = (writeResult, status) =>
                {
                    if (status != CyStatus.CY_OK)
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedToCommunicateWithPeer + "\r\n(" + status.ToString() + ")");
                    }
                    waitHandle.Set();
                };
                switch (format)
                {
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_BOOLEAN:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT2:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT4:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT8:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT8:
                        writeData = new byte[] { Convert.ToByte(value) };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT12:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT16:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT12:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT16:
                        writeData = BitConverter.GetBytes(Convert.ToUInt16(value));
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT24:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT24:
                        writeData = BitConverter.GetBytes(Convert.ToUInt32(value));
                        writeData = new byte[] { writeData[0], writeData[1], writeData[2] };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT32:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT32:
                        writeData = BitConverter.GetBytes(Convert.ToUInt32(value));
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT48:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT48:
                        writeData = BitConverter.GetBytes(Convert.ToUInt64(value));
                        writeData = new byte[] { writeData[0], writeData[1], writeData[2], writeData[3], writeData[4], writeData[5] };
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UINT64:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_INT64:
                        writeData = BitConverter.GetBytes(Convert.ToUInt64(value));
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_1:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_2:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(2, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_3:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(2, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(4, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_HEX_STRING_4:
                        writeDataList.Add(Convert.ToByte(value.Substring(0, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(2, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(4, 2), 16));
                        writeDataList.Add(Convert.ToByte(value.Substring(6, 2), 16));
                        writeData = writeDataList.ToArray();
                        break;
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING:
                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF16_STRING:
                        writeData = System.Text.Encoding.UTF8.GetBytes(value);
                        writeDataList = writeData.ToList<byte>();
                        for (int i = 0; i < 8 - value.Length; i++)
                        {
                            writeDataList.Add(0);
                        }
                        writeData = writeDataList.ToArray();
                        break;

                    case CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_BYTE_ARRAY:
                        writeData = byteArray;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (writeData.Length > peerConnectionInfo.GattMtuSize)
                {
                    result = peerConnectionInfo.DeviceHandle.GattClient.WriteLongDescriptor(new CyGattWriteInfo(handle, writeData));
                }
                else
                {
                    result = peerConnectionInfo.DeviceHandle.GattClient.WriteDescriptor(new CyGattWriteInfo(handle, writeData));
                }

                if (result.IsOK)
                {
                    if (waitHandle.WaitOne(DISCONNECT_TIMEOUT) == false)
                    {
                        result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the discovered primary services and reads standard strings from those with 16-bit
        /// UUIDs. 0x1800 (Generic Access) yields the device name. 0x180A (Device Information)
        /// yields the manufacturer, model, hardware revision, software revision and firmware
        /// revision. The first failed read stops all further reads and its error is returned.
        /// Services with 128-bit UUIDs are skipped, and PrimaryServices must already be set.
        /// </summary>
        public static CyApiErr ReadGenericInfo()
        {
            var result = CyApiErr.OK;
            foreach (var service in peerConnectionInfo.PrimaryServices)
            {
                if ((result.IsOK) && (service.UUID.IsUUID16Valid == true))
                {
                    switch (service.UUID.UUID16)
                    {
                        case 0x1800:
                            if (result.IsOK)
                            {
                                result = ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS.CYBLE_UUID_CHAR_DEVICE_NAME, 
                                         service.StartHandle, service.EndHandle, 
                                         ref peerConnectionInfo.GenericInfo.DeviceName);
                            }
                            break;
                        case 0x180A:
                            if (result.IsOK)
                            {
                                result = ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS.CYBLE_UUID_CHAR_MANUFACTURER_NAME, 
                                         service.StartHandle, service.EndHandle, 
                                         ref peerConnectionInfo.GenericInfo.ManufacturerName);
                            }
                            if (result.IsOK)
                            {
                                result = ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS.CYBLE_UUID_CHAR_MODEL_NUMBER, 
                                         service.StartHandle, service.EndHandle, 
                                         ref peerConnectionInfo.GenericInfo.ModelNumber);
                            }
                            if (result.IsOK)
                            {
                                result = ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS.CYBLE_UUID_CHAR_HARDWARE_REV, 
                                         service.StartHandle, service.EndHandle, 
                                         ref peerConnectionInfo.GenericInfo.HardwareRevision);
                            }
                            if (result.IsOK)
                            {
                                // The software revision string is stored as FirmwareRevision. The
                                // next read stores the firmware revision string as
                                // BootloaderRevision, the value the model and revision lookups
                                // below key on.
                                result = ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS.CYBLE_UUID_CHAR_SOFTWARE_REV, 
                                         service.StartHandle, service.EndHandle, 
                                         ref peerConnectionInfo.GenericInfo.FirmwareRevision);
                            }
                            if (result.IsOK)
                            {
                                result = ReadCharacteristicByUUID(CyEnumDefenitions.BLE_GATT_CHAR_TYPE_UUIDS.CYBLE_UUID_CHAR_FIRMWARE_REV, 
                                         service.StartHandle, service.EndHandle, 
                                         ref peerConnectionInfo.GenericInfo.BootloaderRevision);
                            }
                            if (result.IsOK)
                            {
                                // Recorded only when all five Device Information reads succeeded.
                                peerConnectionInfo.GenericInfo.StartHandle = service.StartHandle;
                                peerConnectionInfo.GenericInfo.EndHandle = service.EndHandle;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the custom data rows of the device table for the current peer. Only a model listed
        /// in CTBEACON_MODEL_NAME with bootloader revision "2.0.1" is accepted; anything else
        /// returns an incompatibility error without reading. For each table row in order, the
        /// description handle is read as UTF-8 text and the value handle in the row's format. A row
        /// where either read fails with the special status is left out, and any other failure stops
        /// with a read error.
        /// </summary>
        public static CyApiErr ReadCustomInfo(ref List<PeerCustomInfo> peerCustomInfo, bool filterCounters)
        {
            var result = CyApiErr.OK;
            byte[] byteArray = null;
            int i;

            if (CyEnumDefenitions.CTBEACON_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber) == false)
            {
                result = new CyApiErr(Properties.Resources.error_NotACompatibleDevice);
            }
            else if (peerConnectionInfo.GenericInfo.BootloaderRevision != "2.0.1")
            {
                result = new CyApiErr(Properties.Resources.error_NotACompatibleDevice);
            }
            else
            {
                if (peerCustomInfo != null)
                {
                    peerCustomInfo.Clear();
                }

                // The table row is chosen by GetBleHandlerTableIndex, and iteration stops at the
                // first entry whose SRV is 0.
                for (i = 0; (CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].SRV != 0); i++)
                {
                    string description = null;
                    string value = null;
                    CyApiErr result1 = ReadCharacteristic(CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].DESC, 
                                                          CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING,
                                                          ref description, ref byteArray);
                    CyApiErr result2 = ReadCharacteristic(CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].CHAR, 
                                                          CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].FORMAT,
                                                          ref value, ref byteArray);
                    // Both reads must succeed for a row to be added to the list.
                    if ((result1 == CyApiErr.OK) && (result2 == CyApiErr.OK))
                    {
                        peerCustomInfo.Add(new PeerCustomInfo()
                        {
                            Handle = CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].CHAR,
                            Description = description,
                            Value = value,
                            Format = (UInt16)CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].FORMAT,
                            Visible = CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), i].VISIBLE
                        });
                    }
                    else if ((result1.IsNotOK && result1.Message != ((CyStatus)0xFE0D).ToString()) ||
                             (result2.IsNotOK && result2.Message != ((CyStatus)0xFE0D).ToString()))
                    {
                        result = new CyApiErr(Properties.Resources.error_FailedDuringReadAction);
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Row index into the per-model data tables. For models in CT868BLE_MODEL_NAME it follows
        /// BootloaderRevision: 0 to 9 for the listed revisions, with "1.0.2" and "3.1.0.J4" sharing
        /// row 0, and 10 for any unlisted revision. Every other model, listed or not, gets row 0.
        /// </summary>
        public static int GetBleHandlerTableIndex()
        {
            if (CyEnumDefenitions.CT868BLE_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                switch (peerConnectionInfo.GenericInfo.BootloaderRevision)
                {
                    case "1.0.2":
                    case "3.1.0.J4":
                        return 0;
                    case "1.0.3":
                        return 1;
                    case "1.0.4":
                        return 2;
                    case "1.0.5":
                        return 3;
                    case "1.1.0":
                        return 4;
                    case "1.2.0":
                        return 5;
                    case "1.3.0":
                        return 6;
                    case "1.4.0":
                        return 7;
                    case "1.5.0":
                        return 8;
                    case "1.6.0":
                        return 9;
                    default:
                        return 10;
                }
            }
            else if (CyEnumDefenitions.CTDLOCAT_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 0;

            }
            else if (CyEnumDefenitions.CTBEACON_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 0;
            }
            else if (CyEnumDefenitions.CTDOS_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Handle of the bootloader characteristic, where bootloader packets are written and their
        /// notifications arrive. For CT868BLE models it follows BootloaderRevision, and unlisted
        /// revisions get the same handle as "1.4.0" to "1.6.0". Beacon and CTDOS models have one
        /// fixed handle each. Returns 0 for a model in none of the lists.
        /// </summary>
        public static UInt16 GetBleBootloaderCharHandler()
        {
            if (CyEnumDefenitions.CT868BLE_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                switch (peerConnectionInfo.GenericInfo.BootloaderRevision)
                {
                    case "1.0.2":
                    case "3.1.0.J4":
                        return 94;
                    case "1.0.3":
                        return 103;
                    case "1.0.4":
                        return 103;
                    case "1.0.5":
                        return 97;
                    case "1.1.0":
                        return 106;
                    case "1.2.0":
                        return 127;
                    case "1.3.0":
                        return 133;
                    case "1.4.0":
                        return 139;
                    case "1.5.0":
                        return 139;
                    case "1.6.0":
                        return 139;
                    default:
                        return 139;
                }
            }
            else if (CyEnumDefenitions.CTBEACON_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 79;
            }
            else if (CyEnumDefenitions.CTDOS_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 126;
            }
            return 0;
        }

        /// <summary>
        /// Handle of the bootloader descriptor that UpdateFirmware writes to enable notifications.
        /// In every branch except the fallback it is one above the characteristic handle that
        /// GetBleBootloaderCharHandler returns for the same case, such as 94 and 95 or 79 and 80.
        /// </summary>
        public static UInt16 GetBleBootloaderDescHandler()
        {
            if (CyEnumDefenitions.CT868BLE_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                switch (peerConnectionInfo.GenericInfo.BootloaderRevision)
                {
                    case "1.0.2":
                    case "3.1.0.J4":
                        return 95;
                    case "1.0.3":
                        return 104;
                    case "1.0.4":
                        return 104;
                    case "1.0.5":
                        return 98;
                    case "1.1.0":
                        return 107;
                    case "1.2.0":
                        return 128;
                    case "1.3.0":
                        return 134;
                    case "1.4.0":
                        return 140;
                    case "1.5.0":
                        return 140;
                    case "1.6.0":
                        return 140;
                    default:
                        return 140;
                }
            }
            else if (CyEnumDefenitions.CTBEACON_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 80;
            }
            else if (CyEnumDefenitions.CTDOS_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 127;
            }
            return 0;
        }

        /// <summary>
        /// Column of the bootloader-mode entry in the model's data table. Together with
        /// GetBleHandlerTableIndex it locates the characteristic that UpdateFirmware writes to
        /// request bootloader mode. CT868BLE revisions map to 5, 4 or 2, and every other model gets
        /// 0.
        /// </summary>
        public static UInt16 GetBleBootloaderModeDataIndex()
        {
            if (CyEnumDefenitions.CT868BLE_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                switch (peerConnectionInfo.GenericInfo.BootloaderRevision)
                {
                    case "1.0.2":
                    case "3.1.0.J4":
                        return 5;
                    case "1.0.3":
                        return 5;
                    case "1.0.4":
                        return 5;
                    case "1.0.5":
                        return 4;
                    case "1.1.0":
                        return 4;
                    case "1.2.0":
                        return 4;
                    case "1.3.0":
                        return 2;
                    case "1.4.0":
                        return 2;
                    case "1.5.0":
                        return 2;
                    case "1.6.0":
                        return 2;
                    default:
                        return 2;
                }
            }
            else if (CyEnumDefenitions.CTBEACON_MODEL_NAME.Contains(peerConnectionInfo.GenericInfo.ModelNumber))
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Sends one bootloader packet and waits for the matching notification. Malformed
        /// notifications are ignored and the wait goes on. The reply must pass its checksum and
        /// carry the OK result, and only then is its data copied to responseData. For the exit
        /// command a disconnect counts as success. Every failure is shown in a message box before
        /// it is returned.
        /// </summary>
        public static CyApiErr BootloaderCommand(CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS command, byte[] sendData, ref byte[] responseData)
        {
            var result = CyApiErr.OK;
            var syncNotification = new AutoResetEvent(false);
            // The handler replaces response with each notification it parses, so the last one
            // parsed before the check is the one validated.
            BootloaderPacketInfo response = new BootloaderPacketInfo();
            BootloaderPacketInfo packetInfo = new BootloaderPacketInfo();

            // Installed before the write, so a reply that arrives right after the write is caught.
            // It replaces any earlier handler and stays active after this method returns.
            peerConnectionInfo.GattClientCallback.CharacteristicChangedHandler = (info) =>
            {
                if (info.Handle == GetBleBootloaderCharHandler())
                {
                    try
                    {
                        response = ConvertByteArrayIntoPacketInfo(info.Value);
                        syncNotification.Set();
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            };
            packetInfo.CommandResult = command;
            packetInfo.Data = sendData;
            // A null sendData is sent as a zero-length packet, 7 bytes in all.
            packetInfo.DataLength = (UInt16)(sendData == null ? 0 : sendData.Length);
            packetInfo.Checksum = BootLoaderCalculateChecksum(packetInfo);
            // The packet goes through the byte-array write path, so a packet larger than the
            // negotiated MTU is sent as a long write.
            result = WriteCharacteristic(GetBleBootloaderCharHandler(), CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_BYTE_ARRAY, null, ConvertPacketInfoToByteArray(packetInfo));
            if (result.IsOK)
            {
                // The exit command waits only 250 ms, and a disconnect during that time is treated
                // as success below.
                int timeout = (command == CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_EXIT) ? (NOTIFICATION_DISCONNECT_TIMEOUT) : (NOTIFICATION_TIMEOUT);
                if (syncNotification.WaitOne(timeout) == false)
                {
                    result = new CyApiErr(Properties.Resources.error_TimeoutOccurred);
                }

                // A timed-out wait still enters this branch when the link dropped, so a disconnect
                // is reported as a disconnect rather than as a timeout.
                if ((result.IsOK) || (peerConnectionInfo.Disconnected == true))
                {
                    if (peerConnectionInfo.Disconnected == true)
                    {
                        peerConnectionInfo.Connected = false;
                        peerConnectionInfo.Disconnected = false;
                        peerConnectionInfo.Paired = false;
                        peerConnectionInfo.DeviceHandle = null;
                        if (command == CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_EXIT)
                        {
                            result = CyApiErr.OK;
                        }
                        else
                        {
                            result = new CyApiErr(Properties.Resources.error_DeviceDisconnected);
                        }
                    }
                    else if (response.Checksum != BootLoaderCalculateChecksum(response))
                    {
                        // The checksum is recomputed over the received start byte, result, length
                        // and data, and compared with the received value.
                        result = new CyApiErr(Properties.Resources.error_ChecksumError);
                    }
                    else if (response.CommandResult != CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_OK)
                    {
                        result = new CyApiErr(response.CommandResult.ToString());
                    }
                    else
                    {
                        // Only an OK reply reaches this line, so responseData is left untouched on
                        // any failure; UpdateFirmware clears it before each row.
                        responseData = response.Data;
                    }
                }
            }
            if (result.IsNotOK)
            {
                MessageBox.Show(result.Message, "ERROR...", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return result;
        }

        /// <summary>
        /// Adds the start byte, command byte, both length bytes and every data byte into 16 bits,
        /// then returns the two's complement, so the sum plus the checksum is 0 modulo 65536. With
        /// start 01, command byte 38 and no data, the sum is 0x0039 and the checksum is 0xFFC7. The
        /// end byte is never included.
        /// </summary>
        public static UInt16 BootLoaderCalculateChecksum(BootloaderPacketInfo packetInfo)
        {

            UInt16 checksum = 0;

            checksum += packetInfo.StartOfPackage;
            checksum += (byte)packetInfo.CommandResult;

            if (packetInfo.DataLength > 0)
            {
                checksum += (byte)packetInfo.DataLength;
                checksum += (byte)(packetInfo.DataLength >> 8);

                foreach (var data in packetInfo.Data)
                {
                    checksum += data;
                }
            }
            // The ~ operator promotes to int, and the Int16 and UInt16 casts bring the result back
            // to 16 bits. The result is 65536 minus the sum, or 0 for a zero sum.
            return (UInt16)(1 + (Int16)(~checksum));
        }

        /// <summary>
        /// Serializes a packet as start byte, command, length low and high, data, checksum low and
        /// high, and end byte. The array is sized 7 plus the data length, so a packet with one data
        /// byte D comes out as 01 cmd 01 00 D csLo csHi 17, 8 bytes in all. Data is read whenever
        /// DataLength is above 0, so the two must agree.
        /// </summary>
        public static byte[] ConvertPacketInfoToByteArray(BootloaderPacketInfo packetInfo)
        {
            byte[] byteArray = new byte[4 + ((packetInfo.DataLength > 0) ? packetInfo.Data.Length : 0) + 2 + 1];
            int i = 0;

            byteArray[i++] = packetInfo.StartOfPackage;
            byteArray[i++] = (byte)packetInfo.CommandResult;
            byteArray[i++] = (byte)packetInfo.DataLength;
            byteArray[i++] = (byte)(packetInfo.DataLength >> 8);
            if (packetInfo.DataLength > 0)
            {
                foreach (var data in packetInfo.Data)
                {
                    byteArray[i++] = data;
                }
            }
            byteArray[i++] = (byte)(packetInfo.Checksum);
            byteArray[i++] = (byte)(packetInfo.Checksum >> 8);
            byteArray[i] = packetInfo.EndOfPacket;

            return byteArray;
        }

        /// <summary>
        /// Parses a notification into a packet, reading the length little-endian and then the data,
        /// checksum and end byte. Input shorter than 7 bytes, or shorter than 7 plus the stated
        /// length, throws ArgumentException, which BootloaderCommand swallows. Extra trailing bytes
        /// are ignored. For a 9-byte input whose length bytes are 02 00, the data is bytes 4 and 5,
        /// the checksum bytes 6 and 7, and the end byte 8.
        /// </summary>
        public static BootloaderPacketInfo ConvertByteArrayIntoPacketInfo(byte[] byteArray)
        {
            BootloaderPacketInfo packetInfo = new BootloaderPacketInfo();
            int i = 0;

            if ((byteArray == null) || (byteArray.Length < 7))
            {
                throw new ArgumentException("Invalid bootloader packet", "byteArray");
            }

            packetInfo.StartOfPackage = byteArray[i++];
            packetInfo.CommandResult = (CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS)byteArray[i++];
            packetInfo.DataLength = (UInt16)((byteArray[i++]) + (byteArray[i++] * 0x100));
            if (byteArray.Length < 7 + packetInfo.DataLength)
            {
                throw new ArgumentException("Invalid bootloader packet", "byteArray");
            }
            if (packetInfo.DataLength > 0)
            {
                packetInfo.Data = new byte[packetInfo.DataLength];
                for (int j = 0; j < packetInfo.DataLength; j++)
                {
                    packetInfo.Data[j] = byteArray[i++];
                }
            }
            packetInfo.Checksum = (UInt16)((byteArray[i++]) + (byteArray[i++] * 0x100));
            packetInfo.EndOfPacket = byteArray[i];

            return packetInfo;
        }

        /// <summary>
        /// Extracts the identity fields from a flash image given as lines. Each ':' record's
        /// payload is decoded as UTF-8 with NULs removed, and when it holds both markers, fields 1
        /// to 5 are copied out. A later identity record overwrites an earlier one. Record checksums
        /// are not verified here, and a non-empty line that does not start with ':' is skipped. A
        /// null or empty array returns all fields null.
        /// </summary>
        public static FirmwareInfo ReadFirmwareInfo(string[] firmwareData)
        {
            var imageInfo = new FirmwareInfo();

            imageInfo.BootloaderRevision = null;
            imageInfo.HardwareRevision = null;
            imageInfo.Manufacturer = null;
            imageInfo.Model = null;
            imageInfo.FirmwareRevision = null;

            if (firmwareData == null || firmwareData.Length == 0)
            {
                return imageInfo;
            }

            List<string> strArray = new List<string>();
            // The first element is the header line, which UpdateFirmware parses separately, so
            // copying starts at index 1.
            for (int i = 1; i < firmwareData.Length; i++)
            {
                strArray.Add(firmwareData[i]);
            }

            foreach (string line in strArray)
            {
                int pos = 0;
                int size = 1;
                int length = 0;

                if (line.Substring(pos, size) == ":")
                {
                    FlashDataRecord dataRecord = new FlashDataRecord();

                    pos += size;
                    size = 2;
                    dataRecord.ArrayId = Convert.ToByte(line.Substring(pos, size), 16);

                    pos += size;
                    size = 2;
                    dataRecord.RowNumber[0] = Convert.ToByte(line.Substring(pos, size), 16);
                    pos += size;
                    size = 2;
                    dataRecord.RowNumber[1] = Convert.ToByte(line.Substring(pos, size), 16);

                    pos += size;
                    size = 2;
                    dataRecord.Length[0] = Convert.ToByte(line.Substring(pos, size), 16);
                    pos += size;
                    size = 2;
                    dataRecord.Length[1] = Convert.ToByte(line.Substring(pos, size), 16);

                    // Length is big-endian in the text, so hex 01 02 means 258 data bytes.
                    length = (dataRecord.Length[0] * 256) + (dataRecord.Length[1]);
                    dataRecord.Data = new Byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        pos += size;
                        size = 2;
                        dataRecord.Data[i] = Convert.ToByte(line.Substring(pos, size), 16);
                    }

                    // NUL padding is removed before the marker search and the split, so no field
                    // carries trailing zeros.
                    string temp = Encoding.UTF8.GetString(dataRecord.Data, 0, (dataRecord.Length[0] * 256) + (dataRecord.Length[1]));
                    temp = temp.Replace("\0", null);
                    if (temp.Contains(FLASH_RECORD_ID_START) && temp.Contains(FLASH_RECORD_ID_END))
                    {
                        // Text "<START>;M;X;B;H;F;<END>" splits into fields <START>, M, X, B, H
                        // and F at indexes 0 to 5. Field 3 is the bootloader revision and comes
                        // before the hardware revision, and the text must have at least six
                        // fields.
                        string[] fieldArray = temp.Split(FLASH_RECORD_ID_SEPERATOR);
                        imageInfo.Manufacturer = fieldArray[1];
                        imageInfo.Model = fieldArray[2];
                        imageInfo.BootloaderRevision = fieldArray[3];
                        imageInfo.HardwareRevision = fieldArray[4];
                        imageInfo.FirmwareRevision = fieldArray[5];
                    }
                }
            }
            return imageInfo;
        }

        /// <summary>
        /// Flashes a firmware image into the peer through its bootloader. The image comes from the
        /// dialog's file or from firmwareData, where each entry is one file: a header followed by
        /// records. All files are parsed and checked before the link is touched. The peer is then
        /// connected if needed, checked to be a beacon model, switched to bootloader mode and
        /// reconnected. The bootloader service gets notifications, enter, matching-file rows and
        /// exit. After the reconnect attempt the link is dropped and any failure shown; earlier
        /// errors return silently.
        /// </summary>
        public static CyApiErr UpdateFirmware(ulong deviceAddress, OpenFileDialog openFileDialog, 
                                              List<string[]> firmwareData,
                                              string DeviceName,
                                              ToolStripLabel toolStripLabel, ToolStripProgressBar toolStripProgressBar,
                                              Form callingForm)
        {
            var result = CyApiErr.OK;
            byte[] KEY = null;

            // Beacon names get the bootloader key sent with the enter command. For any other name
            // the enter command carries no data.
            if ((DeviceName == DEVICE_NAME_CTBEACON) || (DeviceName == DEVICE_NAME_INBEACON))
            {
                KEY = FirmwareCTBEACON.BOOTLOADER_KEY;
            }
            else
            {
                KEY = null;
            }


            List<string[]> fileRecordArray = new List<string[]>();
            List<FlashFile> flashFiles = new List<FlashFile>();

            // With a dialog, its file is used and firmwareData is ignored; without one,
            // firmwareData must be present.
            if ((openFileDialog != null) && (String.IsNullOrEmpty(openFileDialog.FileName) == true))
            {
                return new CyApiErr("Invalid filename");
            }
            if ((openFileDialog == null) && (firmwareData == null))
            {
                return new CyApiErr("Invalid data");
            }

            if (result.IsOK)
            {
                List<string> headerRecordArray = new List<string>();
                string[] dataRecordArray = new string[] { "" };

                if (openFileDialog != null)
                {
                    StreamReader headerReader = new StreamReader(openFileDialog.FileName);
                    headerRecordArray.Add(headerReader.ReadLine());
                    // LF characters are removed and the rest is split on CR, so both CRLF and CR
                    // line ends work. A trailing line end leaves an empty last element, which the
                    // loop below accepts once records exist.
                    dataRecordArray = (headerReader.ReadToEnd().Replace("\n", String.Empty)).Split('\r');
                    fileRecordArray.Add(dataRecordArray);
                    headerReader.Close();
                    headerReader.Dispose();
                }
                else
                {
                    // Each entry holds a header in element 0 and its records after that. It is
                    // split into headerRecordArray and fileRecordArray at the same index.
                    if (firmwareData[0].Length != 0)
                    {
                        foreach (string[] item in firmwareData)
                        {
                            headerRecordArray.Add(item[0]);
                            fileRecordArray.Add(new string[item.Length - 1]);
                            for (int j = 1; j < item.Length; j++)
                            {
                                fileRecordArray[fileRecordArray.Count() - 1][j - 1] = item[j];
                            }
                        }
                    }
                }
                if ((String.IsNullOrEmpty(headerRecordArray[0])) || (dataRecordArray.Length == 0))
                {
                    return new CyApiErr("Invalid data in file");
                }

                for (int i = 0; i < headerRecordArray.Count; i++)
                {
                    flashFiles.Add(new FlashFile());
                    // The header text begins with 8 hex digits of silicon ID, stored reversed, so
                    // text "AABBCCDD" gives SiliconId DD CC BB AA. Digits 9 and 10 are the silicon
                    // revision, and digits 11 and 12 the checksum type.
                    flashFiles[i].Header.SiliconId[0] = Convert.ToByte(headerRecordArray[i].Substring(6, 2), 16);
                    flashFiles[i].Header.SiliconId[1] = Convert.ToByte(headerRecordArray[i].Substring(4, 2), 16);
                    flashFiles[i].Header.SiliconId[2] = Convert.ToByte(headerRecordArray[i].Substring(2, 2), 16);
                    flashFiles[i].Header.SiliconId[3] = Convert.ToByte(headerRecordArray[i].Substring(0, 2), 16);
                    flashFiles[i].Header.SiliconRevision = Convert.ToByte(headerRecordArray[i].Substring(8, 2), 16);
                    flashFiles[i].Header.ChecksumType = Convert.ToByte(headerRecordArray[i].Substring(10, 2), 16);
                }

                // Cleared by the first bad line. The outer loops then stop, and the saved error is
                // returned before any device access.
                bool loadDataResult = true;
                for (int j = 0; j < headerRecordArray.Count; j++)
                {
                    foreach (string line in fileRecordArray[j])
                    {
                        int pos = 0;
                        int size = 1;
                        int length = 0;

                        // An empty line before any record of its file is an error, and empty lines
                        // after records are skipped.
                        if (String.IsNullOrEmpty(line))
                        {
                            if (flashFiles[j].Data.Count == 0)
                            {
                                result = new CyApiErr("Empty records found in file");
                                loadDataResult = false;
                            }
                        }
                        else if (line.Substring(pos, size) == ":")
                        {
                            FlashDataRecord dataRecord = new FlashDataRecord();

                            pos += size;
                            size = 2;
                            dataRecord.ArrayId = Convert.ToByte(line.Substring(pos, size), 16);

                            pos += size;
                            size = 2;
                            dataRecord.RowNumber[0] = Convert.ToByte(line.Substring(pos, size), 16);
                            pos += size;
                            size = 2;
                            dataRecord.RowNumber[1] = Convert.ToByte(line.Substring(pos, size), 16);

                            pos += size;
                            size = 2;
                            dataRecord.Length[0] = Convert.ToByte(line.Substring(pos, size), 16);
                            pos += size;
                            size = 2;
                            dataRecord.Length[1] = Convert.ToByte(line.Substring(pos, size), 16);

                            // A record line is ':' followed by the array ID, two row bytes and two
                            // length bytes, each as 2 hex digits, then the data and a checksum
                            // byte. A record with 2 data bytes is therefore 1 + 10 + 4 + 2 = 17
                            // characters long.
                            length = (dataRecord.Length[0] * 256) + (dataRecord.Length[1]);
                            dataRecord.Data = new Byte[length];
                            for (int i = 0; i < length; i++)
                            {
                                pos += size;
                                size = 2;
                                dataRecord.Data[i] = Convert.ToByte(line.Substring(pos, size), 16);
                            }

                            pos += size;
                            size = 2;
                            dataRecord.Checksum = Convert.ToByte(line.Substring(pos, size), 16);

                            byte checksum = 0;
                            checksum += dataRecord.ArrayId;
                            checksum += dataRecord.Length[0];
                            checksum += dataRecord.Length[1];
                            checksum += dataRecord.RowNumber[0];
                            checksum += dataRecord.RowNumber[1];
                            foreach (var data in dataRecord.Data)
                            {
                                checksum += data;
                            }
                            // Two's complement of the byte sum, so all the fields plus the
                            // checksum add to 0 modulo 256. Array 00, row 00 01, length 00 02 and
                            // data 10 20 add to 0x33, which needs checksum CD.
                            checksum = (byte)((1) + (~(checksum)));
                            if (checksum != dataRecord.Checksum)
                            {
                                result = new CyApiErr("Checksum error in data record");
                                loadDataResult = false;
                            }
                            // The record is added even when its checksum failed, but the failure
                            // still stops loading and the error is returned below.
                            flashFiles[j].Data.Add(dataRecord);

                            string temp = Encoding.UTF8.GetString(dataRecord.Data, 0, (dataRecord.Length[0] * 256) + (dataRecord.Length[1]));
                            temp = temp.Replace("\0", null);
                            // The identity record stays in the data list and is programmed like
                            // any other record; it also fills the file's identity fields.
                            if (temp.Contains(FLASH_RECORD_ID_START) && temp.Contains(FLASH_RECORD_ID_END))
                            {
                                string[] fieldArray = temp.Split(FLASH_RECORD_ID_SEPERATOR);
                                flashFiles[j].Manufacturer = fieldArray[1];
                                flashFiles[j].Model = fieldArray[2];
                                flashFiles[j].BootloaderRevision = fieldArray[3];
                                flashFiles[j].HardwareRevision = fieldArray[4];
                                flashFiles[j].FirmwareRevision = fieldArray[5];
                            }
                        }
                        else
                        {
                            // A non-empty line that does not start with ':' stops loading.
                            result = new CyApiErr("Error in data record");
                            loadDataResult = false;
                        }
                        if (!loadDataResult) break;
                    }
                    if (!loadDataResult) break;
                }
                if (!loadDataResult)
                {
                    return result;
                }
            }

            // Only the first file's model is checked, and only against the two beacon names.
            if ((flashFiles[0].Model != DEVICE_NAME_CTBEACON) && (flashFiles[0].Model != DEVICE_NAME_INBEACON))

            {
                result = new CyApiErr("Firmware is not compatible!");
                return result;
            }

            if (toolStripLabel != null)
            {
                toolStripLabel.Text = Properties.Resources.status_Initializing;
            }
            // An already paired link is reused. Otherwise any stale link is dropped and a full
            // connect, pair and discover is done.
            if (peerConnectionInfo.Paired == false)
            {
                DisconnectFromPeer();

                if (ConnectPairAndDiscover(deviceAddress, null).IsNotOK)
                {
                    result = new CyApiErr("Could not connect to device");
                    return result;
                }
            }

            // Refreshes the model and revision so the checks below use values read from the device
            // itself.
            ReadGenericInfo();

            if ((peerConnectionInfo.GenericInfo.ModelNumber != DEVICE_NAME_CTBEACON) && (peerConnectionInfo.GenericInfo.ModelNumber != DEVICE_NAME_INBEACON))
            {
                DisconnectFromPeer();
                if (toolStripLabel != null)
                {
                    toolStripLabel.Text = Properties.Resources.status_Disconnected;
                }
                result = new CyApiErr("Device is not compatible!");
                return result;
            }

            // Saved before the switch to bootloader mode, for comparison with the chosen file's
            // bootloader revision.
            string deviceBootloaderRevision = peerConnectionInfo.GenericInfo.BootloaderRevision;
            if ((peerConnectionInfo.GenericInfo.ModelNumber == DEVICE_NAME_CTBEACON) || (peerConnectionInfo.GenericInfo.ModelNumber == DEVICE_NAME_INBEACON))
            {
                // Writes the bootloader-mode value into the mode entry of the device table. The
                // write's own result is not kept and result is still OK here, so the disconnect
                // result below decides whether to go on.
                WriteCharacteristic(CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), GetBleBootloaderModeDataIndex()].CHAR,
                                                          CyEnumDefenitions.CTBEACON_DATA_ARRAY[GetBleHandlerTableIndex(), GetBleBootloaderModeDataIndex()].FORMAT,
                                                          CyEnumDefenitions.BLE_BOOTMODE_FIRMWARE, null);
            }
            else if (peerConnectionInfo.GenericInfo.ModelNumber != DEVICE_NAME_CTDOS)
            {
                WriteCharacteristic(CyEnumDefenitions.CT868BLE_DATA_ARRAY[GetBleHandlerTableIndex(), GetBleBootloaderModeDataIndex()].CHAR,
                                                          CyEnumDefenitions.CT868BLE_DATA_ARRAY[GetBleHandlerTableIndex(), GetBleBootloaderModeDataIndex()].FORMAT,
                                                          CyEnumDefenitions.BLE_BOOTMODE_FIRMWARE, null);
            }
            if (result.IsOK)
            {
                // The link is dropped before reconnecting, and the new connection rediscovers the
                // services that are searched for the bootloader service below.
                result = DisconnectFromPeer();
            }

            if (result.IsNotOK)
            {
                if (toolStripLabel != null)
                {
                    toolStripLabel.Text = Properties.Resources.status_Disconnected;
                }
                return new CyApiErr("Error during initialising for bootloader mode");
            }

            if (toolStripLabel != null)
            {
                toolStripLabel.Text = Properties.Resources.status_Connecting;
            }
            // ConnectPairAndDiscover also rereads the generic info, so GenericInfo now holds what
            // the device reports after the mode switch, while deviceBootloaderRevision keeps the
            // earlier value.
            if (ConnectPairAndDiscover(deviceAddress, null).IsOK)
            {
                byte[] packet = null;
                byte[] responseData = null;
                // Stays an error when the device came back without its bootloader service.
                result = new CyApiErr("Error during initialising for bootloader mode");
                foreach (CyGattService primarySevice in peerConnectionInfo.PrimaryServices)
                {
                    string serviceUUID = "";
                    if (primarySevice.UUID.IsUUID16Valid == false)
                    {
                        // The 128-bit UUID bytes are reversed and written as hex without dashes,
                        // for comparison with BOOTLOADER_SERVICE_UUID.
                        serviceUUID = BitConverter.ToString(primarySevice.UUID.UUID128.Reverse().ToArray()).Replace("-", "");
                    }
                    if ((primarySevice.IsPrimaryService) && (primarySevice.UUID.IsUUID16Valid == false))
                    {
                        if (serviceUUID == BOOTLOADER_SERVICE_UUID)
                        {
                            // Enables notifications on the bootloader characteristic by writing 01
                            // 00 to its descriptor. This must come before any command, because
                            // BootloaderCommand waits for replies as notifications.
                            result = WriteDescriptor(GetBleBootloaderDescHandler(), CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_BYTE_ARRAY, null, BitConverter.GetBytes(ENABLE_NOTIFICATION));
                            if (result.IsOK == false)
                            {
                                break;
                            }

                            if (toolStripLabel != null)
                            {
                                toolStripLabel.Text = Properties.Resources.status_Programming;
                            }
                            // The first five bytes of the enter reply are matched below against
                            // each file's silicon ID and revision; a reply shorter than five bytes
                            // matches no file.
                            result = BootloaderCommand(CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_ENTER, KEY, ref responseData);
                            if (result.IsOK == false)
                            {
                                break;
                            }

                            bool match = false;
                            int matchFile = 0;
                            // The first matching file wins, and its index also selects the chip
                            // type name appended to the status label.
                            for (int i = 0; i < flashFiles.Count; i++)
                            {
                                if ((responseData != null) &&
                                    (responseData.Length >= 5) &&
                                    (responseData[0] == flashFiles[i].Header.SiliconId[0]) &&
                                    (responseData[1] == flashFiles[i].Header.SiliconId[1]) &&
                                    (responseData[2] == flashFiles[i].Header.SiliconId[2]) &&
                                    (responseData[3] == flashFiles[i].Header.SiliconId[3]) &&
                                    (responseData[4] == flashFiles[i].Header.SiliconRevision))
                                {
                                    matchFile = i;
                                    match = true;
                                    if (toolStripLabel != null)
                                    {
                                        toolStripLabel.Text += FirmwareChipTypes.PSOC4_CHIP_TYPES[matchFile];
                                    }
                                    Application.DoEvents();
                                    break;
                                }
                            }
                            if (match)
                            {
                                if (result.IsOK == false)
                                {
                                    break;
                                }
                                // The bootloader revision in the file's identity record must equal
                                // the revision the device reported before it entered bootloader
                                // mode. A file without an identity record has null here.
                                if (flashFiles[matchFile].BootloaderRevision != deviceBootloaderRevision)
                                {
                                    result = new CyApiErr("Incompatible application...");
                                    break;
                                }
                                // A matched file with no records ends the update with result OK
                                // and no rows sent.
                                if (flashFiles[matchFile].Data.Count <= 0)
                                {
                                    break;
                                }
                                if (toolStripProgressBar != null)
                                {
                                    toolStripProgressBar.Minimum = 0;
                                    toolStripProgressBar.Maximum = flashFiles[matchFile].Data.Count;
                                    toolStripProgressBar.Value = 0;
                                }
                                foreach (FlashDataRecord record in flashFiles[matchFile].Data)
                                {
                                    // The first failed row stops programming, and the exit command
                                    // below is then skipped.
                                    if (result.IsNotOK)
                                    {
                                        break;
                                    }
                                    // Program-row data is the array ID, then the row number low
                                    // byte first, then the row data. Array 00 with file row 00 05
                                    // becomes packet bytes 00 05 00, followed by the data.
                                    packet = new byte[1 + record.RowNumber.Length + record.Data.Length];
                                    packet[0] = record.ArrayId;
                                    packet[1] = record.RowNumber[1];
                                    packet[2] = record.RowNumber[0];
                                    for (int i = 0; i < record.Data.Length; i++)
                                    {
                                        packet[3 + i] = record.Data[i];
                                    }
                                    responseData = null;
                                    result = BootloaderCommand(CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_PROGRAM_ROW, packet, ref responseData);
                                    if (result.IsOK)
                                    {
                                        if ((toolStripProgressBar != null) && (toolStripProgressBar.Value < toolStripProgressBar.Maximum))
                                        {
                                            toolStripProgressBar.Value++;
                                        }
                                    }
                                    else
                                    {
                                        if (toolStripProgressBar != null)
                                        {
                                            toolStripProgressBar.Value = 0;
                                        }
                                    }
                                }
                                if (result.IsOK)
                                {
                                    if (toolStripProgressBar != null)
                                    {
                                        toolStripProgressBar.Value = toolStripProgressBar.Maximum;
                                    }
                                    // The exit command carries one data byte of 0. A disconnect
                                    // right after it counts as success in BootloaderCommand.
                                    packet = new byte[1];
                                    packet[0] = 0; //application ID
                                    result = BootloaderCommand(CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_EXIT, packet, ref responseData);
                                }
                                // Runs whenever a file matched, whether programming succeeded or
                                // not, so callingForm must be non-null here.
                                callingForm.Refresh();
                            }
                            else
                            {
                                // Reached when no file's silicon ID and revision matched the enter
                                // reply.
                                result = new CyApiErr("Incompatible device...");
                            }
                            // Only the first service with the bootloader UUID is used, whatever
                            // the outcome.
                            break; // for all the service blocks
                        }
                    }
                }
            }
            else
            {
                result = new CyApiErr(Properties.Resources.error_FailedToConnectToThePeerDevice);
            }
            if (toolStripLabel != null)
            {
                toolStripLabel.Text = Properties.Resources.status_Disconnected;
            }
            // Runs on every path that gets this far. When the exit command saw the disconnect,
            // Connected is already false and this call does nothing.
            DisconnectFromPeer();
            if (result.IsNotOK)
            {
                // The message adds the device address and the bootloader revision last read from
                // the device.
                MessageBox.Show(result.Message +
                                "\r\nDevice address:" + Functions.FormatDeviceAddress(deviceAddress) +
                                "\r\nBootloader version:" + peerConnectionInfo.GenericInfo.BootloaderRevision,
                                Properties.Resources.caption_ConfigureDevices,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return result;
        }
        #endregion
    }
}
