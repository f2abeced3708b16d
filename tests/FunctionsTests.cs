/*
 * Unit tests for the static Functions helpers that turn raw advertisement bytes into text and
 * message details: formatting of single advertisement data items, UUID detection in hex text, and
 * decoding of two payload layouts, including what they return for short payloads.
 */
using System.Collections.Generic;
using System.Linq;
using CT868BLEManagementTool;
using CySmart.DongleCommunicator.API;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CT868BLEManagementTool.Tests
{
    public class FunctionsTests
    {
        private const string IBEACON_UUID = "B3 00 5A 65 8A D1 40 0B B2 4A 84 66 E3 5C 23 17";
        private const string IMESSAGE_UUID = "B0 FE 9D 40 A5 4A 42 D6 90 31 96 E8 E8 0B 7C 6B";

        /// <summary>
        /// Each case is a type byte plus data bytes and the expected text. 0xF4 as a signed byte is
        /// -12, hence "-12 dBm". The name bytes are ASCII "ct", a zero byte and "b", and the
        /// expected "CTB" shows the zero dropped and the letters upper-cased. Type 0xFF gives
        /// spaced upper-case hex, type 0x16 gives an empty string, and empty data gives an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData(0x09, new byte[] { 0x63, 0x74, 0x00, 0x62 }, "CTB")]
        [InlineData(0x0A, new byte[] { 0xF4 }, "-12 dBm")]
        [InlineData(0xFF, new byte[] { 0x4C, 0x00, 0x02 }, "4C 00 02")]
        [InlineData(0x16, new byte[] { 0x01 }, "")]
        [InlineData(0x0A, new byte[0], "")]
        public void FormatDataToString_FormatsEachAdvertisementType(byte type, byte[] data, string expected)
        {
            var item = new CyAdvertisementDataItem { Type = type, Data = data.ToList() };

            Assert.Equal(expected, Functions.FormatDataToString(item));
        }

        [Fact]
        public void DetectIbeaconAndImessage_FindTheirUuidInTheHexText()
        {
            // The lower-cased UUID still counts as a match, so detection ignores case.
            string ibeacon = "4C 00 02 15 " + IBEACON_UUID.ToLower() + " 11 03";
            string imessage = "4C 00 02 15 " + IMESSAGE_UUID + " 11 03";

            Assert.True(Functions.DetectIbeacon(ibeacon));
            Assert.False(Functions.DetectImessage(ibeacon));
            Assert.True(Functions.DetectImessage(imessage));
            // With the spaces removed the UUID is no longer found, so detection depends on the
            // spaced hex form.
            Assert.False(Functions.DetectIbeacon(imessage.Replace(" ", "")));
        }

        /// <summary>
        /// Builds a 25-byte payload: 20 zero bytes, the device type at index 20, the three given
        /// bytes at indexes 21 to 23, and 0xC5 at index 24.
        /// </summary>
        private static List<byte> AppleBytes(byte deviceType, byte b21, byte b22, byte b23)
        {
            var bytes = new List<byte>(new byte[20]);
            bytes.AddRange(new[] { deviceType, b21, b22, b23, (byte)0xC5 });
            return bytes;
        }

        [Fact]
        public void GetAppleMessageInfo_DecodesStatusBatteryAndTemperature()
        {
            var info = Functions.GetAppleMessageInfo(AppleBytes(17, 0xC3, 165, 21), 0x00A050000001);

            Assert.Equal(Functions.DEVICE_TYPE_BEACON, info.DeviceType);
            Assert.True(info.MessageStatus.Status);
            Assert.True(info.MessageStatus.LowBatt);
            Assert.False(info.MessageStatus.Flag1);
            Assert.Equal(Functions.MESSAGE_TYPE_HEARTBEAT, info.MessageStatus.MessageType);
            Assert.Equal("3.3", info.DeviceBatteryVoltage);
            Assert.Equal("21", info.DeviceTemperature);
        }

        [Fact]
        public void GetAppleMessageInfo_AddressEchoOrRfidCarriesNoValues()
        {
            // The three bytes 0x12 0x34 0x56 equal the last three bytes of the address, and that
            // payload yields "n.a." for message type and battery; the rfid payload with different
            // bytes gets a message type but still no values.
            var echo = Functions.GetAppleMessageInfo(AppleBytes(2, 0x12, 0x34, 0x56), 0x00A050123456);
            var rfid = Functions.GetAppleMessageInfo(AppleBytes(2, 0x25, 150, 30), 0x00A050123456);

            Assert.Equal(Functions.DEVICE_TYPE_BEWEGINGSMELDER, echo.DeviceType);
            Assert.Equal("n.a.", echo.MessageStatus.MessageType);
            Assert.Equal("n.a.", echo.DeviceBatteryVoltage);
            Assert.Equal(Functions.MESSAGE_TYPE_LFRFID, rfid.MessageStatus.MessageType);
            Assert.True(rfid.MessageStatus.Flag1);
            Assert.Equal("n.a.", rfid.DeviceBatteryVoltage);
            Assert.Equal("n.a.", rfid.DeviceTemperature);
        }

        [Fact]
        public void GetAppleMessageInfo_ThrowsOnAShortPayload()
        {
            // A 23-byte list has no index 23, and the test expects the list indexer's
            // ArgumentOutOfRangeException to surface instead of a fallback result.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => Functions.GetAppleMessageInfo(new List<byte>(new byte[23]), 0));
        }

        [Fact]
        public void GetValsavanMessageInfo_DecodesTheFullPayload()
        {
            // A full 10-byte payload: the expected device type, flags, voltage and temperature are
            // fixed by this test.
            var info = Functions.GetValsavanMessageInfo(new List<byte> { 0x50, 0xA0, 0, 0, 0, 0x63, 17, 0x54, 0x40, 0x80 });

            Assert.Equal(Functions.DEVICE_TYPE_BEACON, info.DeviceType);
            Assert.True(info.MessageStatus.LowBatt);
            Assert.True(info.MessageStatus.Flag1);
            Assert.Equal(Functions.MESSAGE_TYPE_HEARTBEAT, info.MessageStatus.MessageType);
            Assert.Equal("2.55", info.DeviceBatteryVoltage);
            Assert.Equal("15.4", info.DeviceTemperature);
        }

        [Fact]
        public void GetValsavanMessageInfo_ShortPayloadsFallBack()
        {
            // An 8-byte payload still yields flags, message type and values, while a 4-byte one
            // gives "n.a.", false and an empty message type.
            var partial = Functions.GetValsavanMessageInfo(new List<byte> { 0, 0, 150, 0, 25, 0x40, 99, 0x54 });
            var tiny = Functions.GetValsavanMessageInfo(new List<byte> { 0, 0, 150, 0 });

            Assert.Equal(Functions.DEVICE_TYPE_UNKNOWN, partial.DeviceType);
            Assert.True(partial.MessageStatus.LowBatt);
            Assert.Equal(Functions.MESSAGE_TYPE_HEARTBEAT, partial.MessageStatus.MessageType);
            Assert.Equal("3", partial.DeviceBatteryVoltage);
            Assert.Equal("25", partial.DeviceTemperature);
            Assert.Equal("n.a.", tiny.DeviceType);
            Assert.False(tiny.MessageStatus.LowBatt);
            Assert.Equal("", tiny.MessageStatus.MessageType);
            Assert.Equal("n.a.", tiny.DeviceBatteryVoltage);
        }
    }
}
