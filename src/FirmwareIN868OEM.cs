/*
 * Holds IN868OEM firmware data for V140 only: one version string and three image line arrays. The
 * arrays are split from embedded resources once, when the class initializes. Every member is
 * static and publicly writable.
 */
using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    class FirmwareIN868OEM
    {
        /// <summary>
        /// Null unless other code sets it.
        /// </summary>
        public static byte[] BOOTLOADER_KEY = null;
        public static string IN868OEM_V140_latest_version = "4.1.41";
        /// <summary>
        /// Fixed order: CY8C4127LQI_BL473, CY8C4127LQI_BL483, then CY8C4247LQI_BL473.
        /// </summary>
        public static List<string[]> IN868OEM_V140_latest_data = new List<string[]> { Properties.Resources.IN868OEM_CY8C4127LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.IN868OEM_CY8C4127LQI_BL483_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.IN868OEM_CY8C4247LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        public FirmwareIN868OEM()
        {
        }
    }
}
