/*
 * Holds OEM firmware data for two generations, V150 and V140. Each generation has a version string
 * and a list of image line arrays, split from embedded resources at class initialization. The two
 * lists differ in length, so an index valid in one is not always valid in the other.
 */
using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    class FirmwareCT868OEM
    {
        /// <summary>
        /// Null here; only outside assignment changes it.
        /// </summary>
        public static byte[] BOOTLOADER_KEY = null;
        public static string CT868OEM_V150_latest_version = "5.1.41";
        public static string CT868OEM_V140_latest_version = "4.1.41";
        /// <summary>
        /// Has only two entries, CY8C4127LQI_BL473 at 0 and CY8C4127LQI_BL483 at 1. Index 2 throws
        /// ArgumentOutOfRangeException for this list.
        /// </summary>
        public static List<string[]> CT868OEM_V150_latest_data = new List<string[]> { Properties.Resources.CT868OEM_CY8C4127LQI_BL473_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868OEM_CY8C4127LQI_BL483_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };
        /// <summary>
        /// Has three entries; index 2 is the CY8C4247LQI_BL473 image, which the V150 list lacks.
        /// </summary>
        public static List<string[]> CT868OEM_V140_latest_data = new List<string[]> { Properties.Resources.CT868OEM_CY8C4127LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868OEM_CY8C4127LQI_BL483_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868OEM_CY8C4247LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        public FirmwareCT868OEM()
        {
        }
    }
}
