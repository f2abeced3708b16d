/*
 * Holds fixed per-model lookup data as public static members of a partial class: model-name lists,
 * boot-mode codes and tables of CTxxxxxx_DATA_HANDLE_STRUCT entries. Each entry is built from a
 * description, a length, a storage value and a null fourth argument. The tables are rectangular
 * two-dimensional arrays addressed as [row, column]. The CT868BLE and CTDLOCAT tables are 3 by 3,
 * the CT_BEACON table is one row of 19 entries ending in a zero-storage entry, and the CT_WUT
 * table is 16 rows of one column. No member has logic beyond static field initialization.
 */
using System;
using System.Collections.Generic;

namespace CT868BLEManagementTool
{
    /// <remarks>
    /// Contains various definitions which are not specific to anything.
    /// </remarks>

    public partial class CyEnumDefenitions
    {
        //CT6000 consts
        public const int STRING_LENGTH = 8;
        /// <summary>
        /// A one-element list holding "CT868BLE", and the other model-name lists follow the same
        /// pattern. These lists are static but not readonly, unlike the const and readonly members
        /// here, so both the field and the list's contents can be changed at run time.
        /// </summary>
        public static List<string> CT868BLE_MODEL_NAME = new List<string>() { "CT868BLE" };
        /// <summary>
        /// Boot modes are kept as strings rather than numbers, so any equality check against them
        /// is textual: "99" matches only that exact text, and values such as "099" or " 2" would
        /// not equal these constants.
        /// </summary>
        public const string BLE_BOOTMODE_NORMAL = "0";
        public const string BLE_BOOTMODE_TRANSPORT = "1";
        public const string BLE_BOOTMODE_FIRMWARE = "2";
        /// <summary>
        /// Recovery is 99 rather than the value after 2, so the four codes do not form a contiguous
        /// range and cannot be checked with a simple bounds test.
        /// </summary>
        public const string BLE_BOOTMODE_RECOVERY = "99";

        //CT868BLE data Array
        public static readonly CTxxxxxx_DATA_HANDLE_STRUCT[,] CT868BLE_DATA_ARRAY = {
             //Description      //Length        //Storage Info       
            {new CTxxxxxx_DATA_HANDLE_STRUCT("HW version", 5, 0x2510, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version A", 5, 0x2511, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version B", 5, 0x2512, null)},
            //-----------------------------------------------------------------------------------------------
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Serial number", 13, 0x5210, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("Model length", 0, 0x5211, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("Model Name", 0, 0x5212, null)},
           //-----------------------------------------------------------------------------------------------
            {new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD CT", 6, 0x15f4, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD MSB CT", 3, 0x15f5, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("HW VERSION CT", 4, 0x1e0f, null)},
            //-----------------------------------------------------------------------------------------------
        };

        //CT_DLOCAT consts
        public static List<string> CTDLOCAT_MODEL_NAME = new List<string>() { "CT801DLOCAT" };
        /// <summary>
        /// Uses the same 3 by 3 layout and row grouping as CT868BLE_DATA_ARRAY: versions, then
        /// serial number and model entries, then MAC and hardware entries. Each cell has the same
        /// length, including 0 for both model entries, but a different storage value. Because the
        /// array is rectangular, adding an entry to one row requires adding one to every row.
        /// Storage values repeat across tables: 0x0d00 to 0x0d02 and 0x2310 to 0x2312 reappear in
        /// CT_WUT, and 0x05ec, 0x05ed and 0x1600 reappear in CT_BEACON and CT_WUT. A storage value
        /// alone therefore does not identify a model.
        /// </summary>
        public static readonly CTxxxxxx_DATA_HANDLE_STRUCT[,] CTDLOCAT_DATA_ARRAY = {
            //CTDLOCAT data Array
            //Description      //Storage Info   
            {new CTxxxxxx_DATA_HANDLE_STRUCT("HW version", 5, 0x0d00, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version a", 5, 0x0d01, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version b", 5, 0x0d02, null)},
            //-----------------------------------------------------------------------------------------------
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Serial Number", 13, 0x2310, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("DLOCAT Model length", 0, 0x2311, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("DLOCAT Model name", 0, 0x2312, null)},
           //-----------------------------------------------------------------------------------------------
           {new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD", 6, 0x05ec, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD MSB", 3, 0x05ed, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("HW VERSION", 4, 0x1600, null)},
            //-----------------------------------------------------------------------------------------------
        };


        //CT_BEACON consts
        public static List<string> CTBEACON_MODEL_NAME = new List<string>() { "CT301BEACON" };
        /// <summary>
        /// One row holding every entry, walked by ReadCustomInfo until the entry whose storage is 0.
        /// Row 0 is the row GetBleHandlerTableIndex selects for this model.
        /// </summary>
        public static readonly CTxxxxxx_DATA_HANDLE_STRUCT[,] CTBEACON_DATA_ARRAY = {

            //CT_BEACON data Array
            //Description      //Length        //Storage Info
           {new CTxxxxxx_DATA_HANDLE_STRUCT("HW Version", 5, 0x4010, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version A", 5, 0x4011, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version B", 5, 0x4012, null),
            //-----------------------------------------------------------------------------------------------
            new CTxxxxxx_DATA_HANDLE_STRUCT("Model Name Length", 6, 0x4000, null),
            //-----------------------------------------------------------------------------------------------
            new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD", 6, 0x05ec, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD MSB", 3, 0x05ed, null),
            new CTxxxxxx_DATA_HANDLE_STRUCT("HW VERSION", 4, 0x1600, null),
            //-----------------------------------------------------------------------------------------------
            new CTxxxxxx_DATA_HANDLE_STRUCT("Model Name", 6, 0x4A00, null),
            
            new CTxxxxxx_DATA_HANDLE_STRUCT("Lock Status", 6, 0x401E, null),

            new CTxxxxxx_DATA_HANDLE_STRUCT("Tx Power Level", 6, 0x4016, null),

            new CTxxxxxx_DATA_HANDLE_STRUCT("Advertisement Interval", 6, 0x401C, null),

            new CTxxxxxx_DATA_HANDLE_STRUCT("iBeacon Transmit Power", 6, 0x4032, null),

            new CTxxxxxx_DATA_HANDLE_STRUCT("Beacon Major", 6, 0x4C00, null),

            new CTxxxxxx_DATA_HANDLE_STRUCT("Beacon Minor", 6, 0x4C10, null),

            new CTxxxxxx_DATA_HANDLE_STRUCT("Beacon UUID", 6, 0x4C20, null),

           new CTxxxxxx_DATA_HANDLE_STRUCT("Accelerometer Sensitivity Mode", 6, 0x4DE0, null),

           new CTxxxxxx_DATA_HANDLE_STRUCT("Sleep Movement Detect Timeout", 6, 0x4DF0, null),

           new CTxxxxxx_DATA_HANDLE_STRUCT("Sensor Power Mode", 6, 0x40C0, null),

           new CTxxxxxx_DATA_HANDLE_STRUCT("End of table", 0, 0x0000, null)},
        };

        //CT_DOS consts
        public static List<string> CTDOS_MODEL_NAME = new List<string>() { "CT501T" };

        //CT_WUT consts
        public static readonly CTxxxxxx_DATA_HANDLE_STRUCT[,] CTWUT_DATA_ARRAY = {

            //CT_WUT data Array
            //Description      //Length        //Storage Info
            {new CTxxxxxx_DATA_HANDLE_STRUCT("HW version", 5, 0x0d00, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version a", 5, 0x0d01, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("FW Version b", 5, 0x0d02, null)},
            //-----------------------------------------------------------------------------------------------
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Serial number", 13, 0x2310, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Model length", 0, 0x2311, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Model Name", 0, 0x2312, null)},
           //-----------------------------------------------------------------------------------------------
           {new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD CT", 6, 0x05ec, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("BT MAC ADD MSB CT", 3, 0x05ed, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("HW VERSION CT", 4, 0x1600, null)},
            //-----------------------------------------------------------------------------------------------
            {new CTxxxxxx_DATA_HANDLE_STRUCT("VIN Number", 18, 0x4CE0, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Parameter Set", 2, 0x4CF0, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Tag Clr Count", 2, 0x4DE0, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Beacon Mode", 2, 0x4DF0, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Test Mode", 2, 0x4E00, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Sampling Time", 2, 0x4E10, null)},
            {new CTxxxxxx_DATA_HANDLE_STRUCT("Status Tx Window", 2, 0x4E20, null)},

        };
    }
}
