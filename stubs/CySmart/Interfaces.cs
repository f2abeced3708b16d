// Stand-in for the dongle maker's API: the interfaces the tool calls and the callback types it implements.
// Every request answers through a callback, from another thread, after the call has returned.
using CySmart.Common.Base;

namespace CySmart.DongleCommunicator.API
{
    public interface ICySmartDongleCommunicator
    {
        ICyBleMgr BleMgr { get; }
    }

    public interface ICyBleMgr
    {
        CyApiErr RegisterBleMgrCallback(CyBleMgrCallback callback);
        CyApiErr StartScan(CyBleScanSettings settings, CyBleScanCallback callback);
        CyApiErr StopScan();
        CyApiErr Connect(CyConnectInfo connectInfo);
        CyApiErr CancelConnection(CyBleBdAddress address);
        CyApiErr Disconnect(ICyBleDevice device);
    }

    public interface ICyBleDevice
    {
        ICyGattClient GattClient { get; }
        CyApiErr RegisterCallback(CyBleDeviceCallback callback);
        CyApiErr Pair(CyPairSettings settings);
    }

    public interface ICyGattClient
    {
        CyApiErr RegisterCallback(CyGattClientCallback callback);
        CyApiErr DiscoverPrimaryServices(CyDiscoverPrimaryServicesCallback callback);
        CyApiErr DiscoverCharacteristics(CyDiscoverCharacteristicsInfo info, CyDiscoverCharacteristicsCallback callback);
        CyApiErr DiscoverDescriptors(CyDiscoverDescriptorsInfo info, CyDiscoverDescriptorsCallback callback);
        CyApiErr ExchangeMtu(CyGattExchangeMtuInfo info);
        CyApiErr ReadCharacteristicByUUID(CyReadCharacteristicByUUIDInfo info);
        CyApiErr ReadCharacteristic(CyGattReadInfo info);
        CyApiErr ReadLongCharacteristic(CyGattReadInfo info);
        CyApiErr WriteCharacteristic(CyGattWriteInfo info);
        CyApiErr WriteLongCharacteristic(CyGattWriteInfo info);
        CyApiErr WriteDescriptor(CyGattWriteInfo info);
        CyApiErr WriteLongDescriptor(CyGattWriteInfo info);
    }

    public abstract class CyBleMgrCallback
    {
        public virtual void OnConnected(CyConnectResult result, CyStatus status) { }
        public virtual void OnDisconnected(CyBleBdAddress address, CyStatus status) { }
        public virtual void OnConnectionCancelled(CyStatus status) { }
    }

    public abstract class CyBleScanCallback
    {
        public virtual void OnScanResult(CyScanResult result) { }
        public virtual void OnScanStatusChanged(CyScanStatus status) { }
    }

    public abstract class CyBleDeviceCallback
    {
        public virtual void OnPairingCompleted(CyStatus status) { }
    }

    public abstract class CyGattClientCallback
    {
        public virtual void OnGattMtuExchanged(CyGattExchangeMtuResult result, CyStatus status) { }
        public virtual void OnCharacteristicReadByUUID(CyGattReadByUUIDResult result, CyStatus status) { }
        public virtual void OnCharacteristicRead(CyGattReadResult result, CyStatus status) { }
        public virtual void OnCharacteristicWrite(CyGattWriteResult result, CyStatus status) { }
        public virtual void OnDescriptorWrite(CyGattWriteResult result, CyStatus status) { }
        public virtual void OnCharacteristicChanged(CyCharacteristicChangedInfo info) { }
    }

    public abstract class CyDiscoverPrimaryServicesCallback
    {
        public virtual void OnPrimaryServicesDiscovered(System.Collections.Generic.List<CyGattService> services, CyStatus status) { }
    }

    public abstract class CyDiscoverCharacteristicsCallback
    {
        public virtual void OnCharacteristicsDiscovered(CyDiscoverCharacteristicsResult result, CyStatus status) { }
    }

    public abstract class CyDiscoverDescriptorsCallback
    {
        public virtual void OnDescriptorsDiscovered(CyDiscoverDescriptorsResult result, CyStatus status) { }
    }
}
