using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    /// <summary>
    /// Firmware table for the INBEACON model with bootloader 2.0.1.
    /// </summary>
    class FirmwareINBEACON
    {
        public static string INBEACON_V201_latest_version = "3.5.2";
        /// <summary>
        /// One image per chip, in the order of FirmwareChipTypes.PSOC4_CHIP_TYPES, each split into non-empty lines.
        /// </summary>
        public static List<string[]> INBEACON_V201_latest_data = new List<string[]> { Properties.Resources.INBEACON_CY8C4127LQI_BL473_HW1_0x_BL2_0_1.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.INBEACON_CY8C4127LQI_BL483_HW1_0x_BL2_0_1.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.INBEACON_CY8C4247LQI_BL473_HW1_0x_BL2_0_1.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        public FirmwareINBEACON()
        {
        }
    }
}
