/*
 * Holds one generation of firmware data for KFB: a V140 version string and a three-image list. The
 * image lines are split from embedded resources when the class first initializes. Every field is
 * public, static and writable.
 */
using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    class FirmwareCT868KFB
    {
        /// <summary>
        /// Null unless other code assigns it.
        /// </summary>
        public static byte[] BOOTLOADER_KEY = null;
        public static string CT868KFB_V140_latest_version = "4.1.41";
        /// <summary>
        /// Index 0 is CY8C4127LQI_BL473, 1 is CY8C4127LQI_BL483, 2 is CY8C4247LQI_BL473. Blank
        /// lines are removed by the split.
        /// </summary>
        public static List<string[]> CT868KFB_V140_latest_data = new List<string[]> { Properties.Resources.CT868KFB_CY8C4127LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868KFB_CY8C4127LQI_BL483_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868KFB_CY8C4247LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        public FirmwareCT868KFB()
        {
        }
    }
}
