/*
 * Holds LXBLE firmware data for four generations, V150 to V120, with no V110 or V105 fields. Each
 * version string pairs by name prefix with a list of image line arrays. The arrays are split from
 * embedded resources on the platform newline, with blank lines dropped, at class initialization.
 * All fields are public, static and writable.
 */
using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    class FirmwareLXBLE
    {
        /// <summary>
        /// Starts null, and this class never assigns it.
        /// </summary>
        public static byte[] BOOTLOADER_KEY = null;
        public static string LXBLE_V150_latest_version = "5.1.41";
        public static string LXBLE_V140_latest_version = "4.1.41";
        public static string LXBLE_V130_latest_version = "3.6.7";
        public static string LXBLE_V120_latest_version = "3.5.5";
        /// <summary>
        /// Single-image lists: only index 0 exists. An empty resource yields an empty array rather
        /// than a missing entry.
        /// </summary>
        public static List<string[]> LXBLE_V130_latest_data = new List<string[]> { Properties.Resources.LXBLE_HW1_3x_BL1_3_0_SW3_6_7.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries) };
        public static List<string[]> LXBLE_V120_latest_data = new List<string[]> { Properties.Resources.LXBLE_HW1_1x_BL1_2_0_SW3_5_5.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries) };
        /// <summary>
        /// Three images ordered CY8C4127LQI_BL473, CY8C4127LQI_BL483, CY8C4247LQI_BL473.
        /// </summary>
        public static List<string[]> LXBLE_V150_latest_data = new List<string[]> { Properties.Resources.LXBLE_CY8C4127LQI_BL473_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.LXBLE_CY8C4127LQI_BL483_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.LXBLE_CY8C4247LQI_BL473_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };
        /// <summary>
        /// Same order as the V150 list, drawn from the HW1_5x_BL1_4_0 resources.
        /// </summary>
        public static List<string[]> LXBLE_V140_latest_data = new List<string[]> { Properties.Resources.LXBLE_CY8C4127LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.LXBLE_CY8C4127LQI_BL483_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.LXBLE_CY8C4247LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        /// <summary>
        /// Does nothing; the data lives in static fields.
        /// </summary>
        public FirmwareLXBLE()
        {
        }
    }
}
