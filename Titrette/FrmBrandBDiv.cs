/*
 * Runs one Titrette on its serial port: the window edits a second BDivCfg built from the manager's
 * entry, talks to the device through BrandBDivDevice, and reports each change to the instrument
 * manager through ConfigChanged. Load stores the window handle in both settings objects and posts
 * ConnectDevice, which opens the port and, on success, runs ReadConstants. Volumes arrive on the
 * port's thread through NewAction and are passed to the UI thread. There AddVolume lists each
 * volume and appends a line to the log file. Closing disconnects, hands back the final settings
 * and only then raises DeviceClosed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;


namespace BRAND {
	//Instrument window of one Titrette
	public class FrmBrandBDiv : System.Windows.Forms.Form {

		//Settings of this device, given back to the instrument manager with ConfigChanged
		public BDivCfg m_MyCfg;

		//Entry of the device in the list of the instrument manager
		private BDivCfg m_DeviceCfg;

		//m_Modus = 0: Standard, 1: Service-Level, 2: Hersteller-Level
		private int m_Modus;

		//Instrument manager
		private FrmLoungeApp m_Lounge;

		//Device on the serial port
		private BrandBDivDevice m_Device;

		//Controls of the form
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Filled by ReadConstants with serial number, type and firmware; emptied when Apply
		/// switches to another port, until the new connection reads them again.
		/// </summary>
		private System.Windows.Forms.Label LblDevice;
		/// <summary>
		/// Shows the connection state, but AddVolume also writes a failed log write's message here,
		/// replacing the connection text.
		/// </summary>
		private System.Windows.Forms.Label LblConnection;
		/// <summary>
		/// One entry per reported volume, with three decimals followed by " ml".
		/// </summary>
		private System.Windows.Forms.ListBox LstVolumes;
		private System.Windows.Forms.Button BtnGetVolume;
		private System.Windows.Forms.Label LblName;
		private System.Windows.Forms.TextBox TxtName;
		private System.Windows.Forms.Label LblComPort;
		private System.Windows.Forms.TextBox TxtComPort;
		private System.Windows.Forms.Label LblLogFile;
		private System.Windows.Forms.TextBox TxtLogFile;
		private System.Windows.Forms.Button BtnApply;
		private System.Windows.Forms.GroupBox GrpUserCal;
		private System.Windows.Forms.TextBox TxtUserCal;
		private System.Windows.Forms.Button BtnUserCal;
		private System.Windows.Forms.Label LblUserCal;
		private System.Windows.Forms.GroupBox GrpServiceCal;
		private System.Windows.Forms.TextBox TxtServiceCal;
		private System.Windows.Forms.Button BtnServiceCal;
		private System.Windows.Forms.Label LblServiceCal;
		private System.Windows.Forms.GroupBox GrpSerialNo;
		private System.Windows.Forms.TextBox TxtSerialNo;
		private System.Windows.Forms.Button BtnSerialNo;
		private System.Windows.Forms.ToolTip HelpTextDevice;

		//Event for closed instrument window
		public event DeviceClosedEventHandler DeviceClosed;

		//Event for changed settings
		public event ConfigChangedEventHandler ConfigChanged;

		//send Event for changed settings to the instrument manager
		private void OnConfigChanged() {
			// Handlers get this form as sender and empty EventArgs; the changed values are in the
			// public m_MyCfg.
			if (this.ConfigChanged != null) {
				this.ConfigChanged(this, new EventArgs());
			}
		}//OnConfigChanged

		//Constructor of the instrument window
		public FrmBrandBDiv(BDivCfg cfg, int modus, FrmLoungeApp lounge) {

			InitializeComponent();

			// m_DeviceCfg keeps the manager's own entry and only ever gets the window handle; all
			// edits go to m_MyCfg, a separate BDivCfg built from cfg.
			m_DeviceCfg=cfg;
			m_MyCfg=new BDivCfg(cfg);
			m_Modus=modus;
			m_Lounge=lounge;
			m_Device=new BrandBDivDevice();
			// Subscribed before any connection exists, so no action reported after Connect is
			// missed.
			m_Device.NewAction += new EventHandler<BrandBDivDevice.BDivEventArgs>(this.Device_NewAction);

			this.Text=m_MyCfg.Name;
			TxtName.Text=m_MyCfg.Name;
			TxtComPort.Text=m_MyCfg.COMx;
			TxtLogFile.Text=m_MyCfg.LogFileName;
			// F3 gives three decimals in the current culture, e.g. -0.012; BtnUserCal_Click parses
			// this text back.
			TxtUserCal.Text=m_MyCfg.AdjustmentValue.ToString("F3");

			//Service calibration from service level, serial number only at manufacturer level
			GrpServiceCal.Visible=(m_Modus>=1);
			GrpSerialNo.Visible=(m_Modus>=2);

			// Tool tips start active unless the CFG_TOOLTIP_OFF bit is set; later
			// ExpertModusChanged events overwrite this.
			HelpTextDevice.Active=((m_MyCfg.Flags & (uint)CfgFlag.CFG_TOOLTIP_OFF)==0);
			// Removed again in FrmBrandBDiv_FormClosed, so the manager stops calling a closed
			// window.
			m_Lounge.ExpertModusChanged += new ExpertModusChangedEventHandler(this.ExpertModusChanged_Event);
		}//FrmBrandBDiv


		//Window handle exists: the instrument manager finds the device by it
		private void FrmBrandBDiv_Load(object sender, System.EventArgs e) {
			// Both objects get the handle: the manager's own entry and the settings sent with
			// ConfigChanged.
			m_DeviceCfg.Handle=this.Handle;
			m_MyCfg.Handle=this.Handle;
			// Paired with the decrement at the end of FrmBrandBDiv_FormClosed.
			Program.OpenedDevicesCount++;

			//Connect after Show has returned, when the instrument manager has registered its events
			this.BeginInvoke(new MethodInvoker(this.ConnectDevice));
		}//FrmBrandBDiv_Load


		//Connect the device and read its constants
		private void ConnectDevice() {
			// A port name under three characters, such as "" or "C3", fails as ERR_PORT without
			// touching the device.
			BrandPort.OpenError Result=(m_MyCfg.COMx.Length<3 ? BrandPort.OpenError.ERR_PORT : m_Device.Connect(m_MyCfg.COMx));
			if (Result!=BrandPort.OpenError.ERR_NONE) {
				// The port's own error text is preferred when a port object exists; otherwise the
				// enum name, e.g. ERR_PORT, is shown.
				LblConnection.Text="Not connected (" + m_MyCfg.COMx + "): " + (m_Device.IoPort!=null ? m_Device.IoPort.m_TextErr : Result.ToString());
				return;
			}
			LblConnection.Text="Connected (" + m_MyCfg.COMx + ")";
			ReadConstants();
		}//ConnectDevice


		//Show serial number, type and firmware; serial number and type go into the settings
		private void ReadConstants() {
			string SerNum;
			m_Device.GetSerialNumber(out SerNum);
			BrandBDivDevice.BDivConstants Constants=m_Device.Constants;
			// Serial number and type go into m_MyCfg so later log lines can carry them when their
			// flags are set, and OnConfigChanged passes them to the manager.
			m_MyCfg.SerialNo=SerNum;
			m_MyCfg.Type=Constants.NVml;
			LblDevice.Text="Serial No.: " + SerNum + "    Type: " + Constants.NVml + "    Firmware: " + Constants.FwAAE + " / " + Constants.FwWAM;
			OnConfigChanged();
		}//ReadConstants


		//Device reports an action, called from the thread of the serial port
		private void Device_NewAction(object sender, BrandBDivDevice.BDivEventArgs e) {
			// Both a titration volume and a zero double-click carry a volume in dValue; other
			// event types are ignored here.
			if (e.EventType==BrandBDivDevice.BDivCallback.CB_TitrationVolume || e.EventType==BrandBDivDevice.BDivCallback.CB_ZeroDblClick) {
				// The value goes into a local so the delegate holds only the number; BeginInvoke
				// queues AddVolume on the UI thread and returns at once, so the port's thread does
				// not wait for the UI.
				double Volume=e.dValue;
				this.BeginInvoke(new MethodInvoker(delegate { AddVolume(Volume); }));
			}
		}//Device_NewAction


		//Show titration volume and append it to the log file
		private void AddVolume(double Volume) {
			uint Flags=m_MyCfg.Flags;
			string Separator="\t";
			// The masked column bits pick the separator: CFG_COL_SEMI gives ";", CFG_COL_SPACE
			// gives a space, and any other value keeps the tab.
			if ((Flags & (uint)CfgFlag.CFG_COL_INDEX)==(uint)CfgFlag.CFG_COL_SEMI) Separator=";";
			if ((Flags & (uint)CfgFlag.CFG_COL_INDEX)==(uint)CfgFlag.CFG_COL_SPACE) Separator=" ";

			List<string> Fields=new List<string>();
			// Optional fields go in this fixed order with the volume always last; e.g. with SERNO
			// and UCAL set and semicolon columns the line is "<serial>;-0.012;12.345".
			if ((Flags & (uint)CfgFlag.CFG_KBUF_DATE)!=0) Fields.Add(DateTime.Now.ToShortDateString());
			if ((Flags & (uint)CfgFlag.CFG_KBUF_TIME)!=0) Fields.Add(DateTime.Now.ToLongTimeString());
			if ((Flags & (uint)CfgFlag.CFG_KBUF_SERNO)!=0) Fields.Add(m_MyCfg.SerialNo);
			if ((Flags & (uint)CfgFlag.CFG_KBUF_TYPE)!=0) Fields.Add(m_MyCfg.Type);
			if ((Flags & (uint)CfgFlag.CFG_KBUF_UCAL)!=0) Fields.Add(m_MyCfg.AdjustmentValue.ToString("F3"));
			if ((Flags & (uint)CfgFlag.CFG_KBUF_GLP)!=0) Fields.Add(m_MyCfg.NextAdjustment);
			Fields.Add(Volume.ToString("F3"));

			// The list shows only the volume, whatever fields the log line holds.
			LstVolumes.Items.Add(Volume.ToString("F3") + " ml");
			try {
				// Each call opens, appends and closes the file, creating it if it does not exist.
				File.AppendAllText(m_MyCfg.FullLogFile, String.Join(Separator, Fields.ToArray()) + Environment.NewLine);
			}
			catch (Exception e) {
				// A failed write is shown but not retried; the volume stays in the list.
				LblConnection.Text="Log file: " + e.Message;
			}
		}//AddVolume


		//Ask the device for the current titration volume
		private void BtnGetVolume_Click(object sender, System.EventArgs e) {
			if (m_Device.IsConnected) {
				m_Device.GetTitrationVolume();
			}
		}//BtnGetVolume_Click


		//Take over name, COM port and log file
		private void BtnApply_Click(object sender, System.EventArgs e) {
			// Name and log file take effect at once, and the name also becomes the window title.
			m_MyCfg.Name=TxtName.Text;
			m_MyCfg.LogFileName=TxtLogFile.Text;
			this.Text=m_MyCfg.Name;
			// Only a changed port name reconnects: the old port is closed, the device line
			// cleared, and ConnectDevice runs synchronously with the new name.
			if (TxtComPort.Text!=m_MyCfg.COMx) {
				m_MyCfg.COMx=TxtComPort.Text;
				if (m_Device.IoPort!=null) {
					m_Device.Disconnect();
				}
				LblDevice.Text="";
				ConnectDevice();
			}
			// The manager is told in every case, also when only the name or log file changed.
			OnConfigChanged();
		}//BtnApply_Click


		//User calibration in thousandths, shown back as calibrated volume
		private void BtnUserCal_Click(object sender, System.EventArgs e) {
			// Stored and reported to the manager even when no device is connected.
			m_MyCfg.AdjustmentValue=BrandUtilities.ToDouble(TxtUserCal.Text);
			if (m_Device.IsConnected) {
				double UserCAL;
				// Millilitres go to the device in thousandths, rounded to the nearest integer with
				// ties to even: -0.012 becomes -12, 0.0124 becomes 12.
				m_Device.SetUCAL((int)Math.Round(m_MyCfg.AdjustmentValue*1000));
				// WaitReady sits between set and read so GetUCAL sees the device after it has
				// handled SetUCAL.
				m_Device.WaitReady();
				m_Device.GetUCAL(out UserCAL);
				LblUserCal.Text=UserCAL.ToString("F3") + " ml";
			}
			OnConfigChanged();
		}//BtnUserCal_Click


		//Service calibration in thousandths (service level)
		private void BtnServiceCal_Click(object sender, System.EventArgs e) {
			if (m_Device.IsConnected) {
				// Same scaling as the user calibration, e.g. 0.250 ml is sent as 250; the label
				// then shows FCAL from the device constants.
				m_Device.SetFCAL((int)Math.Round(BrandUtilities.ToDouble(TxtServiceCal.Text)*1000));
				LblServiceCal.Text=m_Device.Constants.FCAL.ToString("F3") + " ml";
			}
		}//BtnServiceCal_Click


		//Write serial number into the device (manufacturer level)
		private void BtnSerialNo_Click(object sender, System.EventArgs e) {
			if (m_Device.IsConnected) {
				m_Device.WriteBrandSerialNumber(TxtSerialNo.Text);
				m_Device.WaitReady();
				// After WaitReady, ReadConstants reads the serial number back, stores it in
				// m_MyCfg and tells the manager.
				ReadConstants();
			}
		}//BtnSerialNo_Click


		//Expert mode of the instrument manager: no tool tips
		private void ExpertModusChanged_Event(object sender, ExpertModusChangedEventArgs e) {
			// Expert mode turns tool tips off and normal mode turns them on, regardless of
			// CFG_TOOLTIP_OFF.
			HelpTextDevice.Active=!e.Expert;
		}


		//Disconnect and hand the settings back while the handle is still valid
		private void FrmBrandBDiv_FormClosed(object sender, FormClosedEventArgs e) {
			if (m_Device.IoPort!=null) {
				m_Device.Disconnect();
			}
			m_Lounge.ExpertModusChanged -= new ExpertModusChangedEventHandler(this.ExpertModusChanged_Event);
			// Saved before OnConfigChanged so the manager receives the final window position.
			m_MyCfg.Position=this.DesktopLocation;
			OnConfigChanged();
			// DeviceClosed follows ConfigChanged, so the manager has the last settings before it
			// learns the window is gone.
			if (this.DeviceClosed != null) {
				this.DeviceClosed(this, new EventArgs());
			}
			Program.OpenedDevicesCount--;
		}//FrmBrandBDiv_FormClosed

		//Clean up used resources
		protected override void Dispose(bool disposing) {
			// components owns the tool tip, so disposing it also releases HelpTextDevice.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//Layout of the form
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.LblDevice = new System.Windows.Forms.Label();
			this.LblConnection = new System.Windows.Forms.Label();
			this.LstVolumes = new System.Windows.Forms.ListBox();
			this.BtnGetVolume = new System.Windows.Forms.Button();
			this.LblName = new System.Windows.Forms.Label();
			this.TxtName = new System.Windows.Forms.TextBox();
			this.LblComPort = new System.Windows.Forms.Label();
			this.TxtComPort = new System.Windows.Forms.TextBox();
			this.LblLogFile = new System.Windows.Forms.Label();
			this.TxtLogFile = new System.Windows.Forms.TextBox();
			this.BtnApply = new System.Windows.Forms.Button();
			this.GrpUserCal = new System.Windows.Forms.GroupBox();
			this.TxtUserCal = new System.Windows.Forms.TextBox();
			this.BtnUserCal = new System.Windows.Forms.Button();
			this.LblUserCal = new System.Windows.Forms.Label();
			this.GrpServiceCal = new System.Windows.Forms.GroupBox();
			this.TxtServiceCal = new System.Windows.Forms.TextBox();
			this.BtnServiceCal = new System.Windows.Forms.Button();
			this.LblServiceCal = new System.Windows.Forms.Label();
			this.GrpSerialNo = new System.Windows.Forms.GroupBox();
			this.TxtSerialNo = new System.Windows.Forms.TextBox();
			this.BtnSerialNo = new System.Windows.Forms.Button();
			this.HelpTextDevice = new System.Windows.Forms.ToolTip(this.components);
			this.GrpUserCal.SuspendLayout();
			this.GrpServiceCal.SuspendLayout();
			this.GrpSerialNo.SuspendLayout();
			this.SuspendLayout();
			// 
			// LblDevice
			// 
			this.LblDevice.ForeColor = System.Drawing.Color.White;
			this.LblDevice.Location = new System.Drawing.Point(13, 10);
			this.LblDevice.Name = "LblDevice";
			this.LblDevice.Size = new System.Drawing.Size(402, 17);
			this.LblDevice.TabIndex = 0;
			// 
			// LblConnection
			// 
			this.LblConnection.ForeColor = System.Drawing.Color.White;
			this.LblConnection.Location = new System.Drawing.Point(13, 30);
			this.LblConnection.Name = "LblConnection";
			this.LblConnection.Size = new System.Drawing.Size(402, 30);
			this.LblConnection.TabIndex = 1;
			this.LblConnection.Text = "Connecting . . .";
			// 
			// LstVolumes
			// 
			this.LstVolumes.Location = new System.Drawing.Point(13, 65);
			this.LstVolumes.Name = "LstVolumes";
			this.LstVolumes.Size = new System.Drawing.Size(200, 160);
			this.LstVolumes.TabIndex = 2;
			this.HelpTextDevice.SetToolTip(this.LstVolumes, "Titration volumes reported by the instrument; each is also written to the log file.");
			// 
			// BtnGetVolume
			// 
			this.BtnGetVolume.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnGetVolume.Location = new System.Drawing.Point(225, 65);
			this.BtnGetVolume.Name = "BtnGetVolume";
			this.BtnGetVolume.Size = new System.Drawing.Size(190, 35);
			this.BtnGetVolume.TabIndex = 3;
			this.BtnGetVolume.Text = "Read titration volume";
			this.HelpTextDevice.SetToolTip(this.BtnGetVolume, "Asks the instrument for the current titration volume.");
			this.BtnGetVolume.UseVisualStyleBackColor = false;
			this.BtnGetVolume.Click += new System.EventHandler(this.BtnGetVolume_Click);
			// 
			// LblName
			// 
			this.LblName.ForeColor = System.Drawing.Color.White;
			this.LblName.Location = new System.Drawing.Point(225, 113);
			this.LblName.Name = "LblName";
			this.LblName.Size = new System.Drawing.Size(70, 17);
			this.LblName.TabIndex = 4;
			this.LblName.Text = "Name";
			// 
			// TxtName
			// 
			this.TxtName.Location = new System.Drawing.Point(300, 110);
			this.TxtName.Name = "TxtName";
			this.TxtName.Size = new System.Drawing.Size(115, 20);
			this.TxtName.TabIndex = 5;
			this.HelpTextDevice.SetToolTip(this.TxtName, "Individual name of the instrument.");
			// 
			// LblComPort
			// 
			this.LblComPort.ForeColor = System.Drawing.Color.White;
			this.LblComPort.Location = new System.Drawing.Point(225, 138);
			this.LblComPort.Name = "LblComPort";
			this.LblComPort.Size = new System.Drawing.Size(70, 17);
			this.LblComPort.TabIndex = 6;
			this.LblComPort.Text = "COM port";
			// 
			// TxtComPort
			// 
			this.TxtComPort.Location = new System.Drawing.Point(300, 135);
			this.TxtComPort.Name = "TxtComPort";
			this.TxtComPort.Size = new System.Drawing.Size(115, 20);
			this.TxtComPort.TabIndex = 7;
			this.HelpTextDevice.SetToolTip(this.TxtComPort, "Serial port of the instrument, e.g. COM3.");
			// 
			// LblLogFile
			// 
			this.LblLogFile.ForeColor = System.Drawing.Color.White;
			this.LblLogFile.Location = new System.Drawing.Point(225, 163);
			this.LblLogFile.Name = "LblLogFile";
			this.LblLogFile.Size = new System.Drawing.Size(70, 17);
			this.LblLogFile.TabIndex = 8;
			this.LblLogFile.Text = "Log file";
			// 
			// TxtLogFile
			// 
			this.TxtLogFile.Location = new System.Drawing.Point(300, 160);
			this.TxtLogFile.Name = "TxtLogFile";
			this.TxtLogFile.Size = new System.Drawing.Size(115, 20);
			this.TxtLogFile.TabIndex = 9;
			this.HelpTextDevice.SetToolTip(this.TxtLogFile, "Name of the log file in the working directory.");
			// 
			// BtnApply
			// 
			this.BtnApply.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnApply.Location = new System.Drawing.Point(225, 190);
			this.BtnApply.Name = "BtnApply";
			this.BtnApply.Size = new System.Drawing.Size(190, 35);
			this.BtnApply.TabIndex = 10;
			this.BtnApply.Text = "Apply settings";
			this.HelpTextDevice.SetToolTip(this.BtnApply, "Takes over name, COM port and log file; a new COM port is connected at once.");
			this.BtnApply.UseVisualStyleBackColor = false;
			this.BtnApply.Click += new System.EventHandler(this.BtnApply_Click);
			// 
			// GrpUserCal
			// 
			this.GrpUserCal.Controls.Add(this.TxtUserCal);
			this.GrpUserCal.Controls.Add(this.BtnUserCal);
			this.GrpUserCal.Controls.Add(this.LblUserCal);
			this.GrpUserCal.ForeColor = System.Drawing.Color.White;
			this.GrpUserCal.Location = new System.Drawing.Point(13, 235);
			this.GrpUserCal.Name = "GrpUserCal";
			this.GrpUserCal.Size = new System.Drawing.Size(402, 52);
			this.GrpUserCal.TabIndex = 11;
			this.GrpUserCal.TabStop = false;
			this.GrpUserCal.Text = "User calibration (ml)";
			// 
			// TxtUserCal
			// 
			this.TxtUserCal.Location = new System.Drawing.Point(10, 20);
			this.TxtUserCal.Name = "TxtUserCal";
			this.TxtUserCal.Size = new System.Drawing.Size(80, 20);
			this.TxtUserCal.TabIndex = 0;
			this.HelpTextDevice.SetToolTip(this.TxtUserCal, "Adjustment value in ml, e.g. -0.012.");
			// 
			// BtnUserCal
			// 
			this.BtnUserCal.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnUserCal.ForeColor = System.Drawing.SystemColors.ControlText;
			this.BtnUserCal.Location = new System.Drawing.Point(100, 15);
			this.BtnUserCal.Name = "BtnUserCal";
			this.BtnUserCal.Size = new System.Drawing.Size(140, 30);
			this.BtnUserCal.TabIndex = 1;
			this.BtnUserCal.Text = "Adjust instrument";
			this.HelpTextDevice.SetToolTip(this.BtnUserCal, "Sends the adjustment value to the instrument and reads the calibrated volume back.");
			this.BtnUserCal.UseVisualStyleBackColor = false;
			this.BtnUserCal.Click += new System.EventHandler(this.BtnUserCal_Click);
			// 
			// LblUserCal
			// 
			this.LblUserCal.Location = new System.Drawing.Point(250, 23);
			this.LblUserCal.Name = "LblUserCal";
			this.LblUserCal.Size = new System.Drawing.Size(140, 17);
			this.LblUserCal.TabIndex = 2;
			// 
			// GrpServiceCal
			// 
			this.GrpServiceCal.Controls.Add(this.TxtServiceCal);
			this.GrpServiceCal.Controls.Add(this.BtnServiceCal);
			this.GrpServiceCal.Controls.Add(this.LblServiceCal);
			this.GrpServiceCal.ForeColor = System.Drawing.Color.White;
			this.GrpServiceCal.Location = new System.Drawing.Point(13, 292);
			this.GrpServiceCal.Name = "GrpServiceCal";
			this.GrpServiceCal.Size = new System.Drawing.Size(402, 52);
			this.GrpServiceCal.TabIndex = 12;
			this.GrpServiceCal.TabStop = false;
			this.GrpServiceCal.Text = "Service calibration (ml)";
			// 
			// TxtServiceCal
			// 
			this.TxtServiceCal.Location = new System.Drawing.Point(10, 20);
			this.TxtServiceCal.Name = "TxtServiceCal";
			this.TxtServiceCal.Size = new System.Drawing.Size(80, 20);
			this.TxtServiceCal.TabIndex = 0;
			this.TxtServiceCal.Text = "0.000";
			// 
			// BtnServiceCal
			// 
			this.BtnServiceCal.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnServiceCal.ForeColor = System.Drawing.SystemColors.ControlText;
			this.BtnServiceCal.Location = new System.Drawing.Point(100, 15);
			this.BtnServiceCal.Name = "BtnServiceCal";
			this.BtnServiceCal.Size = new System.Drawing.Size(140, 30);
			this.BtnServiceCal.TabIndex = 1;
			this.BtnServiceCal.Text = "Service adjustment";
			this.BtnServiceCal.UseVisualStyleBackColor = false;
			this.BtnServiceCal.Click += new System.EventHandler(this.BtnServiceCal_Click);
			// 
			// LblServiceCal
			// 
			this.LblServiceCal.Location = new System.Drawing.Point(250, 23);
			this.LblServiceCal.Name = "LblServiceCal";
			this.LblServiceCal.Size = new System.Drawing.Size(140, 17);
			this.LblServiceCal.TabIndex = 2;
			// 
			// GrpSerialNo
			// 
			this.GrpSerialNo.Controls.Add(this.TxtSerialNo);
			this.GrpSerialNo.Controls.Add(this.BtnSerialNo);
			this.GrpSerialNo.ForeColor = System.Drawing.Color.White;
			this.GrpSerialNo.Location = new System.Drawing.Point(13, 349);
			this.GrpSerialNo.Name = "GrpSerialNo";
			this.GrpSerialNo.Size = new System.Drawing.Size(402, 52);
			this.GrpSerialNo.TabIndex = 13;
			this.GrpSerialNo.TabStop = false;
			this.GrpSerialNo.Text = "Serial number";
			// 
			// TxtSerialNo
			// 
			this.TxtSerialNo.Location = new System.Drawing.Point(10, 20);
			this.TxtSerialNo.MaxLength = 10;
			this.TxtSerialNo.Name = "TxtSerialNo";
			this.TxtSerialNo.Size = new System.Drawing.Size(80, 20);
			this.TxtSerialNo.TabIndex = 0;
			// 
			// BtnSerialNo
			// 
			this.BtnSerialNo.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnSerialNo.ForeColor = System.Drawing.SystemColors.ControlText;
			this.BtnSerialNo.Location = new System.Drawing.Point(100, 15);
			this.BtnSerialNo.Name = "BtnSerialNo";
			this.BtnSerialNo.Size = new System.Drawing.Size(140, 30);
			this.BtnSerialNo.TabIndex = 1;
			this.BtnSerialNo.Text = "Write serial number";
			this.BtnSerialNo.UseVisualStyleBackColor = false;
			this.BtnSerialNo.Click += new System.EventHandler(this.BtnSerialNo_Click);
			// 
			// FrmBrandBDiv
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(428, 410);
			this.Controls.Add(this.GrpSerialNo);
			this.Controls.Add(this.GrpServiceCal);
			this.Controls.Add(this.GrpUserCal);
			this.Controls.Add(this.BtnApply);
			this.Controls.Add(this.TxtLogFile);
			this.Controls.Add(this.LblLogFile);
			this.Controls.Add(this.TxtComPort);
			this.Controls.Add(this.LblComPort);
			this.Controls.Add(this.TxtName);
			this.Controls.Add(this.LblName);
			this.Controls.Add(this.BtnGetVolume);
			this.Controls.Add(this.LstVolumes);
			this.Controls.Add(this.LblConnection);
			this.Controls.Add(this.LblDevice);
			this.MaximizeBox = false;
			this.Name = "FrmBrandBDiv";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.FrmBrandBDiv_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmBrandBDiv_FormClosed);
			this.GrpUserCal.ResumeLayout(false);
			this.GrpUserCal.PerformLayout();
			this.GrpServiceCal.ResumeLayout(false);
			this.GrpServiceCal.PerformLayout();
			this.GrpSerialNo.ResumeLayout(false);
			this.GrpSerialNo.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}//FrmBrandBDiv

}
