/*
 * Finds devices on the network and lists them, then opens a DSP read window or a firmware update
 * window for the chosen device. The constructor applies culture and theme and shows the NIC
 * dialog. It then listens for UDP multicast on NICIP. Replies arrive in DataReceive, which filters
 * them; convertData then routes scan replies to iread_newDevice and other commands to whichever
 * ReadDSP or UpdateProgress is open. The scan button sends a UDP broadcast, which a 5-second timer
 * repeats, and also starts a TCP search whose replies feed the same parser. Picking a row sets
 * Update_Ver, and that value decides which firmware version strings from Setting.ini the update
 * window shows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;
using CommLibrary;
using System.Diagnostics;
using System.Windows.Threading;
using System.Timers;
using MahApps.Metro;
using Multiple_NIC_Lib;

namespace TorteDex
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	/// 
	public partial class MainWindow :MetroWindow
	{
		/// <summary>
		/// Set to the device whose read or update window is being opened.
		/// </summary>
		public static DeviceInfo Current_Dev = null;
		/// <summary>
		/// Passed to ReceiveMulticast and to the TCP search as the local interface address; the
		/// constructor reads it right after the NIC dialog closes.
		/// </summary>
		public static string NICIP;

		private Device_Search_Udp_Broadcast_TCP TCP_Search;

		public static string DefaultVer = "V1.0";

		/// <summary>
		/// Bound to devGrid; kept unique by AppID plus DeviceID through searchInCollection.
		/// </summary>
		private ObservableCollection<DeviceInfo> devInfoList = new ObservableCollection<DeviceInfo>();
		/// <summary>
		/// Re-sends the UDP scan every 5000 ms after a scan starts, until convertData accepts a
		/// reply and stops it.
		/// </summary>
		private System.Timers.Timer udpScanIDtimer;
		private ReadDSP readDSP;
		private UpdateProgress progress;
		private string MCU_Ver_V1;
		private string MCU_Ver_V2;
		private string DSP_Ver;
		private string RFM_MCU_Ver;
		private string RPM_MCU_Ver;
		private string DS_MCU_Ver;
		//AH
		private string AH_MCU_Ver_V1;
		private string AH_MCU_Ver_V2;
		//DS02
		private string DS08_MCU_Ver;
		private string DS02_MCU_Ver_V1;
		private string DS02_MCU_Ver_V2;
		//RVC
		private string RVC_MCU_Ver;
		//BGM
		private string BGM_MCU_Ver;
		//AD40
		private string AD40_MCU_Ver;
		//RPM700
		private string RPM700_MCU_Ver;
		/// <summary>
		/// Either 1 or 2, set when a row is selected; updateBtn_Click uses it to choose the V1 or
		/// V2 MCU version text.
		/// </summary>
		public int Update_Ver = 1;
		public int Only_Mcu_Ver = 1;
		/// <summary>
		/// Threshold for DIO24 devices: the text after 'V' parses to 2.0.
		/// </summary>
		public string V2_Ver = "V2.0";
		public MainWindow()
		{


			// Sets the app's default thread culture to en-US, so number parsing and formatting do
			// not follow the machine's locale.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");

			foreach (var v in ThemeManager.AppThemes.ToList())
			{
				System.Diagnostics.Debug.WriteLine(v.Name);
			}


			// First throws if no accent is named "Yellow".
			var accentTheme1 = ThemeManager.Accents.First(x => x.Name == "Yellow");
			var appTheme1 = ThemeManager.GetAppTheme("BaseDark");

			ThemeManager.ChangeAppStyle(Application.Current, accentTheme1, appTheme1);
			InitializeComponent();
			Multiple_NIC_Scaner.Share_Multiple_NIC_Scaner();

			NIC_Select Ns = new NIC_Select();
			// ShowDialog blocks, so the UDP setup below runs only after the NIC dialog closes.
			Ns.ShowDialog();
			NetUdpClient.shareClient();
			NetUdpClient.netUdpClient.ReceiveMulticast(NICIP);
			// The same handler receives TCP data later through TCP_Link_Start.
			NetUdpClient.netUdpClient.DataReceiveEvent += new NetUdpClient.OnDataReceive(DataReceive);
			// Created stopped; only the scan button starts it. Elapsed fires on a pool thread.
			udpScanIDtimer = new System.Timers.Timer(5000);
			udpScanIDtimer.Elapsed += new ElapsedEventHandler(scanTimer_Tick);
			udpScanIDtimer.Stop();

			// Loads the firmware version strings before any update window can ask for them.
			readIniFile();
			devGrid.ItemsSource = devInfoList;

			main.Loaded += new RoutedEventHandler(Window_Loaded);

			System.Threading.Thread.Sleep(1000);
			// Closing the main window ends the whole process through windowClosed_Main.
			main.Closed += new EventHandler(window_Closing);
		}


		private void scanTimer_Tick(object sender, ElapsedEventArgs e)
		{
			CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{

			InitAllTabpages();
		}

		private void window_Closing(object sender, EventArgs e)
		{

			windowClosed_Main(sender, e);
		}


		private void InitAllTabpages()
		{
			String iniAppSettingFilePath = System.AppDomain.CurrentDomain.BaseDirectory + "Setting.ini";
			CommLibrary.IOOperationINI Ini = new CommLibrary.IOOperationINI(iniAppSettingFilePath);

			LConst.Name_APP = Ini.IniReadValue(LConst.INI_sec, "Title").Trim();
			LConst.Ver_AP = Ini.IniReadValue(LConst.INI_sec, "Version").Trim();
			LConst.Supp_Ver = Ini.IniReadValue(LConst.INI_sec, LConst.INI_SUPP_VER).Trim();
			// An empty value after trimming, such as from a missing key, falls back to a built-in
			// default.
			if (LConst.Name_APP.Length < 1)
			{
				LConst.Name_APP = "AVS Update Tool";
			}
			if (LConst.Ver_AP.Length < 1)
			{
				LConst.Ver_AP = "1.0.0";
			}
			if (LConst.Supp_Ver.Length < 1)
			{
				LConst.Supp_Ver = "1.0.0-1.0.0";
			}

			this.Title = string.Format("{0} v{1}", LConst.Name_APP, LConst.Ver_AP);
			Notice.Text = "Note:Crurrent App can only control hardware version:" + LConst.Supp_Ver;
		}
		/// <summary>
		/// Packet layout as read here: bytes 3–4 give the big-endian total length, 5–6 the app ID,
		/// 7–8 the device ID, 9–10 the command, and the last byte is '@'. For example, data[3]=0x00
		/// and data[4]=0x20 give 32, so the packet passes only if it is exactly 32 bytes long and
		/// data[31] is '@'.
		/// </summary>
		private void DataReceive(string ipaddress, byte[] data, IAsyncResult async, int Connect_Model)
		{


			string temp = "";
			for (int i = 0; i < data.Length; i++)
			{
				temp = temp + (data[i]).ToString() + " ";
			}
			Console.WriteLine("接收{0}", temp);

			// Byte 15 is read below, so anything shorter is dropped.
			if (data.Length < 16)
				return;

			int commandComputer = data[9] * 256 + data[10];
			int length = data[3] * 256 + data[4];
			// Reads the two bytes just before the last three as a big-endian value.
			int end = data[data.Length - 4] * 256 + data[data.Length - 3];
			if (commandComputer == LConst.F_BordcastEvent || commandComputer == LConst.CMD_MCU_EnterReset)
				return;
			if (end == 0xaf4)
				return;
			if (data[14] == 0xff && data[15] == 0xff)
				return;
			if (length > 0 && data.Length == length && data[length - 1] == '@')
			{
				convertData(ipaddress, data, Connect_Model);
			}
		}

		/// <summary>
		/// Only DIO24 and DIO16 replies pass, so other app IDs reach iread_newDevice only through
		/// the TCP search handler.
		/// </summary>
		private void convertData(string ipaddress, byte[] Package, int Connect_Model)
		{
			int appID = Package[5] * 256 + Package[6];
			int device_id = Package[7] * 256 + Package[8];
			int commandComputer = Package[9] * 256 + Package[10];
			if (appID != CommConst.AVS_DIO24_APPID && appID != CommConst.DIO16_APPID)
				return;
			// Any accepted reply stops the re-scan timer, whatever its command.
			this.udpScanIDtimer.Stop();
			if (commandComputer == LConst.F_ScanDeviceID)
			{
				iread_newDevice(Package, Connect_Model, ipaddress);
			}
			else
			{
				if (commandComputer == LConst.CMD_Read_DSPCode)
				{
					if (readDSP != null)
						readDSP.receiveData(Package);
				}
				else
				{
					IPProces.printAryByte("receive command ", Package);
					if (progress != null)
						progress.receiveData(Package);
				}
			}
		}

		/// <summary>
		/// Packets of exactly 18 bytes are ignored. Other packets need at least 30 bytes because
		/// byte 29 holds the version. The name is copied from index 10 on, since index 9 is
		/// skipped.
		/// </summary>
		private void iread_newDevice(byte[] data, int Connect_Model, string IP)
		{
			if (data.Length == 18)
			{

			}
			else
			{
				if (data.Length < 30)
					return;
				DeviceInfo newDevice = new DeviceInfo();
				newDevice.Connect_Model = Connect_Model;
				newDevice.Device_IP = IP;
				int dataIndex = 5;
				newDevice.AppID = data[dataIndex++] * 256 + data[dataIndex++];
				newDevice.DeviceID = data[dataIndex++] * 256 + data[dataIndex++];
				dataIndex++;
				for (int i = 0; i < LConst.LEN_DeviceName; i++)
				{
					newDevice.DeviceNameData[i] = data[dataIndex++];
				}

				dataIndex = 29;

				// The byte's two hex digits become the version: 0x21 gives "21", so "V2.1".
				newDevice.iFirmwareVersion = string.Concat("V", data[dataIndex].ToString("X2")[0].ToString(), ".", data[dataIndex].ToString("X2")[1].ToString());
				dataIndex = 38;

				if (newDevice.AppID == CommConst.ULTIMO_CODEC_APPID || newDevice.AppID == CommConst.ULTIMO_CODEC_T_APPID)
				{
					// Byte 40 must exist. 0xFE marks a V1 device and shows "V1.0"; any other value
					// sets the flag to 1 and gives the version as at byte 29.
					if (data.Length <= 40)
						return;
					newDevice.iFirmwareVersion_40_Local = data[40] == 0xFE ? 0 : 1;
					newDevice.iFirmwareVersion = data[40] == 0xFE ? "V1.0" : string.Concat("V", data[40].ToString("X2")[0].ToString(), ".", data[40].ToString("X2")[1].ToString());
				}
				newDevice.DeviceName = newDevice.getDeviceName();
				Debug.WriteLine(newDevice.DeviceName);
				// Called from receive threads, but the bound list and label must change on the UI
				// thread.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
				{
					addDevInfoToList(newDevice);
					dbCountLB.Text = devInfoList.Count.ToString();
				}));
			}
		}


		public void addDevInfoToList(DeviceInfo devinfo)
		{

			// Null is ignored. A device already listed is replaced inside searchInCollection; only
			// a new one is added here.
			if (devinfo != null)
			{
				if (!searchInCollection(devInfoList, devinfo))
				{
					Debug.WriteLine("add devid to list  with devid {0} ...........", devinfo.DeviceID.ToString("X2"));
					devInfoList.Add(devinfo);


				}



			}

		}

		/// <summary>
		/// Matches on AppID and DeviceID. On a match it removes the old entry, appends src at the
		/// end and returns true, so the caller must not add it again. For example, [A,B] plus A'
		/// gives [B,A'].
		/// </summary>
		public bool searchInCollection(System.Collections.ObjectModel.Collection<DeviceInfo> oc, DeviceInfo src)
		{

			bool ret = false;
			for (int i = 0; i < oc.Count; i++)
			{
				DeviceInfo dev = oc.ElementAt(i);
				if (dev.AppID == src.AppID && dev.DeviceID == src.DeviceID)
				{
					ret = true;
					oc.RemoveAt(i);
					oc.Add(src);
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// The button stays disabled until the TCP search reports that it ended.
		/// </summary>
		private void gotoScanBtn_Click(object sender, RoutedEventArgs e)
		{
			dbCountLB.Text = "0";
			devInfoList.Clear();
			CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
			udpScanIDtimer.Start();
			TCP_Search_Start();
			gotoScanBtn.IsEnabled = false;
		}

		public void TCP_Search_Start()
		{
			// Drops any open device link without raising its events before searching on port 8000.
			if (TCP_Comm_Client.TCPCC != null)
				TCP_Comm_Client.TCPCC.TCP_Close_Without_Event();

							TCP_Search = new Device_Search_Udp_Broadcast_TCP(
			MainWindow.NICIP,8000,8000
			);
							TCP_Search.Get_Base_Info_BS = CMDSender.CMD_scanDevicesID();
							TCP_Search.Datas_Handler += (byte[] Handler_D, string IP) => {
								// Only byte 10, the low command byte, is compared. Connect_Model 1
								// marks these devices for TCP_Link_Start.
								if (Handler_D != null && Handler_D.Length > 10 && Handler_D[10] == LConst.F_ScanDeviceID)
									iread_newDevice(Handler_D, 1, IP);
							};
							// The end event can arrive off the UI thread, hence the Dispatcher.
							TCP_Search.Over_Search_Without_P_Event += () => {
								this.Dispatcher.BeginInvoke(new Action(
								() =>
								{
									this.gotoScanBtn.IsEnabled = true;
								}
								));
							};
							TCP_Search.Start_Search(CMDSender.Scan_IP());

		}
		/// <summary>
		/// Maps the selected device to Update_Ver. For DIO24, "V2.1" parses to 2.1, which is at
		/// least 2.0, so 2; "V1.5" gives 1. DIO16 always gives 2, and Ultimo devices use the
		/// byte-40 flag. Other app IDs leave Update_Ver unchanged. A version that fails to parse,
		/// such as "V1.A", throws and is shown in a message box.
		/// </summary>
		private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			try
			{
				dbSelectLB.Text = (devGrid.SelectedIndex + 1).ToString();
				int selIndex = devGrid.SelectedIndex;
				DataGrid dg = (DataGrid)sender;
				DeviceInfo info = (DeviceInfo)dg.SelectedItem;

				if (info != null)
				{
					if (info.AppID == CommConst.AVS_DIO24_APPID ||
						info.AppID == CommConst.DIO16_APPID)
					{
						if (info.AppID == CommConst.AVS_DIO24_APPID)
						{
							if (Double.Parse(info.iFirmwareVersion.Split('V')[1]) < Double.Parse(V2_Ver.Split('V')[1]))
								Update_Ver = 1;
							else
								Update_Ver = 2;
						}
						else if (info.AppID == CommConst.DIO16_APPID)
						{
							//V2.0
							Update_Ver = 2;
						}
					}
					else if (info.AppID == CommConst.ULTIMO_CODEC_APPID || info.AppID == CommConst.ULTIMO_CODEC_T_APPID)
					{
						if (info.iFirmwareVersion_40_Local == 0)
						{
							Update_Ver = 1;
						}
						else if (info.iFirmwareVersion_40_Local == 1)
						{
							Update_Ver = 2;
						}
					}
				}

				if (devInfoList.Count < selIndex - 1 || selIndex < 0)
					return;

			}
			catch (Exception excpt)
			{
				MessageBox.Show(excpt.ToString());
			}

		}


		private void readDSPBtn_Click(object sender, RoutedEventArgs e)
		{
			if (!(this.devInfoList.Count > 0))
			{
				MessageBox.Show("No devices,please scan");
				return;
			}
			int index = 0;
			// With no selection the first device is used. The selected item is looked up in the
			// list, since a sorted grid shows the rows in another order.
			if (devGrid.SelectedItem != null)
			{
				index = devInfoList.IndexOf((DeviceInfo)devGrid.SelectedItem);
			}
			// While readDSP is set, convertData forwards DSP-code packets to it. The grid stays
			// disabled until its Closed event.
			this.readDSP = new ReadDSP();
			this.readDSP.Info = devInfoList[index];
			Current_Dev = this.readDSP.Info;
			TCP_Link_Start(Current_Dev);

			this.rootGrid.IsEnabled = false;
			this.readDSP.Show();

			this.readDSP.Closed += new EventHandler(windowClosed);
		}


		private void updateBtn_Click(object sender, RoutedEventArgs e)
		{
			if (this.devGrid.SelectedItem == null) {
				MessageBox.Show("Please Select the update device firstly");
				return;
			}
			// Closing the timer stops any further scan broadcasts during the update.
			this.udpScanIDtimer.Close();
			if (!(this.devInfoList.Count > 0))
			{
				MessageBox.Show("No devices,please scan");
				return;
			}
			int index = 0;
			if (this.devGrid.SelectedItem != null)
			{
				index = this.devInfoList.IndexOf((DeviceInfo)this.devGrid.SelectedItem);
			}

			progress = new UpdateProgress();

			// DIO24, Ultimo and Ultimo-T pick their V1 or V2 MCU text by Update_Ver; for any other
			// app ID, such as DIO16, no MCU text is set here.
			if (this.devInfoList[index].AppID == CommConst.AVS_DIO24_APPID)
			{
				if (Update_Ver == 1)
				{
					progress.MainMCU.Text = MCU_Ver_V1;
				}
				else
				{
					progress.MainMCU.Text = MCU_Ver_V2;
				}
			}
			else if (this.devInfoList[index].AppID == CommConst.ULTIMO_CODEC_APPID)
			{
				if (Update_Ver == 1)
				{
					progress.MainMCU.Text = AH_MCU_Ver_V1;
				}
				else
				{
					progress.MainMCU.Text = AH_MCU_Ver_V2;
				}
			}
			else if (this.devInfoList[index].AppID == CommConst.ULTIMO_CODEC_T_APPID)
			{
				if (Update_Ver == 1)
				{
					progress.MainMCU.Text = DS02_MCU_Ver_V1;
				}
				else
				{
					progress.MainMCU.Text = DS02_MCU_Ver_V2;
				}
			}

			progress.MainDSP.Text = DSP_Ver;

			progress.MW = this;
			progress.Info = this.devInfoList[index];
			Current_Dev = progress.Info;
			// An invalid device returns before any link is opened or the window is shown.
			if (progress.isHasProblemDevice())
			{ MessageBox.Show("This device you select is invalid status ,please check, thank you."); return; }

			// The link must exist before the window opens, so that replies go through DataReceive
			// and convertData to progress.
			TCP_Link_Start(progress.Info);


			this.rootGrid.IsEnabled = false;
			progress.Closed += new EventHandler(windowClosed);
			progress.ShowDialog();
		}

		/// <summary>
		/// A device that the TCP search found (Connect_Model 1) gets the shared link to its port
		/// 5000, which CMDSender sends through.
		/// </summary>
		private void TCP_Link_Start(DeviceInfo info)
		{
			// Devices found over UDP get no TCP link and keep using the UDP client.
			if (info.Connect_Model == 1)
			{
				try
				{
					if (TCP_Comm_Client.TCPCC != null)
						TCP_Comm_Client.TCPCC.TCP_Close_Without_Event();

					TCP_Comm_Client.TCPCC = new TCP_Comm_Client(System.Net.IPAddress.Parse(info.Device_IP), 5000);

					TCP_Comm_Client.TCPCC.Rec_Data_Handle += new TCP_Comm_Client.Handle(
						DataReceive
						);
					// Any exception, such as an unparsable Device_IP, is swallowed, and the caller
					// still opens its window.
					TCP_Comm_Client.TCPCC.TCP_BeginConnect();


				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Clearing progress stops convertData from forwarding packets to a closed update window.
		/// </summary>
		void windowClosed(object sender, EventArgs e)
		{

			this.rootGrid.IsEnabled = true;

			progress = null;

			GC.Collect();
		}
		void windowClosed_Main(object sender, EventArgs e)
		{

			this.rootGrid.IsEnabled = true;

			progress = null;

			GC.Collect();
			// Ends the process, together with its timer and receive threads.
			Environment.Exit(0);
		}
		private void setIdBtn_Click(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Does nothing when the file is missing, leaving every version field null. MCU V1 and V2
		/// use keys 0 and 15, DSP uses 1, AH uses 6 and 16, DS02 uses 9 and 17; the rest all read
		/// key 0.
		/// </summary>
		public void readIniFile()
		{
			string path = System.AppDomain.CurrentDomain.BaseDirectory + "\\" + "Setting.ini";
			CommLibrary.IOOperationINI file = new CommLibrary.IOOperationINI(path);
			if (file.ExistINIFile())
			{
				MCU_Ver_V1 = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);
				MCU_Ver_V2 = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[15]);

				RFM_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);
				RPM_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);

				DSP_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[1]);
				DS_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);
				//AH
				AH_MCU_Ver_V1 = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[6]);
				AH_MCU_Ver_V2 = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[16]);

				DS08_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);
				DS02_MCU_Ver_V1 = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[9]);
				DS02_MCU_Ver_V2 = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[17]);

				
				RVC_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);
				
				BGM_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);

				AD40_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);

				AD40_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);

				RPM700_MCU_Ver = file.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[0]);
			}

		}

		/// <summary>
		/// Adds a fixed DIO24 entry marked as TCP-found. Its "V2.1" maps to Update_Ver 2, and it
		/// replaces any entry with the same IDs.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DeviceInfo info = new DeviceInfo()
			{
				AppID = CommConst.AVS_DIO24_APPID,
				DeviceID = 0x0300,
				DeviceName = "DIO24",
				iFirmwareVersion = "V2.1",
				Connect_Model = 1,
			};
			addDevInfoToList(info);
		}

		private void Main_Closed(object sender, EventArgs e)
		{
			// Ends the process at once.
			Environment.Exit(0);

		}
	}
}
