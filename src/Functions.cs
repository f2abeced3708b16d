/*
 * Decodes BLE advertisement data from the CySmart dongle API into display text. FormatDataToString
 * renders one advertisement item as a name, a power value or a space-separated hex string, and
 * DetectIbeacon and DetectImessage search such a hex string for a fixed pattern.
 * GetAppleMessageInfo and GetValsavanMessageInfo read fixed byte positions of raw manufacturer
 * bytes. Both split a status byte into four flag bits and a type nibble, then map the device byte
 * through GetDeviceType and the nibble through GetMessageType. The class holds no state, and each
 * method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CySmart.DongleCommunicator.API;


namespace CT868BLEManagementTool
{
    static class Functions
    {
        #region Constants

        /// <summary>
        /// Both patterns use the lowercase, space-separated two-digit hex form that
        /// FormatDataToString builds for manufacturer data, so a plain substring search can find
        /// them.
        /// </summary>
        private const string BLE_IMESSAGE_UUID = "b0 fe 9d 40 a5 4a 42 d6 90 31 96 e8 e8 0b 7c 6b";
        private const string BLE_IBEACON_UUID = "b3 00 5a 65 8a d1 40 0b b2 4a 84 66 e3 5c 23 17";

        /// <summary>
        /// Every device type code is six characters long; the CTDOS and CTWUT codes end in a space
        /// to keep that width.
        /// </summary>
        public const string DEVICE_TYPE_HANDZENDER = "HANDZN";
        public const string DEVICE_TYPE_ROOKMELDER = "ROOKML";
        public const string DEVICE_TYPE_BEWEGINGSMELDER = "MOTION";
        public const string DEVICE_TYPE_DEURCONTACT = "DEURCN";
        public const string DEVICE_TYPE_TAFELALARM = "TAFELA";
        public const string DEVICE_TYPE_CONTACTZENDER = "CONTAC";
        public const string DEVICE_TYPE_WATERMELDER = "WATERM";
        public const string DEVICE_TYPE_WARMTEDETECTOR = "WARMTE";
        public const string DEVICE_TYPE_CO_MELDER = "COMELD";
        public const string DEVICE_TYPE_TREKKOORD = "TREKRD";
        public const string DEVICE_TYPE_WELZIJNSMELDER = "WELZYN";
        public const string DEVICE_TYPE_RESERVED = "RESRVD";
        public const string DEVICE_TYPE_VALDETECTOR = "VALDET";
        public const string DEVICE_TYPE_MOPASBT = "MOPSBT";
        public const string DEVICE_TYPE_USBDONGEL = "USBDNG";
        public const string DEVICE_TYPE_LOCATOR = "LOCATR";
        public const string DEVICE_TYPE_CTDOS = "CTDOS ";
        public const string DEVICE_TYPE_CTWUT = "CTWUT ";
        public const string DEVICE_TYPE_RECEIVER = "REC868";
        public const string DEVICE_TYPE_BEACON = "BEACON";
        public const string DEVICE_TYPE_UNKNOWN = "UNKNWN";

        public const string DEVICE_TYPE_GENERATION_0 = ".GEN0";
        public const string DEVICE_TYPE_GENERATION_1 = ".GEN1";
        public const string DEVICE_TYPE_GENERATION_2 = ".GEN2";

        public const string DEVICE_OPTION_ACCELERATION = ".A";
        public const string DEVICE_OPTION_RFID = ".R";

        /// <summary>
        /// GetMessageType returns these display names, one for each MESSAGE_TYPES member.
        /// </summary>
        public const string MESSAGE_TYPE_ALARM = "Alarm";
        public const string MESSAGE_TYPE_CONTROLEMELDING = "Controlemelding";
        public const string MESSAGE_TYPE_VALDETECTIE = "Valdetectie";
        public const string MESSAGE_TYPE_HEARTBEAT = "Heartbeat";
        public const string MESSAGE_TYPE_LFRFID = "Rfid";
        public const string MESSAGE_TYPE_POWERUP = "Powerup";
        public const string MESSAGE_TYPE_FAILSAFE = "Failsafe";
        public const string MESSAGE_TYPE_CONFIRM = "Bevestiging";
        public const string MESSAGE_TYPE_LBTSYNC = "Sync Rfid";

        /// <summary>
        /// Values are the low four bits of a status byte. Codes 4, 6, 7 and 12 to 15 have no
        /// member, and GetMessageType turns them into "UNKNOWN".
        /// </summary>
        public enum MESSAGE_TYPES
        {
            MESSAGE_TYPE_ALARM = 0,
            MESSAGE_TYPE_CONTROLEMELDING = 1,
            MESSAGE_TYPE_VALDETECTIE = 2,
            MESSAGE_TYPE_HEARTBEAT = 3,
            MESSAGE_TYPE_LFRFID = 5,
            MESSAGE_TYPE_POWERUP = 8,
            MESSAGE_TYPE_FAILSAFE = 9,
            MESSAGE_TYPE_CONFIRM = 10,
            MESSAGE_TYPE_LBTSYNC = 11
        }

        #endregion

        #region Structure

        /// <summary>
        /// Same shape as VALSAVAN_MESSAGE_INFO. The fields hold finished display text, and "n.a."
        /// means the value is not in the message.
        /// </summary>
        public struct APPLE_MESSAGE_INFO
        {
            public string DeviceType;
            public VALSAVAN_MESSAGE_STATUS MessageStatus;
            public string DeviceBatteryVoltage;
            public string DeviceTemperature;
        }

        /// <summary>
        /// GetValsavanMessageInfo returns this; the strings hold display text, with "n.a." where a
        /// value could not be read.
        /// </summary>
        public struct VALSAVAN_MESSAGE_INFO
        {
            public string DeviceType;
            public VALSAVAN_MESSAGE_STATUS MessageStatus;
            public string DeviceBatteryVoltage;
            public string DeviceTemperature;
        }

        /// <summary>
        /// Filled from one status byte: bit 7 goes to Status, bit 6 to LowBatt, bit 5 to Flag1 and
        /// bit 4 to Flag2, and the low nibble goes through GetMessageType to MessageType. For
        /// example, 0xC1 sets Status and LowBatt and gives "Controlemelding".
        /// </summary>
        public struct VALSAVAN_MESSAGE_STATUS
        {
            public bool Status;
            public bool LowBatt;
            public bool Flag1;
            public bool Flag2;
            public string MessageType;
        }

        #endregion

        /// <summary>
        /// Prints the low 48 bits as six colon-separated hex pairs, most significant first, and
        /// drops any higher bits; 0x112233445566 gives "11:22:33:44:55:66".
        /// </summary>
        public static string FormatDeviceAddress(ulong deviceAddress)
        {
            return ((deviceAddress >> 40) & 0xFF).ToString("X2") + ":" +
                   ((deviceAddress >> 32) & 0xFF).ToString("X2") + ":" +
                   ((deviceAddress >> 24) & 0xFF).ToString("X2") + ":" +
                   ((deviceAddress >> 16) & 0xFF).ToString("X2") + ":" +
                   ((deviceAddress >> 8) & 0xFF).ToString("X2") + ":" +
                   ((deviceAddress) & 0xFF).ToString("X2");
        }

        /// <summary>
        /// Uses only the low 24 bits, separated by dashes, so 0x112233445566 gives "44-55-66".
        /// </summary>
        public static string FormatDeviceCode(ulong deviceAddress)
        {
            return ((deviceAddress >> 16) & 0xFF).ToString("X2") + "-" +
                   ((deviceAddress >> 8) & 0xFF).ToString("X2") + "-" +
                   ((deviceAddress) & 0xFF).ToString("X2");
        }

        /// <summary>
        /// Invariant culture gives a plain minus sign, so -70 gives "-70 dBm".
        /// </summary>
        public static string FormatRssi(sbyte Rssi)
        {
            return Rssi.ToString(CultureInfo.InvariantCulture) + " dBm";
        }

        /// <summary>
        /// Renders one advertisement item as text according to its type; unlisted types give an
        /// empty string. Any exception, such as an index past the end of Data, is swallowed, and
        /// the text built up to that point is returned.
        /// </summary>
        public static string FormatDataToString(CyAdvertisementDataItem dataItem)
        {
            string stringDataValue = "";

            int i = 0;
            try
            {
                switch ((CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES) dataItem.Type)
                {
                        // Data is an ASCII text string
                    case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SHORTENED_LOCAL_NAME:
                    case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.COMPLETE_LOCAL_NAME:
                    case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.DEVICE_ID:
                        // Zero bytes are skipped rather than ending the text. Every other byte
                        // becomes the char with the same code, so values above 127 become Latin-1
                        // characters.
                        for (i = 0; i < dataItem.Length; i++)
                        {
                            if (dataItem.Data[i] > 0)
                                stringDataValue += Convert.ToChar(dataItem.Data[i]);
                        }
                        if (stringDataValue != "" && stringDataValue.Length > 0)
                            stringDataValue = stringDataValue.ToUpper();
                        break;

                        // Data is transmit power value
                    case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.TX_POWER_LEVEL:
                        // The first byte is read as signed, so 0xF4 gives "-12 dBm"; an empty Data
                        // array throws, and the catch returns an empty string.
                        stringDataValue = ((decimal) (sbyte) dataItem.Data[0]).ToString(CultureInfo.InvariantCulture) +
                                          " dBm";
                        break;

                        // Flags and manufacturer specific data as hex values
                    case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.FLAGS:
                    case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.MANUFACTURER_SPECIFIC_DATA:
                        i = 0;
                        // Each byte becomes two uppercase hex digits, with one space between bytes
                        // and none at the ends. For example, 0x02, 0x01, 0x06 gives "02 01 06",
                        // the same form as the patterns that DetectIbeacon and DetectImessage look
                        // for.
                        while (i < dataItem.Length)
                        {
                            if (stringDataValue.Length > 0)
                                stringDataValue += " ";
                            stringDataValue += dataItem.Data[i].ToString("X2");
                            ++i;
                        }
                        break;

                        // Other data types are not shown
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                
            }

            return stringDataValue;
        }

        /// <summary>
        /// Both sides are uppercased, so the match ignores case and finds the pattern anywhere in a
        /// longer hex string; a null argument throws NullReferenceException.
        /// </summary>
        public static bool DetectIbeacon(string ManfacturerDataSTring)
        {
            return ManfacturerDataSTring.ToUpper().Contains(BLE_IBEACON_UUID.ToUpper());
        }

        /// <summary>
        /// Same match as DetectIbeacon, but for the other fixed pattern.
        /// </summary>
        public static bool DetectImessage(string ManfacturerDataSTring)
        {
            return ManfacturerDataSTring.ToUpper().Contains(BLE_IMESSAGE_UUID.ToUpper());
        }

        /// <summary>
        /// Reads a fixed layout without bounds checks: byte 20 is the device type, and bytes 21 to
        /// 23 either repeat the low three bytes of the address or carry status, battery and
        /// temperature. A list shorter than 24 bytes throws ArgumentOutOfRangeException to the
        /// caller.
        /// </summary>
        public static APPLE_MESSAGE_INFO GetAppleMessageInfo(List<byte> manufacturerDataBytes, ulong addressRaw)
        {
            APPLE_MESSAGE_INFO appleMessageInfoResult = new APPLE_MESSAGE_INFO();

            appleMessageInfoResult.DeviceType = GetDeviceType(manufacturerDataBytes[20]);

            // Bytes 21, 22 and 23 form a 24-bit big-endian number, so 0x44, 0x55, 0x66 give
            // 0x445566.
            ulong address = (Convert.ToByte(manufacturerDataBytes[21]) * (ulong)65536) + (Convert.ToByte(manufacturerDataBytes[22]) * (ulong)256) + (Convert.ToByte(manufacturerDataBytes[23] * (ulong)1));
            // Only the low 24 bits of the address take part, so 0x112233445566 becomes 0x445566
            // and matches the example above; addressRaw is a value parameter, so the caller's
            // variable is unchanged.
            addressRaw = addressRaw & 0x00FFFFFF;

            // When the bytes equal the address, every field except DeviceType is set to false or
            // "n.a.".
            if (address == addressRaw)
            {
                appleMessageInfoResult.DeviceBatteryVoltage = "n.a.";
                appleMessageInfoResult.DeviceTemperature = "n.a.";

                appleMessageInfoResult.MessageStatus.Status = false;
                appleMessageInfoResult.MessageStatus.LowBatt = false;
                appleMessageInfoResult.MessageStatus.Flag1 = false;
                appleMessageInfoResult.MessageStatus.Flag2 = false;
                appleMessageInfoResult.MessageStatus.MessageType = "n.a.";
            }
            else
            {
                // Otherwise byte 21 is the status byte, split the same way as for
                // VALSAVAN_MESSAGE_STATUS.
                byte statusByte = manufacturerDataBytes[21];
                appleMessageInfoResult.MessageStatus.Status = (statusByte & 0x80) > 0;
                appleMessageInfoResult.MessageStatus.LowBatt = (statusByte & 0x40) > 0;
                appleMessageInfoResult.MessageStatus.Flag1 = (statusByte & 0x20) > 0;
                appleMessageInfoResult.MessageStatus.Flag2 = (statusByte & 0x10) > 0;
                appleMessageInfoResult.MessageStatus.MessageType = GetMessageType((MESSAGE_TYPES)(statusByte & 0x0F));
                
                // Rfid and Bevestiging messages are shown without battery or temperature, and
                // bytes 22 and 23 are not decoded for them.
                if (((MESSAGE_TYPES)(statusByte & 0x0F) == MESSAGE_TYPES.MESSAGE_TYPE_LFRFID) || ((MESSAGE_TYPES)(statusByte & 0x0F) == MESSAGE_TYPES.MESSAGE_TYPE_CONFIRM))
                {
                    appleMessageInfoResult.DeviceBatteryVoltage = "n.a.";
                    appleMessageInfoResult.DeviceTemperature = "n.a.";
                }
                else
                {
                    // Battery is byte 22 times 20 divided by 1000, so 150 gives "3". Temperature
                    // is byte 23 as an unsigned decimal, so it is never negative.
                    appleMessageInfoResult.DeviceBatteryVoltage = ((manufacturerDataBytes[22] * 20.0f) / 1000).ToString(CultureInfo.InvariantCulture);
                    appleMessageInfoResult.DeviceTemperature = manufacturerDataBytes[23].ToString(CultureInfo.InvariantCulture);                
                }
            }

            return appleMessageInfoResult;
        }

        /// <summary>
        /// Ten or more bytes allow the full layout, and Rfid or Bevestiging messages need only
        /// seven. With fewer bytes, the first missing index throws and the catch switches to a
        /// short layout that needs five bytes. Below five, everything is reset to "n.a." and false.
        /// </summary>
        public static VALSAVAN_MESSAGE_INFO GetValsavanMessageInfo(List<byte> manufacturerDataBytes)
        {
            VALSAVAN_MESSAGE_INFO valsavanMessageInfoResult = new VALSAVAN_MESSAGE_INFO();
            // Defaults are set first, so any field the try block does not reach still holds
            // "n.a.".
            valsavanMessageInfoResult.DeviceBatteryVoltage = "n.a.";
            valsavanMessageInfoResult.DeviceTemperature = "n.a.";
            valsavanMessageInfoResult.DeviceType = "n.a.";
            valsavanMessageInfoResult.MessageStatus = new VALSAVAN_MESSAGE_STATUS();
            valsavanMessageInfoResult.MessageStatus.Flag1 = false;
            valsavanMessageInfoResult.MessageStatus.Flag2 = false;
            valsavanMessageInfoResult.MessageStatus.LowBatt = false;
            valsavanMessageInfoResult.MessageStatus.MessageType = "";

            try
            {
                // Byte 6 is the device type and byte 5 the status byte, split as for
                // VALSAVAN_MESSAGE_STATUS.
                valsavanMessageInfoResult.DeviceType = GetDeviceType(manufacturerDataBytes[6]);

                byte statusByte = manufacturerDataBytes[5];
                valsavanMessageInfoResult.MessageStatus.Status = (statusByte & 0x80) > 0;
                valsavanMessageInfoResult.MessageStatus.LowBatt = (statusByte & 0x40) > 0;
                valsavanMessageInfoResult.MessageStatus.Flag1 = (statusByte & 0x20) > 0;
                valsavanMessageInfoResult.MessageStatus.Flag2 = (statusByte & 0x10) > 0;
                valsavanMessageInfoResult.MessageStatus.MessageType = GetMessageType((MESSAGE_TYPES)(statusByte & 0x0F));

                if(((MESSAGE_TYPES)(statusByte & 0x0F) == MESSAGE_TYPES.MESSAGE_TYPE_LFRFID) || ((MESSAGE_TYPES)(statusByte & 0x0F) == MESSAGE_TYPES.MESSAGE_TYPE_CONFIRM))
                {
                    valsavanMessageInfoResult.DeviceBatteryVoltage = "n.a.";
                    valsavanMessageInfoResult.DeviceTemperature = "n.a.";
                }
                else
                {
                    // Byte 7 holds the high four bits of two 12-bit values: its low nibble pairs
                    // with byte 8 for battery, and its high nibble pairs with byte 9 for
                    // temperature. Battery is the value times 3 divided by 1280, so byte 7 0x55
                    // and byte 8 0x00 give 0x500 = 1280 and "3".
                    double part1Value = manufacturerDataBytes[7] & 0x0F;
                    double part2Value = manufacturerDataBytes[8];
                    double combinedValue = (part1Value * 256) + part2Value;
                    combinedValue *= 3;
                    combinedValue /= 1280;
                    valsavanMessageInfoResult.DeviceBatteryVoltage = combinedValue.ToString("0.##", CultureInfo.InvariantCulture); //"V";

                    // Temperature is the value times 568 divided by 2560, minus 297. Byte 7 0x55
                    // and byte 9 0xAB give 0x5AB = 1451, then 321.94 - 297, shown as "24.94"
                    // because "0.##" keeps at most two decimals.
                    part1Value = manufacturerDataBytes[7] >> 4;
                    part2Value = manufacturerDataBytes[9];
                    combinedValue = (part1Value * 256) + part2Value;
                    combinedValue *= 568;
                    combinedValue /= 2560;
                    combinedValue -= 297;
                    valsavanMessageInfoResult.DeviceTemperature = combinedValue.ToString("0.##", CultureInfo.InvariantCulture);//"°C";
                }
            }
            catch (Exception)
            {
                // Reached when a needed index is missing. The message is shown as a heartbeat,
                // battery is byte 2 times 0.02, and temperature is byte 4 as a whole number.
                // DeviceType and the flags keep whatever the try block set before it threw, so
                // they stay "n.a." and false only if byte 6 was missing.
                try
                {
                    valsavanMessageInfoResult.MessageStatus.MessageType = GetMessageType(MESSAGE_TYPES.MESSAGE_TYPE_HEARTBEAT);
                    valsavanMessageInfoResult.DeviceBatteryVoltage = (manufacturerDataBytes[2] * 0.02f).ToString("0.##", CultureInfo.InvariantCulture);
                    valsavanMessageInfoResult.DeviceTemperature = manufacturerDataBytes[4].ToString("0.##", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // With fewer than five bytes, every field returns to its starting value,
                    // Status included.
                    valsavanMessageInfoResult.DeviceBatteryVoltage = "n.a.";
                    valsavanMessageInfoResult.DeviceTemperature = "n.a.";
                    valsavanMessageInfoResult.DeviceType = "n.a.";
                    valsavanMessageInfoResult.MessageStatus = new VALSAVAN_MESSAGE_STATUS();
                    valsavanMessageInfoResult.MessageStatus.Flag1 = false;
                    valsavanMessageInfoResult.MessageStatus.Flag2 = false;
                    valsavanMessageInfoResult.MessageStatus.LowBatt = false;
                    valsavanMessageInfoResult.MessageStatus.MessageType = "";
                }
            }

            return valsavanMessageInfoResult;
        }

        /// <summary>
        /// Maps device bytes 0 to 18 to the six-character codes above; any other byte gives
        /// "UNKNWN".
        /// </summary>
        public static string GetDeviceType(byte deviceByte)
        {
            try
            {
                switch (deviceByte)
                {
                    // Hand-zender (1-knop)
                    case 0:
                        return DEVICE_TYPE_HANDZENDER;
                    // Rookmelder
                    case 1:
                        return DEVICE_TYPE_ROOKMELDER;
                    // Bewegingssensor
                    case 2:
                        return DEVICE_TYPE_BEWEGINGSMELDER;
                    // Deurcontact
                    case 3:
                        return DEVICE_TYPE_DEURCONTACT;
                    // Tafelalarm
                    case 4:
                        return DEVICE_TYPE_TAFELALARM;
                    // Bistabiele contactingang
                    case 5:
                        return DEVICE_TYPE_CONTACTZENDER;
                    // Watermelder
                    case 6:
                        return DEVICE_TYPE_WATERMELDER;
                    // Warmte-melder
                    case 7:
                        return DEVICE_TYPE_WARMTEDETECTOR;
                    // CO-melder
                    case 8:
                        return DEVICE_TYPE_CO_MELDER;
                    // Trekkoordschakelaar
                    case 9:
                        return DEVICE_TYPE_TREKKOORD;
                    // Welzijnsmelder
                    case 10:
                        return DEVICE_TYPE_WELZIJNSMELDER;
                    // Reserved
                    case 11:
                        return DEVICE_TYPE_RESERVED;
                    // Valdetector
                    case 12:
                        return DEVICE_TYPE_VALDETECTOR;
                    // MOPAS BT protocol
                    case 13:
                        return DEVICE_TYPE_MOPASBT;
                    // USB dongle
                    case 14:
                        return DEVICE_TYPE_USBDONGEL;
                    // Locator
                    case 15:
                        return DEVICE_TYPE_LOCATOR;
                    // C.T.DOS
                    case 16:
                        return DEVICE_TYPE_CTDOS;
                    // iBeacon
                    case 17:
                        return DEVICE_TYPE_BEACON;
                    // Receiver
                    case 18:
                        return DEVICE_TYPE_RECEIVER;
                    // default
                    default:
                        return DEVICE_TYPE_UNKNOWN;
                }
            }
            catch (Exception)
            {
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Turns a type nibble into its display name; values with no MESSAGE_TYPES member give
        /// "UNKNOWN".
        /// </summary>
        public static string GetMessageType(MESSAGE_TYPES messageByte)
        {
            try
            {
                switch (messageByte)
                {
                    // Alarmmelding
                    case MESSAGE_TYPES.MESSAGE_TYPE_ALARM:
                        return MESSAGE_TYPE_ALARM;
                    // Controlemelding
                    case MESSAGE_TYPES.MESSAGE_TYPE_CONTROLEMELDING:
                        return MESSAGE_TYPE_CONTROLEMELDING;
                    // Valdetectie melding
                    case MESSAGE_TYPES.MESSAGE_TYPE_VALDETECTIE:
                        return MESSAGE_TYPE_VALDETECTIE;
                    // Heartbeat melding
                    case MESSAGE_TYPES.MESSAGE_TYPE_HEARTBEAT:
                        return MESSAGE_TYPE_HEARTBEAT;
                    // LF RFID melding
                    case MESSAGE_TYPES.MESSAGE_TYPE_LFRFID:
                        return MESSAGE_TYPE_LFRFID;
                    // Power-up melding
                    case MESSAGE_TYPES.MESSAGE_TYPE_POWERUP:
                        return MESSAGE_TYPE_POWERUP;
                    // Failsafe melding
                    case MESSAGE_TYPES.MESSAGE_TYPE_FAILSAFE:
                        return MESSAGE_TYPE_FAILSAFE;
                    // Bevestiging
                    case MESSAGE_TYPES.MESSAGE_TYPE_CONFIRM:
                        return MESSAGE_TYPE_CONFIRM;
                    // Sync LBT Tag bussgnaal melding
                    case MESSAGE_TYPES.MESSAGE_TYPE_LBTSYNC:
                        return MESSAGE_TYPE_LBTSYNC;
                    // default
                    default:
                        return "UNKNOWN";
                }
            }
            catch (Exception)
            {
                return "UNKNOWN";
            }
        }

    }
}
