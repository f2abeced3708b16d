namespace CT868BLEManagementTool
{
  partial class frmUPDATETOOL
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUPDATETOOL));
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.statusStrip = new System.Windows.Forms.StatusStrip();
      this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
      this.label_Header = new System.Windows.Forms.Label();
      this.label_BootloaderRev = new System.Windows.Forms.Label();
      this.label_SoftwareRev = new System.Windows.Forms.Label();
      this.label_HardwareRev = new System.Windows.Forms.Label();
      this.label_Model = new System.Windows.Forms.Label();
      this.label_Manufacturer = new System.Windows.Forms.Label();
      this.label_DeviceName = new System.Windows.Forms.Label();
      this.textBox_FirmwareRev = new System.Windows.Forms.TextBox();
      this.textBox_SoftwareRev = new System.Windows.Forms.TextBox();
      this.textBox_HardwareRev = new System.Windows.Forms.TextBox();
      this.textBox_Type = new System.Windows.Forms.TextBox();
      this.textBox_Manufacturer = new System.Windows.Forms.TextBox();
      this.textBox_DeviceName = new System.Windows.Forms.TextBox();
      this.label_Info = new System.Windows.Forms.Label();
      this.groupBox_SelectMode = new System.Windows.Forms.GroupBox();
      this.checkBox_ConfigDeviceOnly = new System.Windows.Forms.CheckBox();
      this.checkBox_PutDeviceIntoTransportState = new System.Windows.Forms.CheckBox();
      this.checkBox_AllDevices = new System.Windows.Forms.CheckBox();
      this.button_ReconnectDongle = new System.Windows.Forms.Button();
      this.comboBox_SelectedType = new System.Windows.Forms.ComboBox();
      this.radioButton_ProgramMode = new System.Windows.Forms.RadioButton();
      this.radioButton_UpdateMode = new System.Windows.Forms.RadioButton();
      this.label_Dbm = new System.Windows.Forms.Label();
      this.numericUpDown_RssiLevel = new System.Windows.Forms.NumericUpDown();
      this.label_RssiThreshold = new System.Windows.Forms.Label();
      this.button_Update = new System.Windows.Forms.Button();
      this.button_ConfigurationRead = new System.Windows.Forms.Button();
      this.dataGridView_CurrentDeviceConfiguration = new System.Windows.Forms.DataGridView();
      this.handleDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.descriptionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.formatDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.VersionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.tbl_CurrentDeviceConfigurationBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.dataSet_frmUPDATETOOL = new CT868BLEManagementTool.DataSet1();
      this.label_ConfigurationInfo = new System.Windows.Forms.Label();
      this.groupBox_DeviceStats = new System.Windows.Forms.GroupBox();
      this.label_AccSensor = new System.Windows.Forms.Label();
      this.label_BattLevel = new System.Windows.Forms.Label();
      this.textBox_AccSensor = new System.Windows.Forms.TextBox();
      this.textBox_BattLevel = new System.Windows.Forms.TextBox();
      this.button_ReadFromFile = new System.Windows.Forms.Button();
      this.button_WriteToFile = new System.Windows.Forms.Button();
      this.openConfigurationFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.saveConfigurationFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.button_ClearConfiguration = new System.Windows.Forms.Button();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.panel1 = new System.Windows.Forms.Panel();
      this.textBox_ConfigFileRevision = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.statusStrip.SuspendLayout();
      this.groupBox_SelectMode.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_RssiLevel)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView_CurrentDeviceConfiguration)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.tbl_CurrentDeviceConfigurationBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dataSet_frmUPDATETOOL)).BeginInit();
      this.groupBox_DeviceStats.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // timer1
      // 
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // statusStrip
      // 
      this.statusStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
      this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.toolStripProgressBar});
      resources.ApplyResources(this.statusStrip, "statusStrip");
      this.statusStrip.Name = "statusStrip";
      // 
      // toolStripProgressBar
      // 
      this.toolStripProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripProgressBar.Name = "toolStripProgressBar";
      resources.ApplyResources(this.toolStripProgressBar, "toolStripProgressBar");
      // 
      // label_Header
      // 
      resources.ApplyResources(this.label_Header, "label_Header");
      this.label_Header.ForeColor = System.Drawing.Color.Blue;
      this.label_Header.Name = "label_Header";
      // 
      // label_BootloaderRev
      // 
      resources.ApplyResources(this.label_BootloaderRev, "label_BootloaderRev");
      this.label_BootloaderRev.Name = "label_BootloaderRev";
      // 
      // label_SoftwareRev
      // 
      resources.ApplyResources(this.label_SoftwareRev, "label_SoftwareRev");
      this.label_SoftwareRev.Name = "label_SoftwareRev";
      // 
      // label_HardwareRev
      // 
      resources.ApplyResources(this.label_HardwareRev, "label_HardwareRev");
      this.label_HardwareRev.Name = "label_HardwareRev";
      // 
      // label_Model
      // 
      resources.ApplyResources(this.label_Model, "label_Model");
      this.label_Model.Name = "label_Model";
      // 
      // label_Manufacturer
      // 
      resources.ApplyResources(this.label_Manufacturer, "label_Manufacturer");
      this.label_Manufacturer.Name = "label_Manufacturer";
      // 
      // label_DeviceName
      // 
      resources.ApplyResources(this.label_DeviceName, "label_DeviceName");
      this.label_DeviceName.Name = "label_DeviceName";
      // 
      // textBox_FirmwareRev
      // 
      resources.ApplyResources(this.textBox_FirmwareRev, "textBox_FirmwareRev");
      this.textBox_FirmwareRev.Name = "textBox_FirmwareRev";
      this.textBox_FirmwareRev.ReadOnly = true;
      // 
      // textBox_SoftwareRev
      // 
      resources.ApplyResources(this.textBox_SoftwareRev, "textBox_SoftwareRev");
      this.textBox_SoftwareRev.Name = "textBox_SoftwareRev";
      this.textBox_SoftwareRev.ReadOnly = true;
      // 
      // textBox_HardwareRev
      // 
      resources.ApplyResources(this.textBox_HardwareRev, "textBox_HardwareRev");
      this.textBox_HardwareRev.Name = "textBox_HardwareRev";
      this.textBox_HardwareRev.ReadOnly = true;
      // 
      // textBox_Type
      // 
      resources.ApplyResources(this.textBox_Type, "textBox_Type");
      this.textBox_Type.Name = "textBox_Type";
      this.textBox_Type.ReadOnly = true;
      // 
      // textBox_Manufacturer
      // 
      resources.ApplyResources(this.textBox_Manufacturer, "textBox_Manufacturer");
      this.textBox_Manufacturer.Name = "textBox_Manufacturer";
      this.textBox_Manufacturer.ReadOnly = true;
      // 
      // textBox_DeviceName
      // 
      resources.ApplyResources(this.textBox_DeviceName, "textBox_DeviceName");
      this.textBox_DeviceName.Name = "textBox_DeviceName";
      this.textBox_DeviceName.ReadOnly = true;
      // 
      // label_Info
      // 
      resources.ApplyResources(this.label_Info, "label_Info");
      this.label_Info.ForeColor = System.Drawing.Color.Black;
      this.label_Info.Name = "label_Info";
      this.label_Info.TextChanged += new System.EventHandler(this.label_Info_TextChanged);
      // 
      // groupBox_SelectMode
      // 
      this.groupBox_SelectMode.Controls.Add(this.checkBox_ConfigDeviceOnly);
      this.groupBox_SelectMode.Controls.Add(this.checkBox_PutDeviceIntoTransportState);
      this.groupBox_SelectMode.Controls.Add(this.checkBox_AllDevices);
      this.groupBox_SelectMode.Controls.Add(this.button_ReconnectDongle);
      this.groupBox_SelectMode.Controls.Add(this.comboBox_SelectedType);
      this.groupBox_SelectMode.Controls.Add(this.radioButton_ProgramMode);
      this.groupBox_SelectMode.Controls.Add(this.radioButton_UpdateMode);
      this.groupBox_SelectMode.Controls.Add(this.label_Dbm);
      this.groupBox_SelectMode.Controls.Add(this.numericUpDown_RssiLevel);
      this.groupBox_SelectMode.Controls.Add(this.label_RssiThreshold);
      resources.ApplyResources(this.groupBox_SelectMode, "groupBox_SelectMode");
      this.groupBox_SelectMode.Name = "groupBox_SelectMode";
      this.groupBox_SelectMode.TabStop = false;
      // 
      // checkBox_ConfigDeviceOnly
      // 
      resources.ApplyResources(this.checkBox_ConfigDeviceOnly, "checkBox_ConfigDeviceOnly");
      this.checkBox_ConfigDeviceOnly.BackColor = System.Drawing.Color.LightYellow;
      this.checkBox_ConfigDeviceOnly.ForeColor = System.Drawing.Color.DarkBlue;
      this.checkBox_ConfigDeviceOnly.Name = "checkBox_ConfigDeviceOnly";
      this.checkBox_ConfigDeviceOnly.UseVisualStyleBackColor = false;
      this.checkBox_ConfigDeviceOnly.CheckedChanged += new System.EventHandler(this.checkBox_ConfigDeviceOnly_CheckedChanged);
      // 
      // checkBox_PutDeviceIntoTransportState
      // 
      resources.ApplyResources(this.checkBox_PutDeviceIntoTransportState, "checkBox_PutDeviceIntoTransportState");
      this.checkBox_PutDeviceIntoTransportState.BackColor = System.Drawing.Color.LightYellow;
      this.checkBox_PutDeviceIntoTransportState.ForeColor = System.Drawing.Color.DarkBlue;
      this.checkBox_PutDeviceIntoTransportState.Name = "checkBox_PutDeviceIntoTransportState";
      this.checkBox_PutDeviceIntoTransportState.UseVisualStyleBackColor = false;
      this.checkBox_PutDeviceIntoTransportState.CheckedChanged += new System.EventHandler(this.checkBox_PutDeviceIntoTransportState_CheckedChanged);
      // 
      // checkBox_AllDevices
      // 
      resources.ApplyResources(this.checkBox_AllDevices, "checkBox_AllDevices");
      this.checkBox_AllDevices.Name = "checkBox_AllDevices";
      this.checkBox_AllDevices.UseVisualStyleBackColor = true;
      // 
      // button_ReconnectDongle
      // 
      resources.ApplyResources(this.button_ReconnectDongle, "button_ReconnectDongle");
      this.button_ReconnectDongle.Name = "button_ReconnectDongle";
      this.button_ReconnectDongle.UseVisualStyleBackColor = true;
      this.button_ReconnectDongle.Click += new System.EventHandler(this.button_ReconnectDongle_Click);
      // 
      // comboBox_SelectedType
      // 
      this.comboBox_SelectedType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.comboBox_SelectedType, "comboBox_SelectedType");
      this.comboBox_SelectedType.FormattingEnabled = true;
      this.comboBox_SelectedType.Name = "comboBox_SelectedType";
      // 
      // radioButton_ProgramMode
      // 
      resources.ApplyResources(this.radioButton_ProgramMode, "radioButton_ProgramMode");
      this.radioButton_ProgramMode.Name = "radioButton_ProgramMode";
      this.radioButton_ProgramMode.UseVisualStyleBackColor = true;
      this.radioButton_ProgramMode.CheckedChanged += new System.EventHandler(this.radioButton_ProgramMode_CheckedChanged);
      // 
      // radioButton_UpdateMode
      // 
      resources.ApplyResources(this.radioButton_UpdateMode, "radioButton_UpdateMode");
      this.radioButton_UpdateMode.Checked = true;
      this.radioButton_UpdateMode.Name = "radioButton_UpdateMode";
      this.radioButton_UpdateMode.TabStop = true;
      this.radioButton_UpdateMode.UseVisualStyleBackColor = true;
      // 
      // label_Dbm
      // 
      resources.ApplyResources(this.label_Dbm, "label_Dbm");
      this.label_Dbm.Name = "label_Dbm";
      // 
      // numericUpDown_RssiLevel
      // 
      resources.ApplyResources(this.numericUpDown_RssiLevel, "numericUpDown_RssiLevel");
      this.numericUpDown_RssiLevel.Maximum = new decimal(new int[] {
      0,
      0,
      0,
      0});
      this.numericUpDown_RssiLevel.Minimum = new decimal(new int[] {
      85,
      0,
      0,
      -2147483648});
      this.numericUpDown_RssiLevel.Name = "numericUpDown_RssiLevel";
      this.numericUpDown_RssiLevel.Value = new decimal(new int[] {
      55,
      0,
      0,
      -2147483648});
      // 
      // label_RssiThreshold
      // 
      resources.ApplyResources(this.label_RssiThreshold, "label_RssiThreshold");
      this.label_RssiThreshold.Name = "label_RssiThreshold";
      // 
      // button_Update
      // 
      resources.ApplyResources(this.button_Update, "button_Update");
      this.button_Update.Name = "button_Update";
      this.button_Update.UseVisualStyleBackColor = true;
      this.button_Update.Click += new System.EventHandler(this.button_Update_Click);
      // 
      // button_ConfigurationRead
      // 
      resources.ApplyResources(this.button_ConfigurationRead, "button_ConfigurationRead");
      this.button_ConfigurationRead.Name = "button_ConfigurationRead";
      this.button_ConfigurationRead.UseVisualStyleBackColor = true;
      this.button_ConfigurationRead.Click += new System.EventHandler(this.button_ConfigurationRead_Click);
      // 
      // dataGridView_CurrentDeviceConfiguration
      // 
      this.dataGridView_CurrentDeviceConfiguration.AllowUserToAddRows = false;
      this.dataGridView_CurrentDeviceConfiguration.AllowUserToResizeRows = false;
      this.dataGridView_CurrentDeviceConfiguration.AutoGenerateColumns = false;
      this.dataGridView_CurrentDeviceConfiguration.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.dataGridView_CurrentDeviceConfiguration.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView_CurrentDeviceConfiguration.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
      this.handleDataGridViewTextBoxColumn,
      this.valueDataGridViewTextBoxColumn,
      this.descriptionDataGridViewTextBoxColumn,
      this.formatDataGridViewTextBoxColumn,
      this.VersionDataGridViewTextBoxColumn});
      this.dataGridView_CurrentDeviceConfiguration.DataSource = this.tbl_CurrentDeviceConfigurationBindingSource;
      resources.ApplyResources(this.dataGridView_CurrentDeviceConfiguration, "dataGridView_CurrentDeviceConfiguration");
      this.dataGridView_CurrentDeviceConfiguration.Name = "dataGridView_CurrentDeviceConfiguration";
      this.dataGridView_CurrentDeviceConfiguration.RowTemplate.Height = 24;
      // 
      // handleDataGridViewTextBoxColumn
      // 
      this.handleDataGridViewTextBoxColumn.DataPropertyName = "Handle";
      resources.ApplyResources(this.handleDataGridViewTextBoxColumn, "handleDataGridViewTextBoxColumn");
      this.handleDataGridViewTextBoxColumn.Name = "handleDataGridViewTextBoxColumn";
      // 
      // valueDataGridViewTextBoxColumn
      // 
      this.valueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.valueDataGridViewTextBoxColumn.DataPropertyName = "Value";
      dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      this.valueDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle1;
      resources.ApplyResources(this.valueDataGridViewTextBoxColumn, "valueDataGridViewTextBoxColumn");
      this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
      // 
      // descriptionDataGridViewTextBoxColumn
      // 
      this.descriptionDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.descriptionDataGridViewTextBoxColumn.DataPropertyName = "Description";
      resources.ApplyResources(this.descriptionDataGridViewTextBoxColumn, "descriptionDataGridViewTextBoxColumn");
      this.descriptionDataGridViewTextBoxColumn.Name = "descriptionDataGridViewTextBoxColumn";
      // 
      // formatDataGridViewTextBoxColumn
      // 
      this.formatDataGridViewTextBoxColumn.DataPropertyName = "Format";
      resources.ApplyResources(this.formatDataGridViewTextBoxColumn, "formatDataGridViewTextBoxColumn");
      this.formatDataGridViewTextBoxColumn.Name = "formatDataGridViewTextBoxColumn";
      // 
      // VersionDataGridViewTextBoxColumn
      // 
      this.VersionDataGridViewTextBoxColumn.DataPropertyName = "Version";
      resources.ApplyResources(this.VersionDataGridViewTextBoxColumn, "VersionDataGridViewTextBoxColumn");
      this.VersionDataGridViewTextBoxColumn.Name = "VersionDataGridViewTextBoxColumn";
      // 
      // tbl_CurrentDeviceConfigurationBindingSource
      // 
      this.tbl_CurrentDeviceConfigurationBindingSource.DataMember = "tbl_CurrentDeviceConfiguration";
      this.tbl_CurrentDeviceConfigurationBindingSource.DataSource = this.dataSet_frmUPDATETOOL;
      // 
      // dataSet_frmUPDATETOOL
      // 
      this.dataSet_frmUPDATETOOL.DataSetName = "DataSet1";
      this.dataSet_frmUPDATETOOL.Locale = new System.Globalization.CultureInfo("");
      this.dataSet_frmUPDATETOOL.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
      // 
      // label_ConfigurationInfo
      // 
      resources.ApplyResources(this.label_ConfigurationInfo, "label_ConfigurationInfo");
      this.label_ConfigurationInfo.ForeColor = System.Drawing.Color.DarkRed;
      this.label_ConfigurationInfo.Name = "label_ConfigurationInfo";
      // 
      // groupBox_DeviceStats
      // 
      this.groupBox_DeviceStats.Controls.Add(this.label_AccSensor);
      this.groupBox_DeviceStats.Controls.Add(this.label_BattLevel);
      this.groupBox_DeviceStats.Controls.Add(this.textBox_AccSensor);
      this.groupBox_DeviceStats.Controls.Add(this.textBox_BattLevel);
      resources.ApplyResources(this.groupBox_DeviceStats, "groupBox_DeviceStats");
      this.groupBox_DeviceStats.Name = "groupBox_DeviceStats";
      this.groupBox_DeviceStats.TabStop = false;
      // 
      // label_AccSensor
      // 
      resources.ApplyResources(this.label_AccSensor, "label_AccSensor");
      this.label_AccSensor.Name = "label_AccSensor";
      // 
      // label_BattLevel
      // 
      resources.ApplyResources(this.label_BattLevel, "label_BattLevel");
      this.label_BattLevel.Name = "label_BattLevel";
      // 
      // textBox_AccSensor
      // 
      resources.ApplyResources(this.textBox_AccSensor, "textBox_AccSensor");
      this.textBox_AccSensor.Name = "textBox_AccSensor";
      // 
      // textBox_BattLevel
      // 
      resources.ApplyResources(this.textBox_BattLevel, "textBox_BattLevel");
      this.textBox_BattLevel.Name = "textBox_BattLevel";
      // 
      // button_ReadFromFile
      // 
      resources.ApplyResources(this.button_ReadFromFile, "button_ReadFromFile");
      this.button_ReadFromFile.Name = "button_ReadFromFile";
      this.button_ReadFromFile.UseVisualStyleBackColor = true;
      this.button_ReadFromFile.Click += new System.EventHandler(this.button_ReadFromFile_Click);
      // 
      // button_WriteToFile
      // 
      resources.ApplyResources(this.button_WriteToFile, "button_WriteToFile");
      this.button_WriteToFile.Name = "button_WriteToFile";
      this.button_WriteToFile.UseVisualStyleBackColor = true;
      this.button_WriteToFile.Click += new System.EventHandler(this.button_WriteToFile_Click);
      // 
      // openConfigurationFileDialog
      // 
      this.openConfigurationFileDialog.AddExtension = false;
      resources.ApplyResources(this.openConfigurationFileDialog, "openConfigurationFileDialog");
      // 
      // saveConfigurationFileDialog
      // 
      resources.ApplyResources(this.saveConfigurationFileDialog, "saveConfigurationFileDialog");
      // 
      // button_ClearConfiguration
      // 
      resources.ApplyResources(this.button_ClearConfiguration, "button_ClearConfiguration");
      this.button_ClearConfiguration.Name = "button_ClearConfiguration";
      this.button_ClearConfiguration.UseVisualStyleBackColor = true;
      this.button_ClearConfiguration.Click += new System.EventHandler(this.button_ClearConfiguration_Click);
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.dataGridView_CurrentDeviceConfiguration, 0, 1);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.button_Update);
      this.panel1.Controls.Add(this.textBox_ConfigFileRevision);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.label_Header);
      this.panel1.Controls.Add(this.label_DeviceName);
      this.panel1.Controls.Add(this.button_ConfigurationRead);
      this.panel1.Controls.Add(this.label_ConfigurationInfo);
      this.panel1.Controls.Add(this.groupBox_SelectMode);
      this.panel1.Controls.Add(this.button_ClearConfiguration);
      this.panel1.Controls.Add(this.textBox_FirmwareRev);
      this.panel1.Controls.Add(this.label_Manufacturer);
      this.panel1.Controls.Add(this.textBox_DeviceName);
      this.panel1.Controls.Add(this.textBox_SoftwareRev);
      this.panel1.Controls.Add(this.label_BootloaderRev);
      this.panel1.Controls.Add(this.button_WriteToFile);
      this.panel1.Controls.Add(this.textBox_HardwareRev);
      this.panel1.Controls.Add(this.label_SoftwareRev);
      this.panel1.Controls.Add(this.label_Model);
      this.panel1.Controls.Add(this.textBox_Manufacturer);
      this.panel1.Controls.Add(this.groupBox_DeviceStats);
      this.panel1.Controls.Add(this.label_Info);
      this.panel1.Controls.Add(this.button_ReadFromFile);
      this.panel1.Controls.Add(this.textBox_Type);
      this.panel1.Controls.Add(this.label_HardwareRev);
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Name = "panel1";
      this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
      // 
      // textBox_ConfigFileRevision
      // 
      resources.ApplyResources(this.textBox_ConfigFileRevision, "textBox_ConfigFileRevision");
      this.textBox_ConfigFileRevision.ForeColor = System.Drawing.SystemColors.ControlText;
      this.textBox_ConfigFileRevision.Name = "textBox_ConfigFileRevision";
      this.textBox_ConfigFileRevision.ReadOnly = true;
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // frmUPDATETOOL
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Controls.Add(this.statusStrip);
      this.Name = "frmUPDATETOOL";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmUPDATETOOL_FormClosing);
      this.Load += new System.EventHandler(this.frmMAINUpdateTool_Load);
      this.statusStrip.ResumeLayout(false);
      this.statusStrip.PerformLayout();
      this.groupBox_SelectMode.ResumeLayout(false);
      this.groupBox_SelectMode.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_RssiLevel)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView_CurrentDeviceConfiguration)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.tbl_CurrentDeviceConfigurationBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dataSet_frmUPDATETOOL)).EndInit();
      this.groupBox_DeviceStats.ResumeLayout(false);
      this.groupBox_DeviceStats.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.Label label_Header;
    private System.Windows.Forms.Label label_BootloaderRev;
    private System.Windows.Forms.Label label_SoftwareRev;
    private System.Windows.Forms.Label label_HardwareRev;
    private System.Windows.Forms.Label label_Model;
    private System.Windows.Forms.Label label_Manufacturer;
    private System.Windows.Forms.Label label_DeviceName;
    public System.Windows.Forms.TextBox textBox_FirmwareRev;
    public System.Windows.Forms.TextBox textBox_SoftwareRev;
    public System.Windows.Forms.TextBox textBox_HardwareRev;
    public System.Windows.Forms.TextBox textBox_Type;
    public System.Windows.Forms.TextBox textBox_Manufacturer;
    public System.Windows.Forms.TextBox textBox_DeviceName;
    private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
    private System.Windows.Forms.Label label_Info;
    private System.Windows.Forms.GroupBox groupBox_SelectMode;
    private System.Windows.Forms.ComboBox comboBox_SelectedType;
    private System.Windows.Forms.RadioButton radioButton_ProgramMode;
    private System.Windows.Forms.RadioButton radioButton_UpdateMode;
    private System.Windows.Forms.Label label_Dbm;
    private System.Windows.Forms.Label label_RssiThreshold;
    private System.Windows.Forms.NumericUpDown numericUpDown_RssiLevel;
    private System.Windows.Forms.Button button_ConfigurationRead;
    public System.Windows.Forms.DataGridView dataGridView_CurrentDeviceConfiguration;
    public DataSet1 dataSet_frmUPDATETOOL;
    public System.Windows.Forms.BindingSource tbl_CurrentDeviceConfigurationBindingSource;
    private System.Windows.Forms.Label label_ConfigurationInfo;
    private System.Windows.Forms.GroupBox groupBox_DeviceStats;
    private System.Windows.Forms.Label label_AccSensor;
    private System.Windows.Forms.Label label_BattLevel;
    public System.Windows.Forms.TextBox textBox_AccSensor;
    public System.Windows.Forms.TextBox textBox_BattLevel;
    private System.Windows.Forms.Button button_ReadFromFile;
    private System.Windows.Forms.Button button_WriteToFile;
    private System.Windows.Forms.OpenFileDialog openConfigurationFileDialog;
    private System.Windows.Forms.SaveFileDialog saveConfigurationFileDialog;
    private System.Windows.Forms.Button button_ClearConfiguration;
    private System.Windows.Forms.Button button_ReconnectDongle;
    private System.Windows.Forms.CheckBox checkBox_AllDevices;
    private System.Windows.Forms.CheckBox checkBox_PutDeviceIntoTransportState;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.DataGridViewTextBoxColumn handleDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn descriptionDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn formatDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn VersionDataGridViewTextBoxColumn;
    public System.Windows.Forms.TextBox textBox_ConfigFileRevision;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.CheckBox checkBox_ConfigDeviceOnly;
    private System.Windows.Forms.Button button_Update;
  }
}
