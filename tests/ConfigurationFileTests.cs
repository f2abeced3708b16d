/*
 * Checks that one row of tbl_CurrentDeviceConfiguration survives a round trip through an XML file
 * with the .cxf extension in the temp folder. The row is built in one DataSet1 and written with
 * WriteXml, then read into a fresh DataSet1 with ReadXml, and each of its five columns is compared
 * with its typed value.
 */
using System.IO;
using CT868BLEManagementTool;
using Xunit;

namespace CT868BLEManagementTool.Tests
{
    public class ConfigurationFileTests
    {
        [Fact]
        public void Table_WrittenToACxfFileAndReadBack_KeepsAllFiveColumns()
        {
            string file = Path.Combine(Path.GetTempPath(), "configuration-test.cxf");
            var saved = new DataSet1();
            DataSet1.tbl_CurrentDeviceConfigurationRow row = saved.tbl_CurrentDeviceConfiguration.Newtbl_CurrentDeviceConfigurationRow();
            row.Handle = 0x4016;
            row.Value = "4";
            row.Description = "Tx Power Level";
            row.Format = 0x19;
            row.Version = "2.0.1";
            saved.tbl_CurrentDeviceConfiguration.Addtbl_CurrentDeviceConfigurationRow(row);
            saved.tbl_CurrentDeviceConfiguration.WriteXml(file);

            var loaded = new DataSet1();
            // ReadXml adds the file's rows to whatever the table already holds, so the table is
            // emptied first to let the count of 1 reflect the file alone.
            loaded.tbl_CurrentDeviceConfiguration.Clear();
            loaded.tbl_CurrentDeviceConfiguration.ReadXml(file);

            Assert.Equal(1, loaded.tbl_CurrentDeviceConfiguration.Rows.Count);
            DataSet1.tbl_CurrentDeviceConfigurationRow back = loaded.tbl_CurrentDeviceConfiguration[0];
            Assert.Equal((ushort)0x4016, back.Handle);
            Assert.Equal("4", back.Value);
            Assert.Equal("Tx Power Level", back.Description);
            Assert.Equal((ushort)0x19, back.Format);
            Assert.Equal("2.0.1", back.Version);
            // This line is reached only when every assertion passes. A failed run leaves the file
            // behind, and the next run's WriteXml overwrites it.
            File.Delete(file);
        }
    }
}
