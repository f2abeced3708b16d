// Stand-in for the dongle maker's API: a dongle with the beacons of the peers file (Air.cs) in range. It scans,
// connects, pairs and serves each peer's attribute table. Every request is answered through the callback from
// another thread a few milliseconds after the call has returned; a connect to an address not in range gets no
// answer, as with a real dongle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CySmart.Common.Base;

namespace CySmart.DongleCommunicator.API
{
    public class CySmartDongleMgr
    {
        private static readonly CySmartDongleMgr s_Instance = new CySmartDongleMgr();

        public static CySmartDongleMgr GetInstance()
        {
            return s_Instance;
        }

        public CyApiErr TryGetCySmartDongleCommunicator(CyDongleInfo dongleInfo, out ICySmartDongleCommunicator communicator)
        {
            communicator = new Communicator();
            return CyApiErr.OK;
        }

        public void CloseCommunicator(ICySmartDongleCommunicator communicator)
        {
            var dongle = communicator as Communicator;
            if (dongle != null)
            {
                dongle.Close();
            }
        }
    }

    internal class Communicator : ICySmartDongleCommunicator, ICyBleMgr
    {
        const int ANSWER_DELAY = 5, ADVERTISING_INTERVAL = 250;
        const ulong DONGLE_ADDRESS = 0x0050C2000001;
        public const CyStatus ATTRIBUTE_NOT_FOUND = (CyStatus)0xFE0A, INVALID_HANDLE = (CyStatus)0xFE0D;

        private readonly object m_Gate = new object();
        private CyBleMgrCallback m_ManagerCallback;
        private CyBleScanCallback m_ScanCallback;
        private bool m_Scanning;
        private int m_Scan;
        private Link m_Link;

        public ICyBleMgr BleMgr { get { return this; } }

        public static void Later(Action answer)
        {
            new Thread(() => { Thread.Sleep(ANSWER_DELAY); answer(); }) { IsBackground = true }.Start();
        }

        public CyApiErr RegisterBleMgrCallback(CyBleMgrCallback callback)
        {
            m_ManagerCallback = callback;
            return CyApiErr.OK;
        }

        public CyApiErr StartScan(CyBleScanSettings settings, CyBleScanCallback callback)
        {
            lock (m_Gate)
            {
                if (m_Scanning)
                {
                    return new CyApiErr("A scan is already running");
                }
                m_Scanning = true;
                m_ScanCallback = callback;
                int scan = ++m_Scan;
                new Thread(() => Scan(scan)) { IsBackground = true }.Start();
            }
            return CyApiErr.OK;
        }

        /// <summary>Reports the scan as going, then every peer not connected advertises a few times a second.</summary>
        private void Scan(int scan)
        {
            Thread.Sleep(ANSWER_DELAY);
            m_ScanCallback.OnScanStatusChanged(CyScanStatus.CY_SCAN_ON_GOING);
            while (true)
            {
                foreach (Peer peer in Air.Peers())
                {
                    lock (m_Gate)
                    {
                        if (!m_Scanning || scan != m_Scan)
                        {
                            return;
                        }
                        if (!peer.Connected)
                        {
                            m_ScanCallback.OnScanResult(new CyScanResult { ScanRecords = new List<CyScanRecord> { new CyScanRecord
                            {
                                PeerDeviceAddress = new CyBleBdAddress(peer.Address, CyBleBdAddressType.DEVICE_PUBLIC),
                                LocalDeviceAddress = new CyBleBdAddress(DONGLE_ADDRESS, CyBleBdAddressType.DEVICE_PUBLIC),
                                RSSI = peer.Rssi,
                                AdvertisementType = CyBleAdvEventType.CY_BLE_ADV_IND,
                                AdvertisementData = new CyAdvertisementData(peer.Advertisement)
                            } } });
                        }
                    }
                }
                Thread.Sleep(ADVERTISING_INTERVAL);
            }
        }

        public CyApiErr StopScan()
        {
            lock (m_Gate)
            {
                if (!m_Scanning)
                {
                    return new CyApiErr("No scan is running");
                }
                m_Scanning = false;
            }
            Later(() => m_ScanCallback.OnScanStatusChanged(CyScanStatus.CY_SCAN_STOP));
            return CyApiErr.OK;
        }

        public CyApiErr Connect(CyConnectInfo connectInfo)
        {
            Peer peer = Air.Peers().FirstOrDefault(p => p.Address == connectInfo.Address.Address);
            if (peer != null)
            {
                // A link whose answer came after the caller gave up is dropped first.
                if (m_Link != null && m_Link.Peer == peer)
                {
                    m_Link.Close();
                }
                peer.Connected = true;
                Later(() =>
                {
                    m_Link = new Link(this, peer);
                    m_ManagerCallback.OnConnected(new CyConnectResult { Device = m_Link }, CyStatus.CY_OK);
                });
            }
            return CyApiErr.OK;
        }

        public CyApiErr CancelConnection(CyBleBdAddress address)
        {
            Later(() => m_ManagerCallback.OnConnectionCancelled(CyStatus.CY_OK));
            return CyApiErr.OK;
        }

        public CyApiErr Disconnect(ICyBleDevice device)
        {
            var link = device as Link;
            if (link == null || link.Closed)
            {
                return new CyApiErr("The device is not connected");
            }
            Later(() => Drop(link));
            return CyApiErr.OK;
        }

        /// <summary>The link ends, from either side, and the manager hears of it.</summary>
        public void Drop(Link link)
        {
            link.Close();
            m_ManagerCallback.OnDisconnected(new CyBleBdAddress(link.Peer.Address, CyBleBdAddressType.DEVICE_PUBLIC), CyStatus.CY_OK);
        }

        public void Close()
        {
            lock (m_Gate)
            {
                m_Scanning = false;
            }
            if (m_Link != null)
            {
                m_Link.Close();
            }
        }
    }

    /// <summary>A connection to one peer: the device and its GATT client.</summary>
    internal class Link : ICyBleDevice, ICyGattClient
    {
        const ushort PEER_MTU = 512;
        static readonly CyUUID BOOTLOADER_COMMAND_UUID = new CyUUID(new byte[] { 0x1B, 0xC5, 0xD5, 0xA5, 0x02, 0x00, 0xF4, 0xAB, 0xE4, 0x11, 0xCE, 0xF8, 0x01, 0x00, 0x06, 0x00 });

        private readonly Communicator m_Dongle;
        private CyBleDeviceCallback m_DeviceCallback;
        private CyGattClientCallback m_GattCallback;

        public Link(Communicator dongle, Peer peer)
        {
            m_Dongle = dongle;
            Peer = peer;
        }

        public Peer Peer { get; private set; }
        public bool Closed { get; private set; }
        public ICyGattClient GattClient { get { return this; } }

        public void Close()
        {
            if (!Closed)
            {
                Closed = true;
                Peer.LinkDropped();
            }
        }

        private CyApiErr Answer(Action answer)
        {
            if (Closed)
            {
                return new CyApiErr("The device is not connected");
            }
            Communicator.Later(answer);
            return CyApiErr.OK;
        }

        public CyApiErr RegisterCallback(CyBleDeviceCallback callback)
        {
            m_DeviceCallback = callback;
            return CyApiErr.OK;
        }

        public CyApiErr RegisterCallback(CyGattClientCallback callback)
        {
            m_GattCallback = callback;
            return CyApiErr.OK;
        }

        public CyApiErr Pair(CyPairSettings settings)
        {
            return Answer(() => m_DeviceCallback.OnPairingCompleted(CyStatus.CY_OK));
        }

        public CyApiErr DiscoverPrimaryServices(CyDiscoverPrimaryServicesCallback callback)
        {
            List<CyGattService> services = Peer.Table.Discover();
            return Answer(() => callback.OnPrimaryServicesDiscovered(services, CyStatus.CY_OK));
        }

        public CyApiErr DiscoverCharacteristics(CyDiscoverCharacteristicsInfo info, CyDiscoverCharacteristicsCallback callback)
        {
            var characteristics = Peer.Table.InRange(info.StartHandle, info.EndHandle).Where(a => a.UUID != null)
                                  .Select(a => new CyGattCharacteristic()).ToList();
            return Answer(() => callback.OnCharacteristicsDiscovered(new CyDiscoverCharacteristicsResult { Characteristics = characteristics }, CyStatus.CY_OK));
        }

        public CyApiErr DiscoverDescriptors(CyDiscoverDescriptorsInfo info, CyDiscoverDescriptorsCallback callback)
        {
            var descriptors = Peer.Table.InRange(info.StartHandle, info.EndHandle).Where(a => a.UUID == null)
                              .Select(a => new CyGattDescriptor()).ToList();
            return Answer(() => callback.OnDescriptorsDiscovered(new CyDiscoverDescriptorsResult { Descriptors = descriptors }, CyStatus.CY_OK));
        }

        public CyApiErr ExchangeMtu(CyGattExchangeMtuInfo info)
        {
            var result = new CyGattExchangeMtuResult { NegotiatedGattMtu = Math.Min(info.ClientMtu, PEER_MTU) };
            return Answer(() => m_GattCallback.OnGattMtuExchanged(result, CyStatus.CY_OK));
        }

        public CyApiErr ReadCharacteristicByUUID(CyReadCharacteristicByUUIDInfo info)
        {
            var records = Peer.Table.InRange(info.StartHandle, info.EndHandle).Where(a => info.UUID.Equals(a.UUID))
                          .Select(a => new CyGattReadByUUIDRecord { Value = a.Value.ToArray() }).ToList();
            return Answer(() => m_GattCallback.OnCharacteristicReadByUUID(new CyGattReadByUUIDResult { Records = records },
                                                                           records.Count > 0 ? CyStatus.CY_OK : Communicator.ATTRIBUTE_NOT_FOUND));
        }

        public CyApiErr ReadCharacteristic(CyGattReadInfo info)
        {
            Attribute attribute = Peer.Table.Find(info.Handle);
            var result = new CyGattReadResult { Value = attribute == null ? null : attribute.Value.ToArray() };
            return Answer(() => m_GattCallback.OnCharacteristicRead(result, attribute == null ? Communicator.INVALID_HANDLE : CyStatus.CY_OK));
        }

        public CyApiErr ReadLongCharacteristic(CyGattReadInfo info)
        {
            return ReadCharacteristic(info);
        }

        public CyApiErr WriteCharacteristic(CyGattWriteInfo info)
        {
            return Write(info, false);
        }

        public CyApiErr WriteLongCharacteristic(CyGattWriteInfo info)
        {
            return Write(info, false);
        }

        public CyApiErr WriteDescriptor(CyGattWriteInfo info)
        {
            return Write(info, true);
        }

        public CyApiErr WriteLongDescriptor(CyGattWriteInfo info)
        {
            return Write(info, true);
        }

        /// <summary>
        /// Stores the value unless the attribute is locked; a write to the boot-mode setting or to the bootloader's
        /// command characteristic is handled by the peer, whose answer comes as a notification when the
        /// characteristic's configuration descriptor (the next handle) has notifications on.
        /// </summary>
        private CyApiErr Write(CyGattWriteInfo info, bool descriptor)
        {
            if (Closed)
            {
                return new CyApiErr("The device is not connected");
            }
            Attribute attribute = Peer.Table.Find(info.Handle);
            CyStatus status = attribute == null ? Communicator.INVALID_HANDLE : CyStatus.CY_OK;
            byte[] notification = null;
            bool exit = false;
            if (!Peer.InBootloader && info.Handle == Peer.BootModeHandle)
            {
                Peer.WriteBootMode(info.Value);
                status = CyStatus.CY_OK;
            }
            else if (attribute != null && !attribute.Locked)
            {
                attribute.Value = info.Value.ToArray();
            }
            if (attribute != null && Peer.InBootloader && BOOTLOADER_COMMAND_UUID.Equals(attribute.UUID))
            {
                notification = Peer.BootloaderCommand(info.Value, out exit);
                Attribute configuration = Peer.Table.Find((ushort)(info.Handle + 1));
                if (configuration == null || configuration.Value.Length == 0 || (configuration.Value[0] & 1) == 0)
                {
                    notification = null;
                }
            }
            if (exit)
            {
                Closed = true;
            }
            Communicator.Later(() =>
            {
                var result = new CyGattWriteResult();
                if (descriptor)
                {
                    m_GattCallback.OnDescriptorWrite(result, status);
                }
                else
                {
                    m_GattCallback.OnCharacteristicWrite(result, status);
                }
                if (notification != null)
                {
                    m_GattCallback.OnCharacteristicChanged(new CyCharacteristicChangedInfo { Handle = info.Handle, Value = notification });
                }
                if (exit)
                {
                    m_Dongle.Drop(this);
                }
            });
            return CyApiErr.OK;
        }
    }
}
