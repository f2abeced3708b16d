/*
 * Tests BleDongle's bootloader packet helpers and its firmware-image reader against values worked
 * out by hand. The packet tests build BootloaderPacketInfo values and fill in the checksum with
 * BootLoaderCalculateChecksum. They turn each packet into bytes with ConvertPacketInfoToByteArray
 * and parse those bytes back with ConvertByteArrayIntoPacketInfo. That parser must throw
 * ArgumentException on input too short for its fixed bytes plus the declared data. The firmware
 * tests run ReadFirmwareInfo over every image of the two beacon tables, over an image that yields
 * no model and over a null image.
 */
using System;
using System.Collections.Generic;
using CT868BLEManagementTool;
using Xunit;

namespace CT868BLEManagementTool.Tests
{
    public class BootloaderTests
    {
        [Fact]
        public void Checksum_IsTheTwosComplementOfTheByteSum()
        {
            var empty = new BleDongle.BootloaderPacketInfo { CommandResult = (CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS)0x10 };
            var withData = new BleDongle.BootloaderPacketInfo
            {
                CommandResult = CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_ENTER,
                Data = new byte[] { 0xFF, 0xFF },
                DataLength = 2
            };

            // 0xFFEF is 0x10000 minus 0x11, the sum of the start byte 0x01, command 0x10 and two
            // zero length bytes; Data is left null here. The second expectation comes the same
            // way: 0x10000 − 0x0239 = 0xFDC7.
            Assert.Equal(0xFFEF, BleDongle.BootLoaderCalculateChecksum(empty));
            // 0x01 + 0x38 + 0x02 + 0xFF + 0xFF = 0x0239
            Assert.Equal(0xFDC7, BleDongle.BootLoaderCalculateChecksum(withData));
        }

        [Fact]
        public void Packet_GoesToBytesAndBack()
        {
            var packet = new BleDongle.BootloaderPacketInfo
            {
                CommandResult = CyEnumDefenitions.BLE_BOOTLOADER_COMMANDS_RESULTS.BOOTLOADER_CMD_PROGRAM_ROW,
                Data = new byte[] { 0x00, 0x2C, 0x01 },
                DataLength = 3
            };
            packet.Checksum = BleDongle.BootLoaderCalculateChecksum(packet);

            byte[] bytes = BleDongle.ConvertPacketInfoToByteArray(packet);
            BleDongle.BootloaderPacketInfo back = BleDongle.ConvertByteArrayIntoPacketInfo(bytes);

            // The byte order is start 0x01, command 0x39, data length 3 as 0x03 0x00 (low byte
            // first), the three data bytes, the checksum low byte first, and end byte 0x17.
            Assert.Equal(new byte[] { 0x01, 0x39, 0x03, 0x00, 0x00, 0x2C, 0x01, (byte)packet.Checksum, (byte)(packet.Checksum >> 8), 0x17 }, bytes);
            Assert.Equal(packet.CommandResult, back.CommandResult);
            Assert.Equal(packet.Data, back.Data);
            Assert.Equal(packet.Checksum, back.Checksum);
            Assert.Equal(0x17, back.EndOfPacket);
        }

        [Fact]
        public void Packet_TooShortIsRefused()
        {
            // Six bytes cannot hold the seven fixed bytes: start, command, two length bytes, two
            // checksum bytes and the end byte.
            Assert.Throws<ArgumentException>(() => BleDongle.ConvertByteArrayIntoPacketInfo(new byte[] { 0x01, 0x00, 0x00, 0x00, 0xFF, 0xFF }));
            // The length field declares 2 data bytes, so 7 + 2 = 9 bytes are needed, but only 8
            // are given.
            Assert.Throws<ArgumentException>(() => BleDongle.ConvertByteArrayIntoPacketInfo(new byte[] { 0x01, 0x00, 0x02, 0x00, 0xAA, 0xFF, 0xFF, 0x17 }));
        }

        [Fact]
        public void ReadFirmwareInfo_EveryBeaconImageNamesItsClassVersion()
        {
            var tables = new Dictionary<string, Tuple<List<string[]>, string>>
            {
                { "CTBEACON", Tuple.Create(FirmwareCTBEACON.CTBEACON_V201_latest_data, FirmwareCTBEACON.CTBEACON_V201_latest_version) },
                { "INBEACON", Tuple.Create(FirmwareINBEACON.INBEACON_V201_latest_data, FirmwareINBEACON.INBEACON_V201_latest_version) },
            };
            foreach (var table in tables)
            {
                // Each table must hold exactly one image per entry of PSOC4_CHIP_TYPES.
                Assert.Equal(FirmwareChipTypes.PSOC4_CHIP_TYPES.Length, table.Value.Item1.Count);
                foreach (string[] image in table.Value.Item1)
                {
                    BleDongle.FirmwareInfo info = BleDongle.ReadFirmwareInfo(image);

                    Assert.Equal(table.Key, info.Model);
                    Assert.Equal("2.0.1", info.BootloaderRevision);
                    Assert.Equal(table.Value.Item2, info.FirmwareRevision);
                }
            }
        }

        [Fact]
        public void ReadFirmwareInfo_WithoutARecordLeavesTheFieldsNull()
        {
            // ReadFirmwareInfo finds no model in these lines, so Model stays null. A null image
            // also returns a result, with a null FirmwareRevision, rather than throwing.
            BleDongle.FirmwareInfo none = BleDongle.ReadFirmwareInfo(new[] { "04C811930000", ":0001000004000000000000FB" });

            Assert.Null(none.Model);
            Assert.Null(BleDongle.ReadFirmwareInfo(null).FirmwareRevision);
        }
    }
}
