/*
 * Shows a list of Titrette devices taken from a BrandConfig and opens one FrmBrandBDiv window for
 * each selected row. The constructor reads the command line into m_Modus and the static Program
 * fields. The Shown handler then calls LoadEnvironment, which fills the list, preselects auto-open
 * entries and opens them. Open windows report back through DeviceClosed and ConfigChanged; their
 * handlers find the row with MyCfg.IndexFromHandle, so list row i and config entry i must stay in
 * step. The expert-mode checkbox is sent to subscribers through ExpertModusChanged and, like the
 * start-minimized checkbox, is stored as a bit in MyCfg.m_EvmFlags.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;


namespace BRAND {
	//Event-Parameter für Änderung des Experten-Modus
	public class ExpertModusChangedEventArgs : EventArgs {
		private bool ExpertModusOn;

		//Eigenschaften zum Zugriff auf private Eventparameter
		public bool Expert {
			get { return ExpertModusOn; }
			set { ExpertModusOn=value; }
		}
		public string Message {
			// Formats the stored bool with its default string form, e.g. "Expertenmodus ist True"
			// followed by a newline.
			get { return String.Format("Expertenmodus ist {0}\n", ExpertModusOn); }
		}

		//Konstruktor
		public ExpertModusChangedEventArgs(bool ModusOn) {
			ExpertModusOn=ModusOn;
		}
	}

	//Define delegate for Expert mode changed
	public delegate void ExpertModusChangedEventHandler(object sender, ExpertModusChangedEventArgs e);

	//Define delegate for Device Closing events
	public delegate void DeviceClosedEventHandler(object sender, EventArgs e);

	//Define delegate for Settings changed events
	public delegate void ConfigChangedEventHandler(object sender, EventArgs e);

	//LoungeApp: Auflistung der Titrette-Geräte
	public class FrmLoungeApp : System.Windows.Forms.Form {

		//m_Modus = 0: Standard, 1: Service-Level, 2: Hersteller-Level
		private int m_Modus;

		//Command line parameters
		string[] m_CommandLine;

		//Names of all devices
		string[] m_AllNames;

		//Configuration of environment
		BrandConfig MyCfg;

		//Controls of the form
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Row i always stands for MyCfg.GetDevice(i); the columns are serial number, name and log
		/// file.
		/// </summary>
		private System.Windows.Forms.ListView LvDevices;
		private System.Windows.Forms.ColumnHeader HdrSerNum;
		private System.Windows.Forms.ColumnHeader HdrName;
		private System.Windows.Forms.Button BtnDeviceOpen;
		private System.Windows.Forms.ColumnHeader HdrLogFile;
		private System.Windows.Forms.Button BtnNewDevice;
		private System.Windows.Forms.Button BtnRemoveDevice;
		private System.Windows.Forms.CheckBox ChkToolTipsOff;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Button BtnExitProgram;
		private System.Windows.Forms.OpenFileDialog OpenLogFile;
		private System.Windows.Forms.ToolTip HelpTextLounge;
		private System.Windows.Forms.Button BtnSaveEnvironment;
		private System.Windows.Forms.Button BtnLoadEnvironment;
		private System.Windows.Forms.CheckBox ChkStartMinimized;

		//Event for Expert modus changed
		public event ExpertModusChangedEventHandler ExpertModusChanged;

		//send Event for changed settings to all open windows
		private void OnExpertModusChanged(bool NewModus) {
			// If there are any subscribers, then publish the event
			if (this.ExpertModusChanged != null) {
				// Each raise builds new args that carry the state passed in, which is the expert
				// checkbox value at both call sites.
				this.ExpertModusChanged(this, new ExpertModusChangedEventArgs(NewModus));
			}
		}//OnExpertModusChanged(bool NewModus)

		//Constructor of program framework
		public FrmLoungeApp(string[] CommandLineArgs) {
			
			// Must run first, because the steps below and LoadEnvironment use controls created
			// here.
			InitializeComponent();

			// Standard level unless an -E switch below raises it.
			m_Modus = 0;
			// Cleared so that only a -D switch from this run can set a device name.
			Program.m_DeviceName="";
			m_CommandLine= CommandLineArgs;			//Command line parameters to be transferred to global constructor

			//Environment to current directory
			try {
				// If this fails, the error is shown and construction goes on in the previous
				// current directory.
				Environment.CurrentDirectory= Program.m_WorkingDir;
			}
			catch (Exception e) {
				MessageBox.Show("Working directory could not be set to your\nsettings.\nStandard working directory keeps in use!\n________________________________________\nFollowing error message from system:\n" + e.Message, "Labora - Device Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			//Evaluate command line parameters
			if (m_CommandLine.Length == 0) {
				// With no arguments, m_Modus stays 0 and Program.m_ConfigFile keeps its prior
				// value.
				return;
			}
			
			String SubString;
			String CommandString;

			// Each argument is either a bare path or a two-character switch glued to its value,
			// e.g. "-DTitrette1" gives "-D" and "Titrette1". A later argument overwrites an
			// earlier one that sets the same field.
			foreach(String CmdArg in m_CommandLine) {
				//Scan for parameter -E<Device Level>found
				if (CmdArg.Length<2 || CmdArg[0]!='-') {	//scan for file name
					// A bare argument, or a lone "-", is used as config file only if the file
					// exists; otherwise it is ignored.
					if (File.Exists(CmdArg)) {
						Program.m_ConfigFile=CmdArg;
					}
				}
				else {
					CommandString=CmdArg.Substring(0,2);
					SubString=CmdArg.Substring(2);
					// CommandString is exactly two characters, so Contains works as equality here.
					// The -E value must match "BRAND" or "Service" exactly; any other value leaves
					// m_Modus unchanged.
					if (CommandString.Contains("-E")) {
						if (SubString=="BRAND") {m_Modus=2;}
						if (SubString=="Service") {m_Modus=1;}
					}
					else if (CommandString.Contains("-D")) {
						Program.m_DeviceName=SubString;
					}
					else if (CommandString.Contains("-C")) {
						// Unlike a bare path, a -C path is not checked for existence.
						Program.m_ConfigFile=SubString;
					}
				}//end evaluate command line parameters
			}//foreach m_CommandLine
		}//LoungeApp


		//Load device parameters
		public bool LoadEnvironment(string NewEvm) {
			// A fresh BrandConfig replaces any earlier one on reload. A result of 0 aborts only
			// when ErrorString is set; with a null ErrorString loading continues.
			MyCfg=new BrandConfig();
			if (MyCfg.LoadConfiguration(NewEvm)==0) {
				if (MyCfg.ErrorString!=null) {
					MessageBox.Show("ERROR loading the environment\n" + MyCfg.ErrorString + "\n_______________________________________________\nProgram execution is aborted\n", "Labora - Instrument Manager", MessageBoxButtons.OK);
					
					//We are starting w/o any user interface!
					throw new System.ArgumentException("Konfigurationsdatei fehlerhaft!");
				}
			}

			// MyCfg is assigned before the checkboxes are set because their CheckedChanged
			// handlers write back into MyCfg.m_EvmFlags.
			if ((MyCfg.m_EvmFlags & (int)BrandConfig.EvmFlags.EXPERT_MODUS)!=0) {
				// Assigning Checked raises CheckedChanged only when the value actually changes,
				// and that handler toggles tooltips, raises ExpertModusChanged and rewrites the
				// flag bit.
				this.ChkToolTipsOff.Checked=true;
			}
			else {
				this.ChkToolTipsOff.Checked=false;
			}

			if ((MyCfg.m_EvmFlags & (int)BrandConfig.EvmFlags.OPEN_MINIMIZED)!=0) {
				this.ChkStartMinimized.Checked=true;
			}
			else {
				this.ChkStartMinimized.Checked=false;
			}

			//Read names of all other devices
			m_AllNames=MyCfg.ReadDeviceNames("BDiv");
			
			//Search through all divers
			LvDevices.Items.Clear();
			// Rows are added in config order, which establishes the row-index-equals-config-index
			// rule used by the handlers below.
			for (int i=0; i< MyCfg.DeviceCount; i++) {
				BDivCfg DeviceBuffer=MyCfg.GetDevice(i);
				ListViewItem MyItem=this.LvDevices.Items.Add(DeviceBuffer.SerialNo);
				MyItem.SubItems.Add(DeviceBuffer.Name);
				MyItem.SubItems.Add(DeviceBuffer.LogFileName);
				// Entries with CFG_AUTO_OPEN are preselected so that the following open call opens
				// their windows.
				MyItem.Selected=((DeviceBuffer.Flags & (uint)CfgFlag.CFG_AUTO_OPEN)!=0);	//all manually closed devices will be opend at each program start
			}

			// Sender is the form, not a Button, so no hint box appears when no entry is auto-open.
			BtnDeviceOpen_Click(this, new EventArgs());

			//If no devices exist, create one
			if (MyCfg.DeviceCount==0) {
				// An empty environment always gets one new device, which is opened at once.
				BtnNewDevice_Click(this, new EventArgs());
			}

			//show device manager window
			return true;
		}//LoadEnvironment on LoungeApp

		//DLLImports
		[DllImport("USER32.DLL")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("USER32.DLL")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("USER32.DLL")]
		public static extern bool ShowWindow(IntPtr hWnd, int Modus);

		[DllImport("USER32.DLL")]
		public static extern bool IsIconic(IntPtr hWnd);


		//Open devices for each selected entry
		private void BtnDeviceOpen_Click(object sender, System.EventArgs e) {
			
			// Counts selected rows so that a button click with nothing selected can show the hint
			// below.
			int cnt=0;
			foreach(ListViewItem MyItem in LvDevices.Items) {
				if (MyItem.Selected) {
					cnt++;
					int i=MyItem.Index;
					BDivCfg DeviceBuffer=MyCfg.GetDevice(i);
					IntPtr OpenWindow=DeviceBuffer.Handle;	//Here, DeviceBuffer is copy of real data!!
					
					// A zero Handle is treated as not open; DeviceClosed_Event writes zero back
					// when a window closes.
					if (OpenWindow==IntPtr.Zero) {
						//Device was not open so far, now opening as new form in non-modal mode
						FrmBrandBDiv Divider=new FrmBrandBDiv(DeviceBuffer, m_Modus, this);

						//Restore desktop position of device, if inside screen range
							if (DeviceBuffer.Position.X<Screen.PrimaryScreen.Bounds.Width && DeviceBuffer.Position.X>0) {
								// The position is restored only when both coordinates lie strictly
								// inside the primary screen. For example, X=0 or X at or beyond
								// the screen width keeps the default placement.
								if (DeviceBuffer.Position.Y<Screen.PrimaryScreen.Bounds.Height && DeviceBuffer.Position.Y>0) {
									Divider.SetDesktopLocation(DeviceBuffer.Position.X, DeviceBuffer.Position.Y);
								}
							}

						Divider.Show();
						// Green marks open rows; DeviceClosed_Event and
						// LvDevices_SelectedIndexChanged switch back to white when the row is
						// closed.
						MyItem.BackColor=System.Drawing.Color.DarkSeaGreen;
						MyItem.ForeColor=System.Drawing.Color.WhiteSmoke;

						//Register close event after created window
						Divider.DeviceClosed += new DeviceClosedEventHandler(this.DeviceClosed_Event);
						// Each newly created window gets its own subscription, so later events
						// carry that window as sender.
						Divider.ConfigChanged +=new ConfigChangedEventHandler(this.ConfigChanged_Event);
					}
					else {
						//Window seems to exist in current process list
						SetForegroundWindow(OpenWindow);
						if (IsIconic(OpenWindow)) {
							ShowWindow(OpenWindow,9);	//restore from minimized
						}
					}
				}
			}

			//Force transferring the settings first
			OnExpertModusChanged(this.ChkToolTipsOff.Checked);

			//sender == Button
			if (cnt == 0 && sender is Button) {
				// Only a direct button click shows this. Calls from the double-click handler,
				// BtnNewDevice_Click and LoadEnvironment pass other senders.
				MessageBox.Show("To open an instrument window, you have to mark\nit in the list of instruments (blue background).\nIf there are more than 1 instruments marked,\nall marked instruments windows are opened!","Labora - Instrument Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}//BtnDeviceOpen_Click


		//Single close of device window instance
		private void DeviceClosed_Event(object sender, EventArgs e) {
			FrmBrandBDiv Divider=sender as FrmBrandBDiv;
			if (Divider==null) return;

			// A negative index means the handle belongs to no config entry.
			int i=MyCfg.IndexFromHandle(Divider.Handle);
			BDivCfg DeviceBuffer=MyCfg.GetDevice(i);
			if (i<0) return;

			// Row text is refreshed from the config, and the colours go back to the closed scheme.
			DeviceBuffer.Handle=IntPtr.Zero;

			ListViewItem MyItem=this.LvDevices.Items[i];
			MyItem.Text=DeviceBuffer.SerialNo;
			MyItem.SubItems[1].Text=DeviceBuffer.Name;
			MyItem.SubItems[2].Text=DeviceBuffer.LogFileName;
			MyItem.BackColor=System.Drawing.Color.White;
			MyItem.ForeColor=System.Drawing.Color.Black;

			Console.WriteLine(Divider.Handle.ToString());
		}


		//Settings from device window changed
		private void ConfigChanged_Event(object sender, EventArgs e) {
			FrmBrandBDiv Divider=sender as FrmBrandBDiv;
			if (Divider==null) return;

			// Unknown handles are ignored, so events from windows whose entry was removed change
			// nothing.
			int i=MyCfg.IndexFromHandle(Divider.Handle);
			if (i<0) return;

			// The window's m_MyCfg is stored at the same index and read back, so the row shows
			// what the config now holds.
			MyCfg.UpdateDevice(i, Divider.m_MyCfg);
			BDivCfg DeviceBuffer=MyCfg.GetDevice(i);

			//setting windows to current texts
			LvDevices.Items[i].SubItems[1].Text=DeviceBuffer.Name;
			LvDevices.Items[i].SubItems[2].Text=DeviceBuffer.LogFileName;
			LvDevices.Items[i].Text=DeviceBuffer.SerialNo;
			// The working directory follows the last changed device. It is persisted as value
			// "Path" under Program.RegKey, and registry errors are swallowed.
			Program.m_WorkingDir=DeviceBuffer.Directory;
			try {
				Microsoft.Win32.Registry.SetValue(Program.RegKey, "Path", Program.m_WorkingDir);
			}
			catch {}
		}//ConfigChanged_Event


		//Save changes of the configuration file, e.g. adresses of instruments in list
		private bool SaveCfgChanges() {
			// Writes a header line and then one WriteCfg line per device to a temporary file in
			// the local app-data folder, then swaps it in.
			string MyLocalPath=Application.LocalUserAppDataPath;
			StreamReader sr=File.OpenText(MyCfg.ConfigFileFullName);
			StreamWriter sw=File.CreateText(MyLocalPath + "\\Temporary.Cfg");
			sw.WriteLine("BRAND - Environment V1.00");

			for (int i=0; i<MyCfg.DeviceCount;i++) {
				sw.WriteLine(MyCfg.GetDevice(i).WriteCfg());
			}
			
			//close file
			sw.Close();
			sr.Close();
			try {
				// The previous file is kept beside it with ".bak" appended, e.g. "Env.EVM" becomes
				// "Env.EVM.bak".
				File.Replace(MyLocalPath + "\\Temporary.Cfg", MyCfg.ConfigFileFullName, MyCfg.ConfigFileFullName + ".bak");
			}
			catch {
				MessageBox.Show("Changes could not be saved!", "Labora - Instrument Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// The result is true in both outcomes; a failed replace is reported only by the
			// message box.
			return true;
		}

		//Expert mode changed, also given to tooltip handler
		private void ChkToolTipsOff_CheckedChanged(object sender, System.EventArgs e) {
			// Expert mode means tooltips off: the tooltip component goes inactive while the box is
			// checked, and the bit is saved with the environment.
			this.HelpTextLounge.Active=!this.ChkToolTipsOff.Checked;
			OnExpertModusChanged(ChkToolTipsOff.Checked);
			if (ChkToolTipsOff.Checked) {
				MyCfg.m_EvmFlags |= (int)BrandConfig.EvmFlags.EXPERT_MODUS;
			}
			else {
				MyCfg.m_EvmFlags &= ~(int)BrandConfig.EvmFlags.EXPERT_MODUS;
			}
		}//ChkToolTipsOff_CheckedChanged

		//Website link clicked
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// Determine which link was clicked within the LinkLabel.
			this.linkLabel1.Links[linkLabel1.Links.IndexOf(e.Link)].Visited = true; 

			// Display the website.
			string target = "www.instrument-maker.example";

			if(target!=null && target.StartsWith("www")) System.Diagnostics.Process.Start(target);
		}//linkLabel1_LinkClicked


		//Force to close all opened devices first
		private void FrmLoungeApp_FormClosing(object sender, FormClosingEventArgs e) {
			// m_Administration is true while BtnRemoveDevice_Click runs, and closing is refused
			// for that whole time.
			if (Program.m_Administration) {
				//Always ignore, when in administration mode, user has to cancel administration before exit
				e.Cancel=true;
				return;
			}

			//If no devices are opened, they are always closeble
			if (Program.OpenedDevicesCount==0) {
				//Save changes of cofiguration
				this.MyCfg.SaveConfiguration();
				return;
			}

			// Open devices need confirmation. OK saves and closes; any other dialog result cancels
			// the close.
			FrmClosingProgram CloseWindow=new FrmClosingProgram();
			CloseWindow.TopMost=true;
			if (CloseWindow.ShowDialog() == DialogResult.OK) {
				//Save changes of cofiguration
				this.MyCfg.SaveConfiguration();
				e.Cancel=false;
			}
			else {
				e.Cancel=true;
			}
		}//FrmLoungeApp_FormClosing


		//Double click on one line
		private void LvDevices_DoubleClick(object sender, System.EventArgs e) {
			ListView LvSender=sender as ListView;
			if (LvSender==null) return;

			// Repaints pending areas of the form before windows open, so the list shows its
			// current state.
			this.Update();
			// Passes the ListView as sender, so no hint box appears.
			BtnDeviceOpen_Click(sender, e);			
		}//LvDevices_DoubleClick


		//changed im list of devices
		private void LvDevices_SelectedIndexChanged(object sender, System.EventArgs e) {
			//If selected devices are open already, turn colour of closeable ones back to saved colour
			foreach(ListViewItem MyItem in this.LvDevices.Items) {
				// Only unselected rows are recoloured, by the open state of their config entry;
				// selected rows keep the list's highlight.
				if (!MyItem.Selected) {
					if (MyCfg.GetDevice(MyItem.Index).Handle!=IntPtr.Zero) {
						MyItem.BackColor=System.Drawing.Color.DarkSeaGreen;
						MyItem.ForeColor=System.Drawing.Color.WhiteSmoke;
					}
					else {
						MyItem.BackColor=System.Drawing.Color.White;
						MyItem.ForeColor=System.Drawing.Color.Black;
					}
				} 
			}
		}//LvDevices_SelectedIndexChanged


		//Remove selected devices from list
		private void BtnRemoveDevice_Click(object sender, System.EventArgs e) {
			// Blocks FrmLoungeApp_FormClosing while windows are being closed below.
			Program.m_Administration=true;	//Device could not be closed by instances now

			 {
				int i;
				foreach(ListViewItem MyItem in LvDevices.Items) {
				
					i=MyItem.Index;
					
					if (MyItem.Selected) {
					
						//Close device window itself
						BDivCfg DeviceBuffer=MyCfg.GetDevice(i);
						IntPtr OpenWindow=DeviceBuffer.Handle;
						// Looks up the form that owns the stored handle; the result is null when
						// no control has that handle.
						FrmBrandBDiv Divider=(FrmBrandBDiv)FrmBrandBDiv.FromHandle(OpenWindow);
						if (Divider!=null) {	//Exactly this divider currently is opened!!!
							Divider.Close();
						}

						//Check, if device window could be closed
						try {
							// An exception here is what allows removal: it comes from reading the
							// handle of a disposed window, or from a null Divider when no window
							// was open. If the handle is still readable, the window stayed open
							// and the entry is kept.
							IntPtr TestHandle=Divider.Handle;
							MessageBox.Show("Instrument Windows have to be closed before\nDevice Windows can be removed from list!","Labora - Instrument Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						catch {
							// The row and the config entry at the same index are removed together,
							// keeping both collections in step.
							MyItem.Remove();	//Closeable -> remove entry from list
							MyCfg.RemoveDevice(i);	//Remove entry from global data
						}
					}
				}//foreach(ListViewItem MyItem in LvDevices.Items)
			}
			Program.m_Administration=false;	//Device could not be closed by instances, if administration is active

		}//BtnRemoveDevice_Click


		//Create new device and open window
		private void BtnNewDevice_Click(object sender, System.EventArgs e) {
			BDivCfg NewDivider=new BDivCfg();

			//search for new name
			string NewName=String.Empty;
			int NameCnt=0;
			int ListID;
			// Finds the smallest number not yet used as a name. For example, with Titrette1 and
			// Titrette2 present, the inner loop breaks for 1 and 2, and Titrette3 ends the
			// do-while because ListID reaches DeviceCount.
			do {
				NameCnt++;
				NewName = "Titrette" + NameCnt.ToString();
				for (ListID=0; ListID<MyCfg.DeviceCount;ListID++) {
					if (MyCfg.GetDevice(ListID).Name==NewName) break;
				}
			} while (ListID<MyCfg.DeviceCount);

			NewDivider.Name=NewName;
			// The log file is named after the device, e.g. Titrette3.Ptk.
			NewDivider.LogFileName=NewName + ".Ptk";
			if (ChkToolTipsOff.Checked) {
				// New devices take over the current expert mode as CFG_TOOLTIP_OFF.
				NewDivider.Flags |= (uint)CfgFlag.CFG_TOOLTIP_OFF;
			}

			//exist - so go on
			MyCfg.AddDevice(NewDivider);

			//show new item in list
			foreach(ListViewItem MyItem in LvDevices.Items) {
				// Everything is deselected so that the open call below opens only the new row.
				MyItem.Selected=false;
			}
			{
				ListViewItem NewItem=this.LvDevices.Items.Add(NewDivider.SerialNo);
				NewItem.SubItems.Add(NewDivider.Name);
				NewItem.SubItems.Add(NewDivider.LogFileName);
				NewItem.Selected=true;
				// The working directory follows the new device's Directory.
				Program.m_WorkingDir=NewDivider.Directory;
				// Sender is the ListView, so the hint box is never shown from here.
				this.BtnDeviceOpen_Click(LvDevices, new EventArgs());
			}
		}//AddDevice


		//Exit program
		private void BtnExitProgram_Click(object sender, System.EventArgs e) {
			// A failed save is reported but does not stop closing. Close then runs
			// FrmLoungeApp_FormClosing, which may save again.
			if(!MyCfg.SaveConfiguration()) {
				MessageBox.Show(MyCfg.ErrorString);
			}
			Close();
		}//BtnExitProgram_Click


		//Load configuration (already defined in ini file)
		private void BtnLoadEnvironment_Click(object sender, System.EventArgs e) {
			// The shared file dialog is reconfigured on every use, because
			// BtnSaveEnvironment_Click sets other options on it.
			OpenLogFile.DefaultExt=".EVM";
			OpenLogFile.Filter="Environment files (*.EVM)|*.EVM|All files (*.*)|*.*";
			if (this.OpenLogFile.ShowDialog()!=DialogResult.OK) {
				return;
			}

			//Close all current devices
			foreach(ListViewItem MyItem in LvDevices.Items) {
				// Every open device window is closed before the new environment replaces MyCfg in
				// LoadEnvironment.
				BDivCfg DeviceBuffer=MyCfg.GetDevice(MyItem.Index);
				FrmBrandBDiv MyDivider=(FrmBrandBDiv)FrmBrandBDiv.FromHandle(DeviceBuffer.Handle);
				if (MyDivider!=null) {MyDivider.Close();}
			}
			LoadEnvironment(OpenLogFile.FileName);
		}


		private void OpenLogFile_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
		
		}

		//Start App minimized or maximized
		private void ChkStartMinimized_CheckedChanged(object sender, System.EventArgs e) {
			if (ChkStartMinimized.Checked) {
				MyCfg.m_EvmFlags |= (int)BrandConfig.EvmFlags.OPEN_MINIMIZED;
			}
			else {
				MyCfg.m_EvmFlags &= ~(int)BrandConfig.EvmFlags.OPEN_MINIMIZED;
			}

		}//ChkStartMinimized_CheckedChanged

		/// <summary>
		/// Reuses the open dialog with CheckFileExists off, so a new file name can be chosen as the
		/// save target. The button is created hidden and disabled in InitializeComponent.
		/// </summary>
		private void BtnSaveEnvironment_Click(object sender, System.EventArgs e) {
			OpenLogFile.Title="Sicherung der Geräteumgebung";
			OpenLogFile.FileName=MyCfg.ConfigFileName;
			OpenLogFile.InitialDirectory=MyCfg.ConfigFilePath;
			OpenLogFile.CheckFileExists=false;
			OpenLogFile.DefaultExt=".EVM";
			OpenLogFile.Filter="Geräteumgebung (*.EVM)|*.EVM|Alle Dateien (*.*)|*.*";
			if (this.OpenLogFile.ShowDialog()!=DialogResult.OK) {
				return;
			}
			MyCfg.SaveConfiguration(OpenLogFile.FileName, true);
		}	//BtnSaveEnvironment_Click


		private void FrmLoungeApp_Shown(object sender, EventArgs e) {
			// Shown is raised once, so loading happens only on first display; an exception from a
			// bad config leaves this handler.
			LoadEnvironment(Program.m_ConfigFile);
			// Minimizing comes after loading, so auto-open device windows are already open.
			if ((MyCfg.m_EvmFlags & (int)BrandConfig.EvmFlags.OPEN_MINIMIZED) > 0) {
				this.WindowState = FormWindowState.Minimized;
			}
		}

		//Clean up used resources
		protected override void Dispose(bool disposing) {
			// Disposing components also disposes the ToolTip created with that container.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//Layout of the form
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLoungeApp));
			this.LvDevices = new System.Windows.Forms.ListView();
			this.HdrSerNum = new System.Windows.Forms.ColumnHeader();
			this.HdrName = new System.Windows.Forms.ColumnHeader();
			this.HdrLogFile = new System.Windows.Forms.ColumnHeader();
			this.BtnDeviceOpen = new System.Windows.Forms.Button();
			this.BtnNewDevice = new System.Windows.Forms.Button();
			this.BtnRemoveDevice = new System.Windows.Forms.Button();
			this.ChkToolTipsOff = new System.Windows.Forms.CheckBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.BtnExitProgram = new System.Windows.Forms.Button();
			this.OpenLogFile = new System.Windows.Forms.OpenFileDialog();
			this.HelpTextLounge = new System.Windows.Forms.ToolTip(this.components);
			this.BtnSaveEnvironment = new System.Windows.Forms.Button();
			this.BtnLoadEnvironment = new System.Windows.Forms.Button();
			this.ChkStartMinimized = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// LvDevices
			// 
			this.LvDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.HdrSerNum,
				this.HdrName,
				this.HdrLogFile});
			this.LvDevices.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
			this.LvDevices.FullRowSelect = true;
			this.LvDevices.GridLines = true;
			this.LvDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.LvDevices.Location = new System.Drawing.Point(13, 30);
			this.LvDevices.MaximumSize = new System.Drawing.Size(532, 108);
			this.LvDevices.MinimumSize = new System.Drawing.Size(532, 108);
			this.LvDevices.Name = "LvDevices";
			this.LvDevices.Size = new System.Drawing.Size(532, 108);
			this.LvDevices.TabIndex = 0;
			this.HelpTextLounge.SetToolTip(this.LvDevices, "Double click a single row to open the instrument window\r\nor mark the row(s) and click 'Open instrument window'.");
			this.LvDevices.UseCompatibleStateImageBehavior = false;
			this.LvDevices.View = System.Windows.Forms.View.Details;
			this.LvDevices.SelectedIndexChanged += new System.EventHandler(this.LvDevices_SelectedIndexChanged);
			this.LvDevices.DoubleClick += new System.EventHandler(this.LvDevices_DoubleClick);
			// 
			// HdrSerNum
			// 
			this.HdrSerNum.Text = "Serial No.";
			this.HdrSerNum.Width = 100;
			// 
			// HdrName
			// 
			this.HdrName.Text = "Individual Name";
			this.HdrName.Width = 200;
			// 
			// HdrLogFile
			// 
			this.HdrLogFile.Text = "Log File";
			this.HdrLogFile.Width = 300;
			// 
			// BtnDeviceOpen
			// 
			this.BtnDeviceOpen.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnDeviceOpen.Location = new System.Drawing.Point(167, 160);
			this.BtnDeviceOpen.Name = "BtnDeviceOpen";
			this.BtnDeviceOpen.Size = new System.Drawing.Size(144, 35);
			this.BtnDeviceOpen.TabIndex = 1;
			this.BtnDeviceOpen.Text = "Open instrument window";
			this.HelpTextLounge.SetToolTip(this.BtnDeviceOpen, "Opens the instrument windows of all marked instruments in list.");
			this.BtnDeviceOpen.UseVisualStyleBackColor = false;
			this.BtnDeviceOpen.Click += new System.EventHandler(this.BtnDeviceOpen_Click);
			// 
			// BtnNewDevice
			// 
			this.BtnNewDevice.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnNewDevice.Location = new System.Drawing.Point(13, 201);
			this.BtnNewDevice.Name = "BtnNewDevice";
			this.BtnNewDevice.Size = new System.Drawing.Size(144, 35);
			this.BtnNewDevice.TabIndex = 2;
			this.BtnNewDevice.Text = "Add new instrument";
			this.HelpTextLounge.SetToolTip(this.BtnNewDevice, "Inserts a new instrument into the list and opens the according instrument window.");
			this.BtnNewDevice.UseVisualStyleBackColor = false;
			this.BtnNewDevice.Click += new System.EventHandler(this.BtnNewDevice_Click);
			// 
			// BtnRemoveDevice
			// 
			this.BtnRemoveDevice.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnRemoveDevice.Location = new System.Drawing.Point(13, 160);
			this.BtnRemoveDevice.Name = "BtnRemoveDevice";
			this.BtnRemoveDevice.Size = new System.Drawing.Size(144, 35);
			this.BtnRemoveDevice.TabIndex = 3;
			this.BtnRemoveDevice.Text = "Remove from list";
			this.HelpTextLounge.SetToolTip(this.BtnRemoveDevice, "Marked instruments are removed from list.");
			this.BtnRemoveDevice.UseVisualStyleBackColor = false;
			this.BtnRemoveDevice.Click += new System.EventHandler(this.BtnRemoveDevice_Click);
			// 
			// ChkToolTipsOff
			// 
			this.ChkToolTipsOff.AutoSize = true;
			this.ChkToolTipsOff.ForeColor = System.Drawing.Color.White;
			this.ChkToolTipsOff.Location = new System.Drawing.Point(334, 160);
			this.ChkToolTipsOff.Name = "ChkToolTipsOff";
			this.ChkToolTipsOff.Size = new System.Drawing.Size(169, 17);
			this.ChkToolTipsOff.TabIndex = 4;
			this.ChkToolTipsOff.Text = "Without tool tips (expert mode)";
			this.HelpTextLounge.SetToolTip(this.ChkToolTipsOff, "Check, if you do not need any help texts.");
			this.ChkToolTipsOff.UseVisualStyleBackColor = true;
			this.ChkToolTipsOff.CheckedChanged += new System.EventHandler(this.ChkToolTipsOff_CheckedChanged);
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(437, 223);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(107, 13);
			this.linkLabel1.TabIndex = 6;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "http://www.instrument-maker.example";
			this.HelpTextLounge.SetToolTip(this.linkLabel1, "Visit our website.");
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// BtnExitProgram
			// 
			this.BtnExitProgram.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnExitProgram.Location = new System.Drawing.Point(167, 201);
			this.BtnExitProgram.Name = "BtnExitProgram";
			this.BtnExitProgram.Size = new System.Drawing.Size(144, 35);
			this.BtnExitProgram.TabIndex = 7;
			this.BtnExitProgram.Text = "Exit program";
			this.HelpTextLounge.SetToolTip(this.BtnExitProgram, "All opened instrument windows are closed and program terminates.");
			this.BtnExitProgram.UseVisualStyleBackColor = false;
			this.BtnExitProgram.Click += new System.EventHandler(this.BtnExitProgram_Click);
			// 
			// OpenLogFile
			// 
			this.OpenLogFile.DefaultExt = "Ptk";
			this.OpenLogFile.FileName = "openFileDialog1";
			this.OpenLogFile.RestoreDirectory = true;
			this.OpenLogFile.SupportMultiDottedExtensions = true;
			this.OpenLogFile.FileOk += new System.ComponentModel.CancelEventHandler(this.OpenLogFile_FileOk);
			// 
			// BtnSaveEnvironment
			// 
			this.BtnSaveEnvironment.BackColor = System.Drawing.SystemColors.Control;
			this.BtnSaveEnvironment.Enabled = false;
			this.BtnSaveEnvironment.Location = new System.Drawing.Point(334, 208);
			this.BtnSaveEnvironment.Name = "BtnSaveEnvironment";
			this.BtnSaveEnvironment.Size = new System.Drawing.Size(63, 21);
			this.BtnSaveEnvironment.TabIndex = 9;
			this.BtnSaveEnvironment.TabStop = false;
			this.BtnSaveEnvironment.Text = "Saving . . .";
			this.HelpTextLounge.SetToolTip(this.BtnSaveEnvironment, "Die aktuelle Geräteumgebung wird in einer *.EVM-Datei gesichert.");
			this.BtnSaveEnvironment.UseVisualStyleBackColor = false;
			this.BtnSaveEnvironment.Visible = false;
			this.BtnSaveEnvironment.Click += new System.EventHandler(this.BtnSaveEnvironment_Click);
			// 
			// BtnLoadEnvironment
			// 
			this.BtnLoadEnvironment.BackColor = System.Drawing.SystemColors.Control;
			this.BtnLoadEnvironment.Enabled = false;
			this.BtnLoadEnvironment.Location = new System.Drawing.Point(334, 209);
			this.BtnLoadEnvironment.Name = "BtnLoadEnvironment";
			this.BtnLoadEnvironment.Size = new System.Drawing.Size(55, 20);
			this.BtnLoadEnvironment.TabIndex = 8;
			this.BtnLoadEnvironment.TabStop = false;
			this.BtnLoadEnvironment.Text = "Laden . . .";
			this.HelpTextLounge.SetToolTip(this.BtnLoadEnvironment, "Es wird eine neue Geräteumgebung geladen.");
			this.BtnLoadEnvironment.UseVisualStyleBackColor = false;
			this.BtnLoadEnvironment.Visible = false;
			this.BtnLoadEnvironment.Click += new System.EventHandler(this.BtnLoadEnvironment_Click);
			// 
			// ChkStartMinimized
			// 
			this.ChkStartMinimized.AutoSize = true;
			this.ChkStartMinimized.ForeColor = System.Drawing.Color.White;
			this.ChkStartMinimized.Location = new System.Drawing.Point(334, 183);
			this.ChkStartMinimized.Name = "ChkStartMinimized";
			this.ChkStartMinimized.Size = new System.Drawing.Size(157, 17);
			this.ChkStartMinimized.TabIndex = 10;
			this.ChkStartMinimized.Text = "Start with minimized window";
			this.HelpTextLounge.SetToolTip(this.ChkStartMinimized, "At program start, the instrument manager will be opened only minimized in the taskbar.");
			this.ChkStartMinimized.UseVisualStyleBackColor = true;
			this.ChkStartMinimized.CheckedChanged += new System.EventHandler(this.ChkStartMinimized_CheckedChanged);
			// 
			// FrmLoungeApp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(567, 252);
			this.Controls.Add(this.ChkStartMinimized);
			this.Controls.Add(this.BtnSaveEnvironment);
			this.Controls.Add(this.BtnLoadEnvironment);
			this.Controls.Add(this.BtnExitProgram);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.ChkToolTipsOff);
			this.Controls.Add(this.BtnRemoveDevice);
			this.Controls.Add(this.BtnNewDevice);
			this.Controls.Add(this.BtnDeviceOpen);
			this.Controls.Add(this.LvDevices);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(575, 279);
			this.MinimumSize = new System.Drawing.Size(575, 279);
			this.Name = "FrmLoungeApp";
			this.Text = "Labora - Instrument Manager";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmLoungeApp_FormClosing);
			this.Shown += new System.EventHandler(this.FrmLoungeApp_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}//FrmLoungeApp

}
