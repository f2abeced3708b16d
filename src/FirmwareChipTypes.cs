namespace CT868BLEManagementTool
{
    /// <summary>
    /// The chips the firmware tables hold an image for, in the order of their image lists.
    /// </summary>
    class FirmwareChipTypes
    {
        public static string[] PSOC4_CHIP_TYPES = new string[] { "CY8C4127LQI-BL473", "CY8C4127LQI-BL483", "CY8C4247LQI-BL473" };
    }
}
