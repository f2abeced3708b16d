using System;
using System.Data;

namespace CT868BLEManagementTool
{
    /// <summary>
    /// Typed DataSet behind the configuration grid. Its table is saved to and loaded from .cxf files as XML.
    /// </summary>
    public partial class DataSet1 : DataSet
    {
        public DataSet1()
        {
            DataSetName = "DataSet1";
            tbl_CurrentDeviceConfiguration = new tbl_CurrentDeviceConfigurationDataTable();
            Tables.Add(tbl_CurrentDeviceConfiguration);
        }

        public tbl_CurrentDeviceConfigurationDataTable tbl_CurrentDeviceConfiguration { get; private set; }

        /// <summary>
        /// One row per settings entry: its handle, value, description, format and the bootloader revision it was
        /// read from.
        /// </summary>
        public class tbl_CurrentDeviceConfigurationDataTable : DataTable
        {
            public tbl_CurrentDeviceConfigurationDataTable()
            {
                TableName = "tbl_CurrentDeviceConfiguration";
                Columns.Add("Handle", typeof(UInt16));
                Columns.Add("Value", typeof(string));
                Columns.Add("Description", typeof(string));
                Columns.Add("Format", typeof(UInt16));
                Columns.Add("Version", typeof(string));
            }

            public tbl_CurrentDeviceConfigurationRow this[int index]
            {
                get { return (tbl_CurrentDeviceConfigurationRow)Rows[index]; }
            }

            public tbl_CurrentDeviceConfigurationRow Newtbl_CurrentDeviceConfigurationRow()
            {
                return (tbl_CurrentDeviceConfigurationRow)NewRow();
            }

            public void Addtbl_CurrentDeviceConfigurationRow(tbl_CurrentDeviceConfigurationRow row)
            {
                Rows.Add(row);
            }

            protected override Type GetRowType()
            {
                return typeof(tbl_CurrentDeviceConfigurationRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new tbl_CurrentDeviceConfigurationRow(builder);
            }

            protected override DataTable CreateInstance()
            {
                return new tbl_CurrentDeviceConfigurationDataTable();
            }
        }

        public class tbl_CurrentDeviceConfigurationRow : DataRow
        {
            internal tbl_CurrentDeviceConfigurationRow(DataRowBuilder builder) : base(builder)
            {
            }

            public UInt16 Handle
            {
                get { return (UInt16)this["Handle"]; }
                set { this["Handle"] = value; }
            }

            public string Value
            {
                get { return (string)this["Value"]; }
                set { this["Value"] = value; }
            }

            public string Description
            {
                get { return (string)this["Description"]; }
                set { this["Description"] = value; }
            }

            public UInt16 Format
            {
                get { return (UInt16)this["Format"]; }
                set { this["Format"] = value; }
            }

            public string Version
            {
                get { return (string)this["Version"]; }
                set { this["Version"] = value; }
            }
        }
    }
}
