/*
 * Runs a Windows Forms tool that finds a serial BLE dongle and scans for advertising devices. It
 * connects to each new device that matches the address mask and is strong enough, shows its info,
 * and then either reads its configuration into a table or updates its firmware, writes the table's
 * configuration and optionally puts it into transport state. A 250 ms timer drives a small state
 * machine: m_ProcessStateNew holds a pending transition, a tick applies it and runs that state's
 * entry action, and later ticks run the steady action of m_ProcessState. HandelScanResults decodes
 * advertisement data into the m_ fields that the tick later reads for the battery and sensor
 * display. m_DeviceDelayList keeps an accepted address from being handled again for a number of
 * ticks. The table can be saved to or loaded from XML files, and the form also checks for
 * application updates through AutoUpdater.
 */
using System;
using System.Windows.Forms;
using CySmart.DongleCommunicator.API;
using System.IO.Ports;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using CySmart.Common.Base;
using System.Data;
using System.Drawing;
using System.Net;
using AutoUpdaterDotNET;
using System.Xml.Schema;
using System.Configuration;

namespace CT868BLEManagementTool
{
  public partial class frmUPDATETOOL : Form
  {
    /// <summary>
    /// One entry in the hold-off list: a device address and the number of timer ticks left before
    /// that address may be accepted again; HandelScanResults adds entries and the end of
    /// timer1_Tick counts them down.
    /// </summary>
    private class DeviceDelay
    {
      public ulong DeviceAddress;    
      public int DelayTime;
    }
    /// <summary>
    /// States of the scan loop. NONE in m_ProcessStateNew means no transition is pending; IDLE does
    /// nothing, INIT opens a dongle, and SCAN starts scanning and then drains the scan results.
    /// </summary>
    public enum PROCESS_STATES : int
    {
      NONE = 0,
      IDLE,
      INIT,
      SCAN,
    }

    /// <summary>
    /// State whose steady action each tick runs; only timer1_Tick changes it, by copying
    /// m_ProcessStateNew into it.
    /// </summary>
    private PROCESS_STATES m_ProcessState;
    /// <summary>
    /// Pending transition, or NONE. Load and the reconnect button set it to INIT, and the tick
    /// itself sets SCAN or INIT. A tick that applies it runs only the entry action, so the steady
    /// action starts one tick later.
    /// </summary>
    private PROCESS_STATES m_ProcessStateNew;

    /// <summary>
    /// Builds the designer controls, then hides and disables the mode controls inside the mode
    /// group and hides the device stats group; the update radio button stays checked although
    /// hidden.
    /// </summary>
    public frmUPDATETOOL()
    {
      InitializeComponent();
      groupBox_SelectMode.Enabled = true;
      groupBox_SelectMode.Visible = true;
      radioButton_UpdateMode.Visible = false;
      radioButton_UpdateMode.Enabled = false;
      radioButton_ProgramMode.Visible = false;
      radioButton_ProgramMode.Enabled = false;
      comboBox_SelectedType.Visible = false;
      comboBox_SelectedType.Enabled = false;
      radioButton_UpdateMode.Checked = true;
      radioButton_ProgramMode.Checked = false;
      checkBox_ConfigDeviceOnly.Visible = false;
      checkBox_ConfigDeviceOnly.Enabled = false;
      checkBox_PutDeviceIntoTransportState.Visible = false;      
      checkBox_PutDeviceIntoTransportState.Enabled = false;
      checkBox_AllDevices.Visible = false;
      checkBox_AllDevices.Enabled = false;
      groupBox_DeviceStats.Visible = false;
    }

    //========================================================================

    private ulong m_CurrentAddressRaw = 0;
    /// <summary>
    /// Name from the last local-name or device-ID item that HandelScanResults decoded.
    /// </summary>
    private string m_CurrentDeviceName = null;
    /// <summary>
    /// Manufacturer data as formatted text; the detectors in Functions test this string to choose
    /// which parser reads m_ManufacturerDataBytes.
    /// </summary>
    private string m_ManufacturerDataString = null;
    private String m_DeviceType = null;
    private String m_MessageType = null;
    /// <summary>
    /// Firmware rows for the current update, taken from the firmware class that matches the
    /// connected model and passed to BleDongle.UpdateFirmware.
    /// </summary>
    private List<string[]> m_FirmwareData = null;
    private List<byte> m_ManufacturerDataBytes = null;
    /// <summary>
    /// Bootloader revision strings; the firmware step compares the device bootloader revision
    /// against BL_VERSION_V201.
    /// </summary>
    private const String BL_VERSION_V103 = "1.0.3";
    private const String BL_VERSION_V104 = "1.0.4";
    private const String BL_VERSION_V105 = "1.0.5";
    private const String BL_VERSION_V110 = "1.1.0";
    private const String BL_VERSION_V120 = "1.2.0";
    private const String BL_VERSION_V130 = "1.3.0";
    private const String BL_VERSION_V140 = "1.4.0";
    private const String BL_VERSION_V150 = "1.5.0";
    private const String BL_VERSION_V201 = "2.0.1";
     
    /// <summary>
    /// Model strings; the combo box is filled with most of these, and the firmware step switches on
    /// the connected model against them.
    /// </summary>
    private const String DEVICE_NAME_CTBLE = "CTBLE";
    private const String DEVICE_NAME_LXBLE = "LXBLE";
    private const String DEVICE_NAME_CT868BLE = "CT868BLE";
    private const String DEVICE_NAME_CT868OEM = "CT868OEM";
    private const String DEVICE_NAME_CT868KFB = "CT868KFB";
    private const String DEVICE_NAME_CT868G1 = "CT868G1";
    private const String DEVICE_NAME_CT868G2 = "CT868G2";
    private const String DEVICE_NAME_CT868CL1 = "CT868CL1";
    private const String DEVICE_NAME_CT868CL2 = "CT868CL2";
    private const String DEVICE_NAME_SE868CL1 = "SE868CL1";
    private const String DEVICE_NAME_SE868G2 = "SE868G2";
    private const String DEVICE_NAME_IN868BLE = "IN868BLE";
    private const String DEVICE_NAME_IN868KFB = "IN868KFB";
    private const String DEVICE_NAME_IN868OEM = "IN868OEM";
    private const String DEVICE_NAME_CTBEACON = "CTBEACON";
    private const String DEVICE_NAME_INBEACON = "INBEACON";
    private const String DEVICE_NAME_CTDOS    = "CTDOS";
    private const String DEVICE_NAME_CT000000 = "CT000000";

    /// <summary>
    /// Address mask: the SCAN state considers a record only when every bit set in this constant is
    /// also set in the peer address, tested with a bitwise AND.
    /// </summary>
    private const UInt64 VALSAVAN_ID = 0xa050000000;

    /// <summary>
    /// Hold-off in milliseconds before the same address is accepted again; divided by the timer
    /// interval, it gives 5000 / 250 = 20 ticks.
    /// </summary>
    private const int CATCH_DELAY = 5000;
    private List<DeviceDelay> m_DeviceDelayList = new List<DeviceDelay>();

    /// <summary>
    /// Set by the read-configuration button. While it is set, the next connected device has its
    /// configuration read instead of being updated; it is cleared only after a successful read.
    /// </summary>
    private bool m_ReadConfig = false;
    /// <summary>
    /// Status flag from the last decoded manufacturer data; when it is true and the software
    /// revision number is 344 or more, the sensor box shows NOT available.
    /// </summary>
    private bool m_Flag1 = false;
    /// <summary>
    /// Low-battery flag and voltage text from the last decoded manufacturer data; the raw-data path
    /// in HandelScanResults leaves both unchanged.
    /// </summary>
    private bool m_BattLowFlag = false;
    private String m_BattLevel = null;

    //========================================================================

    private String m_StorageLocation;
    /// <summary>
    /// Guards the CheckForUpdateEvent subscription, so repeated update clicks add the handler only
    /// once.
    /// </summary>
    private bool AddedAutoupdateHandler;

    /// <summary>
    /// Sets the title, prepares the storage folder, starts an update check, resets the shared
    /// dongle state, fills the model list and arms the state machine with a pending INIT.
    /// </summary>
    private void frmMAINUpdateTool_Load(object sender, EventArgs e)
    {
      Text = Properties.Resources.application_MainTitleCtbeaconUpdateTool + " V" + Info.AssemblyVersion;
      // Config files default to a folder under the user's documents folder; the file dialogs later
      // move this to the folder of the last file opened or saved.
      m_StorageLocation   = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + Properties.Resources.Valsavan + "\\" + Properties.Resources.application_MainTitleCtbeaconUpdateTool;

      // Runs before any device is seen, so the grid and the file buttons are visible from the
      // start.
      SetWindowHeight();

      if (!System.IO.Directory.Exists(m_StorageLocation))
      {
        // Try to create the directory.
        System.IO.Directory.CreateDirectory(m_StorageLocation);
      }

      // No skip button, no user choice of reminder time, and a fixed reminder after one minute.
      AutoUpdater.ShowSkipButton = false;
      AutoUpdater.LetUserSelectRemindLater = false;
      AutoUpdater.RemindLaterTimeSpan = RemindLaterFormat.Minutes;
      AutoUpdater.RemindLaterAt = 1;

      // The update-info address comes from the app settings. No CheckForUpdateEvent handler is
      // subscribed at this point; button_Update_Click adds it later.
      AutoUpdater.Start(ConfigurationManager.AppSettings["UpdateInfoAddress"]);

      // Initialize in case we need to scan
      BleDongle.dongleConnectionInfo.bleScannerCb = null;
      // Clears the shared dongle state, so the INIT entry action and FindFirstDongle start from
      // nothing.
      BleDongle.dongleConnectionInfo.bleManagerCb = null;
      BleDongle.dongleConnectionInfo.dongleInfo = null;
      BleDongle.dongleConnectionInfo.dongleCommunicator = null;
      BleDongle.dongleConnectionInfo.Scanning = false;

      comboBox_SelectedType.Items.Clear();
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CT868BLE);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CT868G1);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CT868G2);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_SE868G2);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CTBLE);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_LXBLE);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CT868OEM);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CT868KFB);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_IN868BLE);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_IN868KFB);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_IN868OEM);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_CTBEACON);
      comboBox_SelectedType.Items.Add(DEVICE_NAME_INBEACON);
      // Index 0 selects CT868BLE; the constructor keeps this combo box hidden and disabled.
      comboBox_SelectedType.SelectedIndex = 0;

      // IDLE with a pending INIT. The first tick applies INIT, closes any communicator and shows
      // the initializing text; the second tick searches for a dongle.
      m_ProcessState = PROCESS_STATES.IDLE;
      m_ProcessStateNew = PROCESS_STATES.INIT;

      // Each tick stops the timer at its start and restarts it at its end, so 250 ms is the pause
      // between ticks, not a fixed period.
      timer1.Interval = 250;
      timer1.Start();
    }

    public void CheckFirmwareData()
    {
    }
            
    /// <summary>
    /// Runs one step of the scan state machine, then counts down the hold-off list. The timer is
    /// stopped first because a step can block for a long time in connect and update calls, and it
    /// pumps messages through DoEvents and message boxes; without the stop, another tick could
    /// start inside this one. An exception thrown before the final Start leaves the timer stopped.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
      timer1.Stop();
      String tempComboBoxText = null;

      // A transition is pending: apply it, clear it, and run only the entry action of the new
      // state.
      if (m_ProcessStateNew != PROCESS_STATES.NONE)
      {
        m_ProcessState = m_ProcessStateNew;
        m_ProcessStateNew = PROCESS_STATES.NONE ;
        
        switch (m_ProcessState)
        {
          case PROCESS_STATES.NONE:
            break;
          case PROCESS_STATES.IDLE:
            break;
          case PROCESS_STATES.INIT:
            try
            { 
            // Closes any communicator left from an earlier session before FindFirstDongle opens a
            // new one; any error is swallowed, so the label update below is still reached.
            CySmartDongleMgr.GetInstance().CloseCommunicator(BleDongle.dongleConnectionInfo.dongleCommunicator);
            }
            catch (Exception)
            {
            }
            label_Info.Text = Properties.Resources.status_Initializing;
            label_Info.ForeColor = System.Drawing.Color.Red;
            break;
          case PROCESS_STATES.SCAN:
            // Start scanning
            if (BleDongle.StartScan(CyScanType.ACTIVE).IsOK)
            {
              // OK
            }
            else
            {
              // A failed scan start sends the loop back to INIT, which closes the communicator and
              // searches for a dongle again.
              m_ProcessStateNew = PROCESS_STATES.INIT;
            }
            break;
          default:
            // Reachable only if the enum gains a member that has no case here.
            throw new ArgumentOutOfRangeException();
        }
      }
      else
      {
        // No transition is pending: run the steady action of the current state.
        switch (m_ProcessState)
        {
          case PROCESS_STATES.INIT:
            // Success and failure both move to SCAN. After a failure, the SCAN entry's StartScan
            // runs, and if it fails the loop returns to INIT, so the search and the error box
            // repeat each round.
            if (FindFirstDongle())
            {
              label_Info.Text = "Scanning...";
              label_Info.BackColor = SystemColors.Control;
              label_Info.ForeColor = System.Drawing.Color.Green;
              m_ProcessStateNew = PROCESS_STATES.SCAN;
            }
            else
            {
              MessageBox.Show(Properties.Resources.message_ErrorNoDongleFound, Properties.Resources.header_ConnectingToDongle, MessageBoxButtons.OK, MessageBoxIcon.Error);
              label_Info.Text = "Dongle not found...Please reconnect...";
              label_Info.BackColor = SystemColors.Control;
              label_Info.ForeColor = System.Drawing.Color.Red;
              m_ProcessStateNew = PROCESS_STATES.SCAN;
            }
            break;

          case PROCESS_STATES.SCAN:
            // Drains the queue of scan results, always reading index 0 and then removing it. A
            // record is handled only if its address matches the mask, its RSSI meets the threshold
            // and HandelScanResults accepts it; all others are dropped.
            while (BleDongle.scanResults != null && BleDongle.scanResults.Count > 0)
            {
              if ((BleDongle.scanResults[0].PeerDeviceAddress.Address & VALSAVAN_ID) == VALSAVAN_ID)
              {
                // The threshold comes from the RSSI box (range -85 to 0, starting at -55 in the
                // designer). Example: with the threshold at -55, a record at -60 is dropped and
                // one at -50 passes.
                if (BleDongle.scanResults[0].RSSI >= Convert.ToSByte(numericUpDown_RssiLevel.Value))
                {
                  if (HandelScanResults(BleDongle.scanResults[0]))
                  {
                    // Stop scanning
                    if (BleDongle.StopScan().IsOK)
                    {
                      // Reached only after scanning stopped. If StopScan fails, the record is
                      // dropped, and no new transition is set.
                      label_Info.Text = Properties.Resources.status_Connecting;
                      label_Info.ForeColor = System.Drawing.Color.Orange;
          
                      // Drops any connection still held, so the connect below starts from a clean
                      // state.
                      if (BleDongle.peerConnectionInfo.DeviceHandle != null) BleDongle.DisconnectFromPeer(); // just to be sure...

                      // Kept for the reconnect after a firmware update, which needs the same
                      // address.
                      m_CurrentAddressRaw = BleDongle.scanResults[0].PeerDeviceAddress.Address;

                      // Connect, pair, discover
                      if (BleDongle.ConnectPairAndDiscover(m_CurrentAddressRaw, toolStripProgressBar).IsOK)
                      {
                        // Everything from here to the disconnect runs only when connect, pair and
                        // discover succeeded; on failure nothing is shown, and the loop goes back
                        // to SCAN.
                        PlaySound(Properties.Resources.Windows_Hardware_Insert);

                        label_Info.Text = Properties.Resources.status_Connected;
                        label_Info.ForeColor = System.Drawing.Color.MediumBlue;

                        // Fills the info boxes from the generic info read during discovery. The
                        // firmware box shows the bootloader revision and the software box shows
                        // the firmware revision, and later steps read these boxes back.
                        textBox_DeviceName.Text = BleDongle.peerConnectionInfo.GenericInfo.DeviceName;
                        textBox_Manufacturer.Text = BleDongle.peerConnectionInfo.GenericInfo.ManufacturerName;
                        textBox_Type.Text = BleDongle.peerConnectionInfo.GenericInfo.ModelNumber;
                        textBox_HardwareRev.Text = BleDongle.peerConnectionInfo.GenericInfo.HardwareRevision;
                        textBox_SoftwareRev.Text = BleDongle.peerConnectionInfo.GenericInfo.FirmwareRevision;
                        textBox_FirmwareRev.Text = BleDongle.peerConnectionInfo.GenericInfo.BootloaderRevision;

                        // The battery values come from the advertisement decoded by
                        // HandelScanResults, not from the connection.
                        textBox_BattLevel.Text = m_BattLevel + " V";

                        if (m_BattLowFlag)
                        {
                          textBox_BattLevel.ForeColor = System.Drawing.Color.White;
                          textBox_BattLevel.BackColor = System.Drawing.Color.Red;
                          PlaySound(Properties.Resources.Windows_Exclamation);
                        }
                        else
                        {
                          textBox_BattLevel.ForeColor = System.Drawing.Color.White;
                          textBox_BattLevel.BackColor = System.Drawing.Color.Green;
                        }


                        // Turns the software revision into one number as major*1000 + minor*100 +
                        // patch: "3.4.4" gives 3404, and any text that does not split into three
                        // numeric parts gives 0.
                        int swVersion = 0; 
                        try
                        {
                          // Detect if this is a device with the new accelerometer type
                          String[] fw = textBox_SoftwareRev.Text.Split(new Char[] { '.' });
                          swVersion = (Convert.ToInt16(fw[0]) * 1000) + (Convert.ToInt16(fw[1]) * 100) + (Convert.ToInt16(fw[2]));
                        }
                        catch
                        { 
                          swVersion = 0;
                        }

                        // Below 344 the sensor state is not judged, and a 0 from an unreadable
                        // revision lands here too; for example, "0.3.43" gives 343. At 344 or more
                        // the advertised flag decides: set shows NOT available, clear shows OK.
                        if (swVersion < 344)
                        {
                          textBox_AccSensor.ForeColor = System.Drawing.Color.White;
                          textBox_AccSensor.BackColor = System.Drawing.Color.Orange;
                          textBox_AccSensor.Text = "Check manualy!";                          
                        }
                        else if (m_Flag1)
                        {
                          textBox_AccSensor.ForeColor = System.Drawing.Color.White;
                          textBox_AccSensor.BackColor = System.Drawing.Color.Red;
                          textBox_AccSensor.Text =  "NOT available!";
                          PlaySound(Properties.Resources.Windows_User_Account_Control);
                        }
                        else
                        {
                          textBox_AccSensor.ForeColor = System.Drawing.Color.White;
                          textBox_AccSensor.BackColor = System.Drawing.Color.Green;
                          textBox_AccSensor.Text = "OK";
                        }

                        // Read mode, chosen with the read-configuration button; for this device
                        // the update, configuration-write and transport-state steps below are
                        // skipped.
                        if (m_ReadConfig)
                        {
                          // Resets the button that showed CONNECTING while it waited for a device.
                          button_ConfigurationRead.Text = "Read configuration";
                          button_ConfigurationRead.BackColor = SystemColors.Control;
                          button_ConfigurationRead.ForeColor = SystemColors.ControlText;

                          // Read current configuration
                          dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.Clear();
                          // The table was emptied first, so the grid shows only this device's
                          // values; each custom characteristic is read into a fresh list.
                          BleDongle.peerConnectionInfo.CustomInfo = new List<BleDongle.PeerCustomInfo>();
                          if (BleDongle.ReadCustomInfo(ref BleDongle.peerConnectionInfo.CustomInfo, true).IsOK)
                          {
                            foreach (BleDongle.PeerCustomInfo item in BleDongle.peerConnectionInfo.CustomInfo)
                            {
                              // Each characteristic becomes one row, stamped with the device
                              // bootloader revision; the write step later refuses rows whose stamp
                              // differs from the connected device's.
                              DataSet1.tbl_CurrentDeviceConfigurationRow row = dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.Newtbl_CurrentDeviceConfigurationRow();
                              row.Handle = item.Handle;
                              row.Value = item.Value;
                              row.Description = item.Description;
                              row.Format = item.Format;
                              row.Version = BleDongle.peerConnectionInfo.GenericInfo.BootloaderRevision;
                              dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.Addtbl_CurrentDeviceConfigurationRow(row);
                            }

                            SetWindowHeight();

                            // Cleared only on success, so after a failed read the next accepted
                            // device is read instead.
                            m_ReadConfig = false;
                          }
                          else
                          {
                            label_Info.Text = Properties.Resources.error_NotACompatibleDevice;
                            label_Info.ForeColor = System.Drawing.Color.Red;
                          }                        
                        }
                        else
                        {
                          // Firmware is offered only when the bootloader revision is 2.0.1 and the
                          // model is CTBEACON or INBEACON; every other combination is marked not
                          // supported.
                          bool updateRequired = false;
                          bool notSupported   = false;

                          if (textBox_FirmwareRev.Text == BL_VERSION_V201)
                          { 
                            switch (textBox_Type.Text)
                            {
                              case DEVICE_NAME_CTBEACON:
                                m_FirmwareData = FirmwareCTBEACON.CTBEACON_V201_latest_data;
                                // True only when the bundled version is numerically newer than the
                                // device's; updateToNewerVersionAllowed shows the arithmetic.
                                updateRequired = updateToNewerVersionAllowed(textBox_SoftwareRev.Text, FirmwareCTBEACON.CTBEACON_V201_latest_version);
                                break;
                              case DEVICE_NAME_INBEACON:
                                m_FirmwareData = FirmwareINBEACON.INBEACON_V201_latest_data;
                                updateRequired = updateToNewerVersionAllowed(textBox_SoftwareRev.Text, FirmwareINBEACON.INBEACON_V201_latest_version);
                                break;                            
                              default:
                                notSupported = true;
                                break;
                            }
                          }
                          else
                          {
                            notSupported = true;
                          }

                          // Lets pending paint and input messages run before the long update call.
                          System.Windows.Forms.Application.DoEvents();
                          
                          // Update needed?                  
                          if (updateRequired)
                          {
                            label_Info.BackColor = System.Drawing.Color.Red;
                            label_Info.ForeColor = System.Drawing.Color.White;
                            label_Info.Text = "Software update in progress...please wait...";
                            // Forces the red banner to paint now, because UpdateFirmware blocks
                            // the UI thread until it returns.
                            label_Info.Refresh();                      
                            // Passes the device address, the firmware rows, the model, the
                            // progress bar and this form; the result decides between reconnecting
                            // and showing the error text.
                            CyApiErr err = BleDongle.UpdateFirmware(BleDongle.peerConnectionInfo.DeviceAddress.Address, null, m_FirmwareData, BleDongle.peerConnectionInfo.GenericInfo.ModelNumber, null, toolStripProgressBar, this);
                            label_Info.Text = "";
                            label_Info.BackColor = SystemColors.Control;
                            label_Info.ForeColor = Color.Black;
                            if (err.IsOK)
                            {
                              label_Info.Text = Properties.Resources.status_Reconnecting;
                              label_Info.ForeColor = System.Drawing.Color.Orange;

                              // Try again connect, pair, discover
                              if (BleDongle.ConnectPairAndDiscover(m_CurrentAddressRaw, toolStripProgressBar).IsOK)
                              {
                                // After a successful update, the device is connected again by its
                                // stored address so the boxes show the new revisions. If that
                                // connect fails, the old values stay and READY is still shown.
                                textBox_DeviceName.Text = BleDongle.peerConnectionInfo.GenericInfo.DeviceName;
                                textBox_Manufacturer.Text = BleDongle.peerConnectionInfo.GenericInfo.ManufacturerName;
                                textBox_Type.Text = BleDongle.peerConnectionInfo.GenericInfo.ModelNumber;
                                textBox_HardwareRev.Text = BleDongle.peerConnectionInfo.GenericInfo.HardwareRevision;
                                textBox_SoftwareRev.Text = BleDongle.peerConnectionInfo.GenericInfo.FirmwareRevision;
                                textBox_FirmwareRev.Text = BleDongle.peerConnectionInfo.GenericInfo.BootloaderRevision;
                              }

                              label_Info.ForeColor = System.Drawing.Color.Green;
                              label_Info.Text = "Firmware update READY";
                            }
                            else
                            {
                              label_Info.ForeColor = System.Drawing.Color.Red;                            
                              label_Info.Text = "Firmware update FAILED: " + err.Message;
                              PlaySound(Properties.Resources.Windows_Error);
                            }
                          }
                          else if (notSupported)
                          {
                            label_Info.ForeColor = System.Drawing.Color.Blue;
                            comboBox_SelectedType.Text = tempComboBoxText;
                            label_Info.Text = "Device not supported";
                          }
                          else
                          {
                            label_Info.ForeColor = System.Drawing.Color.Green;
                            comboBox_SelectedType.Text = tempComboBoxText;
                            label_Info.Text = "Device already up-to-date";                          
                          }
                          // New configuration to write?
                          if (dataGridView_CurrentDeviceConfiguration.Visible && dataGridView_CurrentDeviceConfiguration.RowCount > 0)
                          {                            
                            // Runs whenever the table has rows, whether an update succeeded,
                            // failed or was not needed. SetWindowHeight keeps the grid visible, so
                            // in practice the row count decides.
                            label_Info.ForeColor = System.Drawing.Color.Green;                            
                            label_Info.Text = "Writing configuration to device...";

                            // Write new configuration
                            byte[] outData = null;
                            // Any failed write, failed read-back, mismatched value or version
                            // mismatch turns this false; a version mismatch also ends the loop at
                            // that row.
                            bool writeOk = true;
                            foreach (var row in tbl_CurrentDeviceConfigurationBindingSource.List)
                            {
                              //Access row values by column names.
                              DataSet1.tbl_CurrentDeviceConfigurationRow r = (DataSet1.tbl_CurrentDeviceConfigurationRow)((System.Data.DataRowView)row).Row;
                              string value = null;
                              
                              // First check version
                              if (BleDongle.peerConnectionInfo.GenericInfo.BootloaderRevision != r.Version)
                              {
                                // Every row carries the bootloader revision it was read with, from
                                // a device or a file; a differing revision refuses this row and
                                // all rows after it.
                                writeOk = false;
                                MessageBox.Show("Configuration is NOT compatible with this bootloader revision...\r\n\r\nDevice version " + BleDongle.peerConnectionInfo.GenericInfo.BootloaderRevision + " <> File version " + r.Version, Properties.Resources.error_FailedDuringWriteAction, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                              }

                              UInt16 handle = r.Handle;

                              // Rows with handle 0 are skipped and do not affect writeOk.
                              if (handle != 0)
                              {
                                // Writes the value in the row's format, then reads the same handle
                                // back and compares the two strings; a difference means the device
                                // did not keep the value, and the message names the parameter.
                                if (BleDongle.WriteCharacteristic(handle, (CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES)r.Format, r.Value, null).IsOK)
                                {
                                  if (BleDongle.ReadCharacteristic(handle, (CyEnumDefenitions.BLE_CHAR_PRESENTATION_FORMAT_DESCRIPTOR_VALUES)r.Format, ref value, ref outData).IsOK)
                                  {
                                    // Check if written value is correct
                                    if (r.Value != value)
                                    {
                                      writeOk = false;
                                      MessageBox.Show("Write error...\r\n\r\n" + r.Description + ":\r\n\r\nWritten (" + r.Value + ") <> Read (" + value + ")\r\n\r\n>>> Parameter or Device may be locked! <<<", Properties.Resources.error_FailedDuringWriteAction, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                  }
                                  else
                                  {
                                    writeOk = false;
                                  }
                                }
                                else
                                {
                                  writeOk = false;
                                }
                              }
                            }
                            // Result for the whole table; apart from the version check, a failed
                            // row does not stop later rows.
                            if (writeOk)
                            {
                              label_Info.ForeColor = System.Drawing.Color.Green;
                              label_Info.Text = "Writing configuration to device...OK";
                            }
                            else
                            {
                              label_Info.ForeColor = System.Drawing.Color.Red;
                              label_Info.Text = "Writing configuration to device...ERROR";
                              System.Media.SystemSounds.Exclamation.Play();
                            }
                          }
                          // Put device intro transport state? (That is, switch it completely off and stop all beacon functions
                          if (checkBox_PutDeviceIntoTransportState.Checked)
                          {
                            // Writes the transport value to the bootloader-mode characteristic,
                            // whose handle and format come from CT868BLE_DATA_ARRAY at the indexes
                            // BleDongle reports for the connected device.
                            if (BleDongle.WriteCharacteristic(CyEnumDefenitions.CT868BLE_DATA_ARRAY[BleDongle.GetBleHandlerTableIndex(), BleDongle.GetBleBootloaderModeDataIndex()].CHAR, CyEnumDefenitions.CT868BLE_DATA_ARRAY[BleDongle.GetBleHandlerTableIndex(), BleDongle.GetBleBootloaderModeDataIndex()].FORMAT, CyEnumDefenitions.BLE_BOOTMODE_TRANSPORT, null).IsNotOK)
                            {
                              MessageBox.Show("Something went wrong while putting device into transport state!\r\n\r\nPlease retry...", "Error...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                          }
                        }
                        // Release connection
                        BleDongle.DisconnectFromPeer();
                        // Disconnects after every path that follows a successful connect, then
                        // plays the removal sound.
                        PlaySound(Properties.Resources.Windows_Hardware_Remove);
                      }
                      // Scanning was stopped above, so a new SCAN transition is needed for the
                      // next tick's entry action to restart it; records still queued are processed
                      // in this same tick.
                      m_ProcessStateNew = PROCESS_STATES.SCAN;
                    }
                  }
                }
              }
              // Every record is removed after its turn, accepted or not, so the loop ends once the
              // queue is empty.
              BleDongle.scanResults.RemoveAt(0);
            }
            break;
                      
          case PROCESS_STATES.IDLE:
            break;

          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      // Counts each hold-off entry down by one per tick and removes it at zero; i is stepped back
      // so the entry that slides into the freed slot is not skipped. Example: an entry added with
      // 20 ends after 20 ticks, about 5 s plus the time the ticks themselves take.
      for (int i = 0; i < m_DeviceDelayList.Count; i++)
      {
        if (m_DeviceDelayList[i].DelayTime > 0)
        {
          if (--m_DeviceDelayList[i].DelayTime == 0)
          {
            m_DeviceDelayList.RemoveAt(i--);
          }
        }
        // Switch back to scanning
        if (m_DeviceDelayList.Count == 0)
        {
          // Inside the loop, so this runs only on ticks where the list was non-empty at the start
          // and has just emptied.
          label_Info.Text = "Scanning...";
          label_Info.BackColor = SystemColors.Control;
          label_Info.ForeColor = System.Drawing.Color.Green;
        }
      }
      timer1.Start();
    }

    /// <summary>
    /// Probes every serial port for a dongle and connects through the first one that answers.
    /// Returns true once BleDongle.ConnectToDongle succeeds, and false if no port answered or none
    /// could be connected. The label_Info text follows the port being tried.
    /// </summary>
    private bool FindFirstDongle()
    {
      label_Info.Text = Properties.Resources.status_SearchingDongle;
      label_Info.ForeColor = System.Drawing.Color.Red;
      string[] ArrayComPortNames = null;
      // MaLoop counts the reply bytes received on the current port; it decides below whether the
      // reply is checked.
      int MaLoop = 0;

      // Determine which dongle is attached to the PC by 
      // Getting the name of all COM Ports on the PC
      ArrayComPortNames = SerialPort.GetPortNames();

      //Search for the first PSoC Dongle on the PC
      if (ArrayComPortNames.Count() > 0)
      {
        foreach (string strComPort in ArrayComPortNames)
        {
          byte ArrayTxBuffer_H = 0xFC;
          byte ArrayTxBuffer_L = 0x00;
          // Fixed request frame written to each port; the first two reply bytes are checked below.
          byte[] ArrayTx = new byte[] { 0x43, 0x59, 0x00, ArrayTxBuffer_H, ArrayTxBuffer_L, 0x00 };
          Byte[] ArrayRx = new byte[8];

          // A new port object is created for each port name and closed after each attempt.
          SerialPort TestingSerialPort = new SerialPort();
          UInt16 BaudIndex = 0;
          // Two attempts per port: BaudIndex rises with each attempt, so the first uses 115200 and
          // the retry 921600.
          int[] BAUD_RATE_ARRAY = new int[] { 115200, 921600 };

          MaLoop = 0;
          // Reading all eight bytes sets retry to 0; any exception, including a 500 ms read
          // timeout on a byte, uses up one attempt.
          Int32 retry = 2;
          while (retry > 0)
          {
            try
            {
              //Setting the port settings to open on the found port
              if (TestingSerialPort.IsOpen) TestingSerialPort.Close();
              TestingSerialPort.PortName = strComPort;
              TestingSerialPort.BaudRate = BAUD_RATE_ARRAY[BaudIndex++];
              TestingSerialPort.DataBits = 8;
              TestingSerialPort.StopBits = StopBits.One;
              TestingSerialPort.Parity = Parity.None;
              TestingSerialPort.ReadTimeout = 500;
              TestingSerialPort.WriteTimeout = 2000;
              TestingSerialPort.Handshake = Handshake.None;
              //Opening the serial port to send and receive data
              TestingSerialPort.Open();

              //Sending the request to the dongle
              TestingSerialPort.Write(ArrayTx, 0, ArrayTx.Length);

              //Reading back the response through the serial port
              MaLoop = 0;
              // Reads one byte per call until the 8-byte buffer is full.
              while (MaLoop < ArrayRx.Length)
              {
                TestingSerialPort.Read(ArrayRx, MaLoop, 0x01);
                MaLoop = MaLoop + 1;
              }
              TestingSerialPort.Close();
              retry = 0;
            }
            catch (System.Exception)
            {                          
              //Closing the port
              if (TestingSerialPort.IsOpen) TestingSerialPort.Close();

              retry--;
            }
          }
          // Only a port that returned at least one byte is checked, and only its first two bytes
          // are compared.
          if (MaLoop > 0)
          {
            //Check the 2 byte response to verify TX and RX of data
            if (ArrayRx[0] == 0xBD && ArrayRx[1] == 0xA7)
            {
              CyApiErr cyApiErr = CyApiErr.OK;

              string labelText = label_Info.Text;
              label_Info.Text = labelText + "(" + strComPort + ")";
              this.Refresh();
              // Tries the three dongle types in order and keeps the first that connects.
              cyApiErr = BleDongle.ConnectToDongle(strComPort, CyDongleInfo.CySmartDongleType.CY_PSOC4_BLE_ALPHA);
              if (cyApiErr.IsNotOK)
              {
                cyApiErr = BleDongle.ConnectToDongle(strComPort, CyDongleInfo.CySmartDongleType.CY_PSOC4_BLE_BETA);
              }
              if (cyApiErr.IsNotOK)
              {
                cyApiErr = BleDongle.ConnectToDongle(strComPort, CyDongleInfo.CySmartDongleType.CY_PSOC4_BLE_PRODUCTION);
              }

              if (cyApiErr.IsOK)
              {
                // Shows the type and port the library reports for the connected dongle, and stops
                // probing the other ports.
                label_Info.Text = Properties.Resources.status_Connected + "(" + BleDongle.dongleConnectionInfo.dongleInfo.DongleType.ToString() + " - " + BleDongle.dongleConnectionInfo.dongleInfo.COMPortName + ")";
                label_Info.ForeColor = System.Drawing.Color.Green;
                this.Refresh();
                return true;
              }
              else
              {
                // Restores the label without the port suffix before the next port is tried.
                label_Info.Text = labelText;
                this.Refresh();
              }
            }//close if(check 2 byte response)
          }
        }//close for loop
      }
      return false;
    }

    /// <summary>
    /// Decodes one scan record into the m_ fields and returns whether it belongs to a device that
    /// should be connected now. Parsed advertisement items are used when present; otherwise the
    /// manufacturer data is cut out of the raw bytes. The decoded device type is then checked
    /// against a reject list, and the address against the hold-off list. Any exception returns
    /// Found as it stood at that point.
    /// </summary>
    private bool HandelScanResults(CyScanRecord item)
    {
      bool Found = false;

      try
      {
        // Scan responses are skipped entirely and return false.
        if (item.AdvertisementType != CyBleAdvEventType.CY_BLE_ADV_SCAN_RSP)
        {
          if (item.AdvertisementData.Items.Count > 0)
          {
            // Only name items and manufacturer-specific data are used; every other type is read
            // past. If a record holds several manufacturer items, the last one wins.
            for (int j = 0; j < item.AdvertisementData.Items.Count; j++)
            {
              switch ((CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES)item.AdvertisementData.Items[j].Type)
              {
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.FLAGS:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.INCOMPLETE_16_BIT_SERVICE_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.COMPLETE_16_BIT_SERVICE_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.INCOMPLETE_32_BIT_SERVICE_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.COMPLETE_32_BIT_SERVICE_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.INCOMPLETE_128_BIT_SERVICE_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.COMPLETE_128_BIT_SERVICE_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.TX_POWER_LEVEL:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SLAVE_CONNECTION_INTERVAL_RANGE:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SERVICE_SOLICITATION_16_BIT_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SERVICE_SOLICITATION_128_BIT_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SERVICE_DATA_16_BIT_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.PUBLIC_TARGET_ADDRESS:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.RANDOM_ADDRESS:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.APPEARANCE:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.ADVERTISING_INTERVAL:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.LE_BLUETOOTH_DEVICE_ADDRESS:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.LE_ROLE:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SERVICE_SOLICITATION_32_BIT_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SERVICE_DATA_32_BIT_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SERVICE_DATA_128_BIT_UUID:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.URI:
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.SHORTENED_LOCAL_NAME:
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.COMPLETE_LOCAL_NAME:
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.DEVICE_ID:
                  // Shortened name, complete name and device ID all go into the same field; the
                  // last one in the record wins.
                  m_CurrentDeviceName = Functions.FormatDataToString(item.AdvertisementData.Items[j]);
                  break;
                case CyEnumDefenitions.BLE_ADVERTISEMENT_DATA_TYPES.MANUFACTURER_SPECIFIC_DATA:
                  // The byte list and its text form come from the same item: the text picks the
                  // parser, and the parser decodes the bytes.
                  m_ManufacturerDataBytes = item.AdvertisementData.Items[j].Data;
                  // Just get the manufacturer data.
                  m_ManufacturerDataString = Functions.FormatDataToString(item.AdvertisementData.Items[j]);
                  // For iOS #1
                  if (Functions.DetectIbeacon(m_ManufacturerDataString))
                  {
                    // Both detector branches use the same parser, which also takes the local
                    // address. Data that neither detector matches falls to the last branch's
                    // parser, so Found becomes true for any manufacturer item that parses without
                    // throwing.
                    Functions.APPLE_MESSAGE_INFO iBeaconMsgObj = Functions.GetAppleMessageInfo(m_ManufacturerDataBytes, item.LocalDeviceAddress.Address);
                    m_DeviceType = iBeaconMsgObj.DeviceType;
                    m_MessageType = iBeaconMsgObj.MessageStatus.MessageType;
                    m_Flag1 = iBeaconMsgObj.MessageStatus.Flag1;
                    m_BattLowFlag = iBeaconMsgObj.MessageStatus.LowBatt;
                    m_BattLevel = iBeaconMsgObj.DeviceBatteryVoltage;
                    Found = true;
                  }
                  // For iOS #2
                  else if (Functions.DetectImessage(m_ManufacturerDataString))
                  {
                    Functions.APPLE_MESSAGE_INFO iMessageObj = Functions.GetAppleMessageInfo(m_ManufacturerDataBytes, item.LocalDeviceAddress.Address);
                    m_DeviceType = iMessageObj.DeviceType;
                    m_MessageType = iMessageObj.MessageStatus.MessageType;
                    m_Flag1 = iMessageObj.MessageStatus.Flag1;
                    m_BattLowFlag = iMessageObj.MessageStatus.LowBatt;
                    m_BattLevel = iMessageObj.DeviceBatteryVoltage;
                    Found = true;
                  }
                  else
                  {
                    Functions.VALSAVAN_MESSAGE_INFO ValsavanMsgObj = Functions.GetValsavanMessageInfo(m_ManufacturerDataBytes);
                    m_DeviceType = ValsavanMsgObj.DeviceType;
                    m_MessageType = ValsavanMsgObj.MessageStatus.MessageType;
                    m_Flag1 = ValsavanMsgObj.MessageStatus.Flag1;
                    m_BattLowFlag = ValsavanMsgObj.MessageStatus.LowBatt;
                    m_BattLevel = ValsavanMsgObj.DeviceBatteryVoltage;
                    Found = true;
                  }
                  break;
                default:
                  break;
              }
            }
          }
          else if (item.AdvertisementData.RawData.Length > 0)
          {
            try
            {
              // Without parsed items, manufacturer data comes from the raw bytes. Bytes 8 to 17
              // become ten space-separated hex pairs for the detectors (bytes 0x0A and 0x1B give
              // "0A 1B"), and the parser gets everything from byte 8 on. A record shorter than 18
              // bytes throws, the catch swallows it and Found stays false.
              string manufacturerDataString = "";
              for (int i = 8; i < 18; i++)
              {
                if (manufacturerDataString.Length > 0) manufacturerDataString = manufacturerDataString + " ";
                manufacturerDataString = manufacturerDataString + item.AdvertisementData.RawData[i].ToString("X2");
              }
              m_ManufacturerDataString = manufacturerDataString;

              m_ManufacturerDataBytes = new List<byte>(item.AdvertisementData.RawData);
              m_ManufacturerDataBytes.RemoveRange(0, 8);
              // For iOS #1
              if (Functions.DetectIbeacon(m_ManufacturerDataString))
              {
                // This path sets only the device type and message type; the flag, low-battery and
                // voltage fields keep the values of an earlier record.
                Functions.APPLE_MESSAGE_INFO iBeaconMsgObj = Functions.GetAppleMessageInfo(m_ManufacturerDataBytes, item.LocalDeviceAddress.Address);
                m_DeviceType = iBeaconMsgObj.DeviceType;
                m_MessageType = iBeaconMsgObj.MessageStatus.MessageType;
                Found = true;
              }
              // For iOS #2
              else if (Functions.DetectImessage(m_ManufacturerDataString))
              {
                Functions.APPLE_MESSAGE_INFO iMessageObj = Functions.GetAppleMessageInfo(m_ManufacturerDataBytes, item.LocalDeviceAddress.Address);
                m_DeviceType = iMessageObj.DeviceType;
                m_MessageType = iMessageObj.MessageStatus.MessageType;
                Found = true;
              }
              else
              {
                Functions.VALSAVAN_MESSAGE_INFO ValsavanMsgObj = Functions.GetValsavanMessageInfo(m_ManufacturerDataBytes);
                m_DeviceType = ValsavanMsgObj.DeviceType;
                m_MessageType = ValsavanMsgObj.MessageStatus.MessageType;
                Found = true;
              }
            }
            catch (Exception)
            {
            }
          }
        }

        //Display only type and message type
        if (Found)
        {
          // Device types in these lists are rejected; any other type, null included, keeps Found.
          switch (m_DeviceType)
          {
            case "HANDZN":
            case "ROOKML":
            case "MOTION":
            case "DEURCN":
            case "TAFELA":
            case "CONTAC":
            case "WATERM":
            case "WARMTE":
            case "COMELD":
            case "TREKRD":
            case "WELZYN":
            case "VALDET":
            case "USBDNG":
            case "LOCATR":
              Found = false;
              break;
            case "RESRVD":
            case "UNKNWN":
              Found = false;
              break;
            default:
              break;
          }

          if (Found)
          {
            switch (m_MessageType)
            {
              case "Alarm":
                break;
              case "Failsafe":
                break;
              default:
                break;
            }
          }

          if (Found)
          {
            // Check if seen too resently
            for (int i = 0; i < m_DeviceDelayList.Count; i++)
            {
              // An address still in the hold-off list rejects the record.
              if (m_DeviceDelayList[i].DeviceAddress == item.PeerDeviceAddress.Address)
              {
                Found = false;
              }
            }

            // Add item
            DeviceDelay deviceDelay = new DeviceDelay();
            // 5000 / 250 = 20 ticks, counted down at the end of each timer1_Tick.
            deviceDelay.DelayTime = CATCH_DELAY / timer1.Interval;
            deviceDelay.DeviceAddress = item.PeerDeviceAddress.Address;
            m_DeviceDelayList.Add(deviceDelay);
          }
        }
        return Found;
      }
      catch (Exception)
      {
        return Found;
      }
    }
    //=============================================================================

    private void frmUPDATETOOL_FormClosing(object sender, FormClosingEventArgs e)
    {
      //Stopping the scan operation if not stopped by some kind of error 
      //and closing the communicator of the port.
      BleDongle.StopScan();
      //Closing the communicator channel
      if (BleDongle.dongleConnectionInfo.dongleCommunicator != null)
        CySmartDongleMgr.GetInstance().CloseCommunicator(BleDongle.dongleConnectionInfo.dongleCommunicator);
    }

    /// <summary>
    /// Forces an immediate repaint on every text change, because most changes happen while the UI
    /// thread is busy in blocking dongle calls and a normal repaint would wait.
    /// </summary>
    private void label_Info_TextChanged(object sender, EventArgs e)
    {
      label_Info.Refresh();
    }

    /// <summary>
    /// The model combo box is enabled only in program mode; the constructor hides both radio
    /// buttons and the combo box.
    /// </summary>
    private void radioButton_ProgramMode_CheckedChanged(object sender, EventArgs e)
    {
      comboBox_SelectedType.Enabled = radioButton_ProgramMode.Checked;
    }

    /// <summary>
    /// Only sets m_ReadConfig and marks the button; the read itself happens in timer1_Tick when the
    /// next device connects.
    /// </summary>
    private void button_ConfigurationRead_Click(object sender, EventArgs e)
    {
      // Put this process in a separete loop
      button_ConfigurationRead.Text = "CONNECTING...";
      button_ConfigurationRead.BackColor = System.Drawing.Color.Red;
      button_ConfigurationRead.ForeColor = System.Drawing.Color.White;
      m_ReadConfig = true;
    }

    /// <summary>
    /// Loads a configuration table from an XML file. The timer is off meanwhile, so no tick runs
    /// while the modal dialog pumps messages.
    /// </summary>
    private void button_ReadFromFile_Click(object sender, EventArgs e)
    {
      timer1.Enabled = false;
     
      try
      {
        openConfigurationFileDialog.Filter = "Valsavan XML files|*.cxf|All files|*.*";
        openConfigurationFileDialog.InitialDirectory = m_StorageLocation;
        if (openConfigurationFileDialog.ShowDialog() == DialogResult.OK)
        {
          dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.Clear();
          // The table is cleared first, so the file's rows replace the current ones rather than
          // adding to them.
          dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.ReadXml(openConfigurationFileDialog.FileName);
          // The next dialog opens in this folder.
          m_StorageLocation = Path.GetDirectoryName(openConfigurationFileDialog.FileName);

          SetWindowHeight();
          // Shows the bootloader revision stamped on the first row; a file with no rows throws
          // here after the table is already loaded, and the error box reports it.
          textBox_ConfigFileRevision.Text = dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration[0].Version;
        }
      }
      catch (Exception exception)
      {
        MessageBox.Show(exception.Message, Properties.Resources.error_FailedDuringReadAction, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      timer1.Enabled = true;
    }

    /// <summary>
    /// Saves the table as XML, with the same timer pause as the read.
    /// </summary>
    private void button_WriteToFile_Click(object sender, EventArgs e)
    {
      timer1.Enabled = false;

      try
      {
        saveConfigurationFileDialog.Filter = "Valsavan XML files|*.cxf|All files|*.*";
        saveConfigurationFileDialog.InitialDirectory = m_StorageLocation;
        if (saveConfigurationFileDialog.ShowDialog() == DialogResult.OK)
        {
          // Writes the rows now in the table, including any loaded from a device or an earlier
          // file, each with its version stamp.
          dataSet_frmUPDATETOOL.tbl_CurrentDeviceConfiguration.WriteXml(saveConfigurationFileDialog.FileName);
          m_StorageLocation = Path.GetDirectoryName(saveConfigurationFileDialog.FileName);
        }
      }
      catch (Exception exception)
      {
        MessageBox.Show(exception.Message, Properties.Resources.error_FailedDuringWriteAction, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      timer1.Enabled = true;
    }

    /// <summary>
    /// After confirmation, removes grid rows one at a time from the top; because the grid is bound,
    /// each removal also deletes the row from the bound table. Yes is the default button.
    /// </summary>
    private void button_ClearConfiguration_Click(object sender, EventArgs e)
    {
      if (dataGridView_CurrentDeviceConfiguration.Rows.Count > 0)
      {
        if (MessageBox.Show("The current configuration will be cleared...\r\n\r\nAre you sure?", "Clear configuration in table...", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
        {
          while (dataGridView_CurrentDeviceConfiguration.RowCount > 0)
          {
            dataGridView_CurrentDeviceConfiguration.Rows.RemoveAt(0);
          }
          textBox_ConfigFileRevision.Text = "";
          SetWindowHeight();
        }
      }
    }

    /// <summary>
    /// Only makes the grid, its label and four buttons visible; nothing here changes a size. It
    /// runs at load, after a file read, after a device read and after clearing, so the grid stays
    /// visible and the write step in the timer depends only on the row count.
    /// </summary>
    private void SetWindowHeight()
    {
      dataGridView_CurrentDeviceConfiguration.Visible = true;

      label_ConfigurationInfo.Visible = true;

      button_ConfigurationRead.Visible = true;

      button_ClearConfiguration.Visible = true;

      button_ReadFromFile.Visible = true;

      button_WriteToFile.Visible = true;
    }

    /// <summary>
    /// Sets a pending INIT: the next tick closes the current communicator, and the tick after
    /// searches for a dongle again.
    /// </summary>
    private void button_ReconnectDongle_Click(object sender, EventArgs e)
    {
      m_ProcessStateNew = PROCESS_STATES.INIT;
    }

    /// <summary>
    /// Asks for confirmation when checked, defaulting to No. Answering No unchecks the box, which
    /// re-enters this handler with Checked false before the colors below are set.
    /// </summary>
    private void checkBox_PutDeviceIntoTransportState_CheckedChanged(object sender, EventArgs e)
    {
      if (checkBox_PutDeviceIntoTransportState.Checked)
      { 
        if (MessageBox.Show("WARNING!\r\n\r\nAll devices that connect or update will be put in TRANSPORT STATE, that is, the device is completely switched off and all beacon functions will STOP.\r\n\r\n Do you want to continue?", "Transport state...", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
        {
          checkBox_PutDeviceIntoTransportState.Checked = false;
        }
      }
  
      if (checkBox_PutDeviceIntoTransportState.Checked)
      {
        checkBox_PutDeviceIntoTransportState.BackColor = System.Drawing.Color.Red;
        checkBox_PutDeviceIntoTransportState.ForeColor = System.Drawing.Color.White;
      }
      else
      {
        checkBox_PutDeviceIntoTransportState.BackColor = System.Drawing.Color.LightYellow;
        checkBox_PutDeviceIntoTransportState.ForeColor = System.Drawing.Color.DarkBlue;
      }
    }

    /// <summary>
    /// SoundPlayer.Play plays asynchronously, so the call returns without waiting for the sound to
    /// end.
    /// </summary>
    private void PlaySound(UnmanagedMemoryStream SoundFile)
    {
      System.Media.SoundPlayer player = new System.Media.SoundPlayer(SoundFile);
      player.Play();
    }

    /// <summary>
    /// Only changes colors; the constructor keeps this box hidden and disabled.
    /// </summary>
    private void checkBox_ConfigDeviceOnly_CheckedChanged(object sender, EventArgs e)
    {
      if (checkBox_ConfigDeviceOnly.Checked)
      {
        checkBox_ConfigDeviceOnly.BackColor = System.Drawing.Color.Red;
        checkBox_ConfigDeviceOnly.ForeColor = System.Drawing.Color.White;
      }
      else
      {
        checkBox_ConfigDeviceOnly.BackColor = System.Drawing.Color.LightYellow;
        checkBox_ConfigDeviceOnly.ForeColor = System.Drawing.Color.DarkBlue;
      }
    }

    /// <summary>
    /// Returns true when newestVersion is numerically greater than connectedVersion, both turned
    /// into major*1000 + minor*100 + patch. An empty connectedVersion counts as "0.0.0". Example:
    /// "2.1.5" gives 2105 and "2.2.0" gives 2200, so the update is allowed. A version with fewer
    /// than three parts, or a part that is not a number, throws to the caller.
    /// </summary>
    private bool updateToNewerVersionAllowed(string connectedVersion, string newestVersion)
    {
      String[] connectedVersionSplit = connectedVersion.Length > 0 ? connectedVersion.Split(new Char[] { '.' }) : "0.0.0".Split(new Char[] { '.' });
      String[] newestVersionSplit = newestVersion.Split(new Char[] { '.' });

      int connectectVersionCalc = (Convert.ToInt16(connectedVersionSplit[0]) * 1000) + (Convert.ToInt16(connectedVersionSplit[1]) * 100) + (Convert.ToInt16(connectedVersionSplit[2]));
      int newestVersionCalc = (Convert.ToInt16(newestVersionSplit[0]) * 1000) + (Convert.ToInt16(newestVersionSplit[1]) * 100) + (Convert.ToInt16(newestVersionSplit[2]));

      return newestVersionCalc > connectectVersionCalc;
    }

    /// <summary>
    /// Subscribes the custom result handler once, then starts a new update check using the address
    /// from the app settings.
    /// </summary>
    private void button_Update_Click(object sender, EventArgs e)
    {
      if (!AddedAutoupdateHandler)
      {
        // Always force update, if requested by user
        AddedAutoupdateHandler = true;
        AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
      }
      AutoUpdater.Start(ConfigurationManager.AppSettings["UpdateInfoAddress"]);
    }

    /// <summary>
    /// Shows the result of an update check. A mandatory update gets an OK-only box, others a Yes/No
    /// box; on agreement DownloadUpdate runs. Network failures get a connection message, and other
    /// errors show their own message and type.
    /// </summary>
    private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
    {
      if (args.Error == null)
      {
        if (args.IsUpdateAvailable)
        {
          DialogResult dialogResult;
          // Mandatory is read through Value, so the update info must supply it for this branch.
          if (args.Mandatory.Value)
          {
            dialogResult =
                MessageBox.Show(
                    string.Format(
                        "There is new version {0} available. You are using version {1}. This is required update. Press Ok to begin updating the application.", args.CurrentVersion, args.InstalledVersion),
                    @"Update Available",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
          }
          else
          {
            dialogResult =
                MessageBox.Show(
                    string.Format(
                        "There is new version {0} available. You are using version {1}. Do you want to update the application now?", args.CurrentVersion, args.InstalledVersion),
                    @"Update Available",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);
          }

          if (dialogResult.Equals(DialogResult.Yes) || dialogResult.Equals(DialogResult.OK))
          {
            try
            {
              if (AutoUpdater.DownloadUpdate(args))
              {
                // Exits only when DownloadUpdate returns true; on false the application keeps
                // running, and an exception is shown in a message box.
                Application.Exit();
              }
            }
            catch (Exception exception)
            {
              MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButtons.OK,
                  MessageBoxIcon.Error);
            }
          }
        }
        else
        {
          MessageBox.Show(@"There is no update available please try again later.", @"No update available",
              MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
      else
      {
        // A WebException means the update server could not be reached; any other error shows its
        // own text with its type name as the title.
        if (args.Error is WebException)
        {
          MessageBox.Show(
              @"There is a problem reaching update server. Please check your internet connection and try again later.",
              @"Update Check Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else
        {
          MessageBox.Show(args.Error.Message,
              args.Error.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private void panel1_Paint(object sender, PaintEventArgs e)
    {

    }
  }
}
