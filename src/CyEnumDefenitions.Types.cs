namespace CT868BLEManagementTool
{
    public partial class CyEnumDefenitions
    {
        /// <summary>
        /// Bluetooth advertising data type codes.
        /// </summary>
        public enum BLE_ADVERTISEMENT_DATA_TYPES
        {
            FLAGS = 0x01,
            INCOMPLETE_16_BIT_SERVICE_UUID = 0x02,
            COMPLETE_16_BIT_SERVICE_UUID = 0x03,
            INCOMPLETE_32_BIT_SERVICE_UUID = 0x04,
            COMPLETE_32_BIT_SERVICE_UUID = 0x05,
            INCOMPLETE_128_BIT_SERVICE_UUID = 0x06,
            COMPLETE_128_BIT_SERVICE_UUID = 0x07,
            SHORTENED_LOCAL_NAME = 0x08,
            COMPLETE_LOCAL_NAME = 0x09,
            TX_POWER_LEVEL = 0x0A,
            DEVICE_ID = 0x10,
            SLAVE_CONNECTION_INTERVAL_RANGE = 0x12,
            SERVICE_SOLICITATION_16_BIT_UUID = 0x14,
            SERVICE_SOLICITATION_128_BIT_UUID = 0x15,
            SERVICE_DATA_16_BIT_UUID = 0x16,
            PUBLIC_TARGET_ADDRESS = 0x17,
            RANDOM_ADDRESS = 0x18,
            APPEARANCE = 0x19,
            ADVERTISING_INTERVAL = 0x1A,
            LE_BLUETOOTH_DEVICE_ADDRESS = 0x1B,
            LE_ROLE = 0x1C,
            SERVICE_SOLICITATION_32_BIT_UUID = 0x1F,
            SERVICE_DATA_32_BIT_UUID = 0x20,
            SERVICE_DATA_128_BIT_UUID = 0x21,
            URI = 0x24,
            MANUFACTURER_SPECIFIC_DATA = 0xFF
        }

        /// <summary>
        /// Bluetooth characteristic presentation format codes, and the tool's own codes, outside that range,
        /// for hex strings and raw byte arrays.
        /// </summary>
        public enum BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES
        {
            CYBLE_CPFD_BOOLEAN = 0x01,
            CYBLE_CPFD_UINT2 = 0x02,
            CYBLE_CPFD_UINT4 = 0x03,
            CYBLE_CPFD_UINT8 = 0x04,
            CYBLE_CPFD_UINT12 = 0x05,
            CYBLE_CPFD_UINT16 = 0x06,
            CYBLE_CPFD_UINT24 = 0x07,
            CYBLE_CPFD_UINT32 = 0x08,
            CYBLE_CPFD_UINT48 = 0x09,
            CYBLE_CPFD_UINT64 = 0x0A,
            CYBLE_CPFD_INT8 = 0x0C,
            CYBLE_CPFD_INT12 = 0x0D,
            CYBLE_CPFD_INT16 = 0x0E,
            CYBLE_CPFD_INT24 = 0x0F,
            CYBLE_CPFD_INT32 = 0x10,
            CYBLE_CPFD_INT48 = 0x11,
            CYBLE_CPFD_INT64 = 0x12,
            CYBLE_CPFD_UTF8_STRING = 0x19,
            CYBLE_CPFD_UTF16_STRING = 0x1A,
            CYBLE_CPFD_HEX_STRING_1 = 0xF1,
            CYBLE_CPFD_HEX_STRING_2 = 0xF2,
            CYBLE_CPFD_HEX_STRING_3 = 0xF3,
            CYBLE_CPFD_HEX_STRING_4 = 0xF4,
            CYBLE_BYTE_ARRAY = 0xFF
        }

        /// <summary>
        /// Standard 16-bit UUIDs of the device name and the Device Information strings.
        /// </summary>
        public enum BLE_GATT_CHAR_TYPE_UUIDS : ushort
        {
            CYBLE_UUID_CHAR_DEVICE_NAME = 0x2A00,
            CYBLE_UUID_CHAR_MODEL_NUMBER = 0x2A24,
            CYBLE_UUID_CHAR_FIRMWARE_REV = 0x2A26,
            CYBLE_UUID_CHAR_HARDWARE_REV = 0x2A27,
            CYBLE_UUID_CHAR_SOFTWARE_REV = 0x2A28,
            CYBLE_UUID_CHAR_MANUFACTURER_NAME = 0x2A29
        }

        /// <summary>
        /// Bootloader protocol codes: the command byte of a request, and the status byte of a response.
        /// </summary>
        public enum BLE_BOOTLOADER_COMMANDS_RESULTS : byte
        {
            BOOTLOADER_CMD_OK = 0x00,
            BOOTLOADER_CMD_ENTER = 0x38,
            BOOTLOADER_CMD_PROGRAM_ROW = 0x39,
            BOOTLOADER_CMD_EXIT = 0x3B
        }

        /// <summary>
        /// One entry of a settings table. CHAR is the storage handle; DESC the handle after it (the entry's
        /// user-description attribute, the same +1 layout as the bootloader's descriptor); SRV the storage handle
        /// too, so that an entry with storage 0 ends a table; FORMAT the fourth argument, null meaning text
        /// (CYBLE_CPFD_UTF8_STRING). Every entry is VISIBLE.
        /// </summary>
        public struct CTxxxxxx_DATA_HANDLE_STRUCT
        {
            public ushort SRV, CHAR, DESC;
            public BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES FORMAT;
            public bool VISIBLE;

            public CTxxxxxx_DATA_HANDLE_STRUCT(string description, int length, ushort storage, BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES? format)
            {
                SRV = storage;
                CHAR = storage;
                DESC = (ushort)(storage + 1);
                FORMAT = format ?? BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES.CYBLE_CPFD_UTF8_STRING;
                VISIBLE = true;
            }
        }
    }
}
