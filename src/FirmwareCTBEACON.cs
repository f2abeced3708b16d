using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    /// <summary>
    /// Firmware table for the CTBEACON model with bootloader 2.0.1.
    /// </summary>
    class FirmwareCTBEACON
    {
        /// <summary>
        /// The key the beacons' bootloader checks on ENTER, for both beacon models: the bootloader component's
        /// default security key.
        /// </summary>
        public static byte[] BOOTLOADER_KEY = new byte[] { 0x49, 0xA1, 0x34, 0xB6, 0xC7, 0x79 };
        public static string CTBEACON_V201_latest_version = "3.5.0";
        /// <summary>
        /// One image per chip, in the order of FirmwareChipTypes.PSOC4_CHIP_TYPES, each split into non-empty lines.
        /// </summary>
        public static List<string[]> CTBEACON_V201_latest_data = new List<string[]> { Properties.Resources.CTBEACON_CY8C4127LQI_BL473_HW1_0x_BL2_0_1.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CTBEACON_CY8C4127LQI_BL483_HW1_0x_BL2_0_1.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CTBEACON_CY8C4247LQI_BL473_HW1_0x_BL2_0_1.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        public FirmwareCTBEACON()
        {
        }
    }
}
