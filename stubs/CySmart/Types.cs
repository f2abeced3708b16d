// Stand-in for the dongle maker's API (namespaces CySmart.Common.Base and CySmart.DongleCommunicator.API),
// which no registry serves. This file holds its plain data types and enums: only the members the tool calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CySmart.Common.Base
{
    /// <summary>Result of an API call. The success result is one shared instance.</summary>
    public class CyApiErr
    {
        public static readonly CyApiErr OK = new CyApiErr();

        private readonly bool m_IsError;

        private CyApiErr()
        {
            Message = "OK";
        }

        public CyApiErr(string message)
        {
            Message = message;
            m_IsError = true;
        }

        public string Message { get; private set; }
        public bool IsOK { get { return !m_IsError; } }
        public bool IsNotOK { get { return m_IsError; } }
    }
}

namespace CySmart.DongleCommunicator.API
{
    public enum CyStatus : uint { CY_OK = 0 }
    public enum CyScanStatus { CY_SCAN_ON_GOING, CY_SCAN_STOP }
    public enum CyScanType { ACTIVE, PASSIVE }
    public enum CyBleAdvEventType
    {
        CY_BLE_ADV_IND, CY_BLE_ADV_DIRECT_IND, CY_BLE_ADV_SCAN_IND, CY_BLE_ADV_NONCONN_IND, CY_BLE_ADV_SCAN_RSP
    }
    public enum CyInitiatorAddrType { DEVICE_PUBLIC }
    public enum CyBleBdAddressType { DEVICE_PUBLIC }
    public enum CyScanInitiatorFilterPolicy { WHITE_LIST_NOT_IN_USE }
    public enum CyConnectionInitiatorFilterPolicy { WHITE_LIST_NOT_IN_USE }
    public enum CyDiscoveryType { GENERAL }
    public enum CyScanDuplicateFilterPolicy { DEVICE_DUPLICATE_FILTERING_DISABLED }
    public enum CySecurityLevel { CY_BLE_GAP_SEC_ENC_ONLY_MIN18_NO_MITM, CY_BLE_GAP_SEC_ENC_ONLY_MIN18_WITH_OOB }
    public enum CyPairingProperties { CY_BLE_GAP_NO_BONDING }

    public class CyDongleInfo
    {
        public enum CySmartDongleType { CY_PSOC4_BLE_ALPHA, CY_PSOC4_BLE_BETA, CY_PSOC4_BLE_PRODUCTION }

        public CyDongleInfo(string comPortName, CySmartDongleType dongleType)
        {
            COMPortName = comPortName;
            DongleType = dongleType;
        }

        public string COMPortName { get; private set; }
        public CySmartDongleType DongleType { get; private set; }
    }

    public class CyBleBdAddress
    {
        public CyBleBdAddress(ulong address, CyBleBdAddressType addressType)
        {
            Address = address;
        }

        public ulong Address { get; private set; }
    }

    /// <summary>A 16-bit or a 128-bit UUID; UUID128 is held least significant byte first.</summary>
    public class CyUUID
    {
        public CyUUID(ushort uuid16)
        {
            UUID16 = uuid16;
            IsUUID16Valid = true;
        }

        public CyUUID(byte[] uuid128)
        {
            UUID128 = uuid128;
        }

        public bool IsUUID16Valid { get; private set; }
        public ushort UUID16 { get; private set; }
        public byte[] UUID128 { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as CyUUID;
            return other != null && other.IsUUID16Valid == IsUUID16Valid &&
                   (IsUUID16Valid ? other.UUID16 == UUID16 : other.UUID128.SequenceEqual(UUID128));
        }

        public override int GetHashCode()
        {
            return UUID16;
        }
    }

    public class CyAdvertisementDataItem
    {
        public byte Type { get; set; }
        public int Length { get { return Data.Count; } }
        public List<byte> Data { get; set; }
    }

    public class CyAdvertisementData
    {
        /// <summary>Splits raw advertising data into its length-type-data items.</summary>
        public CyAdvertisementData(byte[] rawData)
        {
            RawData = rawData;
            Items = new List<CyAdvertisementDataItem>();
            for (int i = 0; i + 1 < rawData.Length && rawData[i] > 0 && i + 1 + rawData[i] <= rawData.Length; i += 1 + rawData[i])
            {
                Items.Add(new CyAdvertisementDataItem { Type = rawData[i + 1], Data = rawData.Skip(i + 2).Take(rawData[i] - 1).ToList() });
            }
        }

        public byte[] RawData { get; private set; }
        public List<CyAdvertisementDataItem> Items { get; private set; }
    }

    public class CyScanRecord
    {
        public CyBleBdAddress PeerDeviceAddress { get; set; }
        public CyBleBdAddress LocalDeviceAddress { get; set; }
        public sbyte RSSI { get; set; }
        public CyBleAdvEventType AdvertisementType { get; set; }
        public CyAdvertisementData AdvertisementData { get; set; }
    }

    public class CyScanResult
    {
        public List<CyScanRecord> ScanRecords { get; set; }
    }

    public class CyBleScanSettings
    {
        public CyBleScanSettings(CyScanType scanType, ushort scanInterval, ushort scanWindow, CyInitiatorAddrType addrType,
                                 CyScanInitiatorFilterPolicy filterPolicy, CyDiscoveryType discoveryType, ushort scanTimeout,
                                 CyScanDuplicateFilterPolicy duplicateFilterPolicy)
        {
        }
    }

    public class CyBleConnectionSettings
    {
        public CyBleConnectionSettings(ushort intervalMin, ushort intervalMax, ushort latency, ushort timeout,
                                       CyConnectionInitiatorFilterPolicy filterPolicy, CyInitiatorAddrType addrType,
                                       ushort scanTimeout, ushort supervisionTimeout, ushort scanInterval, ushort scanWindow)
        {
        }
    }

    public class CyConnectInfo
    {
        public CyConnectInfo(CyBleBdAddress address, CyBleConnectionSettings settings)
        {
            Address = address;
        }

        public CyBleBdAddress Address { get; private set; }
    }

    public class CyConnectResult
    {
        public ICyBleDevice Device { get; set; }
    }

    public class CyPairSettings
    {
        public CyPairSettings(CySecurityLevel securityLevel, bool bonding, byte keySize, CyPairingProperties properties)
        {
        }
    }

    public class CyGattCharacteristic
    {
    }

    public class CyGattDescriptor
    {
    }

    public class CyGattService
    {
        public CyUUID UUID { get; set; }
        public ushort StartHandle { get; set; }
        public ushort EndHandle { get; set; }
        public bool IsPrimaryService { get { return true; } }
        public List<CyGattCharacteristic> Characteristics { get; set; }
    }

    public class CyDiscoverCharacteristicsInfo
    {
        public CyDiscoverCharacteristicsInfo(ushort startHandle, ushort endHandle)
        {
            StartHandle = startHandle;
            EndHandle = endHandle;
        }

        public ushort StartHandle { get; private set; }
        public ushort EndHandle { get; private set; }
    }

    public class CyDiscoverDescriptorsInfo : CyDiscoverCharacteristicsInfo
    {
        public CyDiscoverDescriptorsInfo(ushort startHandle, ushort endHandle) : base(startHandle, endHandle)
        {
        }
    }

    public class CyDiscoverCharacteristicsResult
    {
        public List<CyGattCharacteristic> Characteristics { get; set; }
    }

    public class CyDiscoverDescriptorsResult
    {
        public List<CyGattDescriptor> Descriptors { get; set; }
    }

    public class CyGattExchangeMtuInfo
    {
        public CyGattExchangeMtuInfo(ushort clientMtu)
        {
            ClientMtu = clientMtu;
        }

        public ushort ClientMtu { get; private set; }
    }

    public class CyGattExchangeMtuResult
    {
        public ushort NegotiatedGattMtu { get; set; }
    }

    public class CyReadCharacteristicByUUIDInfo : CyDiscoverCharacteristicsInfo
    {
        public CyReadCharacteristicByUUIDInfo(CyUUID uuid, ushort startHandle, ushort endHandle) : base(startHandle, endHandle)
        {
            UUID = uuid;
        }

        public CyUUID UUID { get; private set; }
    }

    public class CyGattReadByUUIDRecord
    {
        public byte[] Value { get; set; }
    }

    public class CyGattReadByUUIDResult
    {
        public List<CyGattReadByUUIDRecord> Records { get; set; }
    }

    public class CyGattReadInfo
    {
        public CyGattReadInfo(ushort handle)
        {
            Handle = handle;
        }

        public ushort Handle { get; private set; }
    }

    public class CyGattReadResult
    {
        public byte[] Value { get; set; }
    }

    public class CyGattWriteInfo
    {
        public CyGattWriteInfo(ushort handle, byte[] value)
        {
            Handle = handle;
            Value = value;
        }

        public ushort Handle { get; private set; }
        public byte[] Value { get; private set; }
    }

    public class CyGattWriteResult
    {
    }

    public class CyCharacteristicChangedInfo
    {
        public ushort Handle { get; set; }
        public byte[] Value { get; set; }
    }
}
