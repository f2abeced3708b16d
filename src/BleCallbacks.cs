/*
 * Seven thin adapters subclass the CySmart dongle callback bases, and each override hands its
 * arguments on to one public Action field with the same signature, as the same objects and
 * unchanged. These fields are the only state here and the only link between the API and the rest
 * of the program. Nothing here queues, locks or switches threads. A handler therefore runs on the
 * thread that made the call, and must move any work on WinForms controls to the UI thread itself.
 * It also has to be in place before the call it waits for arrives, because nothing is held for a
 * handler set later.
 */
using System;
using System.Collections.Generic;
using CySmart.DongleCommunicator.API;

namespace CT868BLEManagementTool
{
    /// <summary>
    /// The dongle API calls these objects from its own thread. Each one passes the call on to the handler that
    /// BleDongle assigned for the request in progress; a call with no handler assigned is dropped.
    /// </summary>
    public class BleMgrCallback : CyBleMgrCallback
    {
        /// <summary>
        /// A plain public delegate field, not an event: assigning with = replaces the previous
        /// handler outright, while += would make both run on each call.
        /// </summary>
        public Action<CyConnectResult, CyStatus> ConnectionHandler;
        public Action<CyBleBdAddress, CyStatus> DisconnectionHandler;
        public Action<CyStatus> CancelConnectionHandler;

        public override void OnConnected(CyConnectResult result, CyStatus status)
        {
            // ?.Invoke reads the field once, so a handler set to null on another thread between
            // the test and the call cannot raise a NullReferenceException; a handler cleared just
            // after that read still gets this one call.
            ConnectionHandler?.Invoke(result, status);
        }

        public override void OnDisconnected(CyBleBdAddress address, CyStatus status)
        {
            DisconnectionHandler?.Invoke(address, status);
        }

        public override void OnConnectionCancelled(CyStatus status)
        {
            CancelConnectionHandler?.Invoke(status);
        }
    }

    public class BleScanCallback : CyBleScanCallback
    {
        public Action<CyScanResult> ScanResultHandler;
        public Action<CyScanStatus> ScanStatusChangedHandler;

        public override void OnScanResult(CyScanResult result)
        {
            ScanResultHandler?.Invoke(result);
        }

        public override void OnScanStatusChanged(CyScanStatus status)
        {
            ScanStatusChangedHandler?.Invoke(status);
        }
    }

    public class BleDeviceCallback : CyBleDeviceCallback
    {
        public Action<CyStatus> PairingHandler;

        public override void OnPairingCompleted(CyStatus status)
        {
            PairingHandler?.Invoke(status);
        }
    }

    /// <summary>
    /// CharacteristicWriteHandler and DescriptorWriteHandler take the same CyGattWriteResult type
    /// but are separate fields, so a descriptor write reaches only DescriptorWriteHandler.
    /// </summary>
    public class BleGattClientCallback : CyGattClientCallback
    {
        public Action<CyGattExchangeMtuResult, CyStatus> GattMtuExchangedHandler;
        public Action<CyGattReadByUUIDResult, CyStatus> CharacteristicReadByUUIDHandler;
        public Action<CyGattReadResult, CyStatus> CharacteristicReadHandler;
        public Action<CyGattWriteResult, CyStatus> CharacteristicWriteHandler;
        public Action<CyGattWriteResult, CyStatus> DescriptorWriteHandler;
        public Action<CyCharacteristicChangedInfo> CharacteristicChangedHandler;

        public override void OnGattMtuExchanged(CyGattExchangeMtuResult result, CyStatus status)
        {
            GattMtuExchangedHandler?.Invoke(result, status);
        }

        public override void OnCharacteristicReadByUUID(CyGattReadByUUIDResult result, CyStatus status)
        {
            CharacteristicReadByUUIDHandler?.Invoke(result, status);
        }

        public override void OnCharacteristicRead(CyGattReadResult result, CyStatus status)
        {
            CharacteristicReadHandler?.Invoke(result, status);
        }

        public override void OnCharacteristicWrite(CyGattWriteResult result, CyStatus status)
        {
            CharacteristicWriteHandler?.Invoke(result, status);
        }

        public override void OnDescriptorWrite(CyGattWriteResult result, CyStatus status)
        {
            DescriptorWriteHandler?.Invoke(result, status);
        }

        /// <summary>
        /// The only GATT notification here without a CyStatus argument; the handler gets just the
        /// change info.
        /// </summary>
        public override void OnCharacteristicChanged(CyCharacteristicChangedInfo info)
        {
            CharacteristicChangedHandler?.Invoke(info);
        }
    }

    public class BleDiscoverPrimaryServicesCallback : CyDiscoverPrimaryServicesCallback
    {
        /// <summary>
        /// The list reaches the handler as the very List object the API passed, with nothing
        /// filtered or copied on the way.
        /// </summary>
        public Action<List<CyGattService>, CyStatus> DiscoveredPrimaryServicesHandler;

        public override void OnPrimaryServicesDiscovered(List<CyGattService> services, CyStatus status)
        {
            DiscoveredPrimaryServicesHandler?.Invoke(services, status);
        }
    }

    public class BleDiscoverCharacteristicsCallback : CyDiscoverCharacteristicsCallback
    {
        public Action<CyDiscoverCharacteristicsResult, CyStatus> DiscoveredAllCharacteristicsHandler;

        public override void OnCharacteristicsDiscovered(CyDiscoverCharacteristicsResult result, CyStatus status)
        {
            DiscoveredAllCharacteristicsHandler?.Invoke(result, status);
        }
    }

    public class BleDiscoverDescriptorCallback : CyDiscoverDescriptorsCallback
    {
        public Action<CyDiscoverDescriptorsResult, CyStatus> DiscoveredDescriptorHandler;

        public override void OnDescriptorsDiscovered(CyDiscoverDescriptorsResult result, CyStatus status)
        {
            DiscoveredDescriptorHandler?.Invoke(result, status);
        }
    }
}
