/*
 * Holds firmware data for one device family as static state: a version string per generation, and
 * for each generation a list of firmware images. Each image is an embedded resource split into its
 * non-blank lines. The fields initialize once per process, no later than the first access to any
 * static member. They are public and writable, so a value assigned anywhere is what every later
 * reader sees. Callers match a version string with the data list carrying the same generation
 * prefix; this class does no lookup or checking of its own.
 */
using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    class FirmwareCT868G1
    {
        /// <summary>
        /// Starts as null and is never set here, so any non-null value comes from an assignment
        /// made elsewhere.
        /// </summary>
        public static byte[] BOOTLOADER_KEY = null;
        public static string CT868G1_V150_latest_version = "5.1.41";
        public static string CT868G1_V140_latest_version = "4.1.41";
        public static string CT868G1_V130_latest_version = "3.6.7";
        public static string CT868G1_V120_latest_version = "3.5.5";
        public static string CT868G1_V110_latest_version = "3.4.20";
        public static string CT868G1_V105_latest_version = "3.3.5";
        /// <summary>
        /// Splitting on Environment.NewLine with RemoveEmptyEntries drops blank lines, including a
        /// trailing one. If a resource uses bare LF endings, on Windows the whole text stays as one
        /// entry. A null resource would throw while the class initializes, and every later access
        /// would then fail with TypeInitializationException.
        /// </summary>
        public static List<string[]> CT868G1_V130_latest_data = new List<string[]> { Properties.Resources.CT868G1_HW1_3x_BL1_3_0_SW3_6_7.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries) };
        public static List<string[]> CT868G1_V120_latest_data = new List<string[]> { Properties.Resources.CT868G1_HW1_1x_BL1_2_0_SW3_5_5.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries) };
        public static List<string[]> CT868G1_V110_latest_data = new List<string[]> { Properties.Resources.CT868G1_V1_1_0_V3_4_20.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries) };
        public static List<string[]> CT868G1_V105_latest_data = new List<string[]> { Properties.Resources.CT868G1_HW1_1_1_BL1_0_5_SW3_3_5.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries) };
        /// <summary>
        /// Order follows the initializer: index 0 is the CY8C4127LQI_BL473 image, index 1 the
        /// CY8C4127LQI_BL483 image, and index 2 the CY8C4247LQI_BL473 image.
        /// </summary>
        public static List<string[]> CT868G1_V150_latest_data = new List<string[]> { Properties.Resources.CT868G1_CY8C4127LQI_BL473_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868G1_CY8C4127LQI_BL483_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868G1_CY8C4247LQI_BL473_HW1_6x_BL1_5_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };
        public static List<string[]> CT868G1_V140_latest_data = new List<string[]> { Properties.Resources.CT868G1_CY8C4127LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868G1_CY8C4127LQI_BL483_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries),
                                                                                       Properties.Resources.CT868G1_CY8C4247LQI_BL473_HW1_5x_BL1_4_0.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries), };

        /// <summary>
        /// Creating an instance does nothing, because all data is reached through the static
        /// fields.
        /// </summary>
        public FirmwareCT868G1()
        {
        }
    }
}
