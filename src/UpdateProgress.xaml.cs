/*
 * Drives a firmware or picture update of one networked device from a MahApps Metro window. On load
 * it reads the image files that the device's app ID needs from the lib folder into m_fileWare
 * slots, counts their segments in totalSegNum_1024 and checks an XOR checksum against Setting.ini.
 * A start button resets the device and repeats an enter-ready command on a timer. From then on the
 * device leads the transfer: each reply passed to receiveData is dispatched on its command word to
 * handlers that send the requested segment, the next cut part or a resend. Over UDP each segment
 * is cut into parts kept in CutDataPairs and sent one per acknowledgement, while over TCP the
 * whole segment goes in one send. When the MCU image ends, a countdown can start the DSP image for
 * some app IDs, and Current_Update_Type tells error handling which image is in progress.
 */
using CommLibrary;
using MahApps.Metro.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace TorteDex
{
    /// <summary>
    /// UpdateProgress.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateProgress : MetroWindow
    {
        /// <summary>
        /// Win32 call that writes key=value under a section of an INI file, creating the file if
        /// needed; used here to save the per-slot checksums.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Owner window. Its Update_Ver and Only_Mcu_Ver choose the library subfolder and whether a
        /// DSP image is loaded and sent, so it must be set before loading for the app IDs whose
        /// slots read it.
        /// </summary>
        public MainWindow MW;
        /// <summary>
        /// Number of picture buttons, named rbPic_0 up to rbPic_{MaxPic-1}; updatePicStatus ignores
        /// any index outside that range.
        /// </summary>
        public const int MaxPic = LConst.Max_RPM700PIC;
        /// <summary>
        /// Tolerance for segment indexes reported in error and acknowledgement frames. A reported
        /// index is adopted when it is at most 5 above the current one, or any amount below it.
        /// With current 10, reported 14 gives 4 and is adopted, reported 20 gives 10 and is
        /// ignored, and reported 3 gives -7 and is adopted.
        /// </summary>
        public const int DetalDifValue = 5;
        /// <summary>
        /// Milliseconds that each background send task in SendCutData sleeps after handing its part
        /// to the client; it is static, so every window shares it.
        /// </summary>
        public static int Delay_Time = 300;
        /// <summary>
        /// Device being updated. Its AppID selects the firmware slots, log texts and ready commands
        /// throughout, so it must be set before the window loads.
        /// </summary>
        public DeviceInfo Info { get; set; }//interface class for device info
        private System.Timers.Timer udpScanIDtimer;


        /// <summary>
        /// Returns true when either identifier is 0, and false only when both are set.
        /// </summary>
        public bool isHasProblemDevice()
        {
            if (Info.DeviceID == 0)
            {
                return true;
            }
            if (Info.AppID == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Repeats the MCU enter-ready command every 6 s after a start button. It is stopped by the
        /// first segment request (FW_oldframes) or by closing the window.
        /// </summary>
        DispatcherTimer mcuReadyLoopTimer = new DispatcherTimer();//for dsp with p900 device to loop send enterready cmd
        /// <summary>
        /// Repeats the DSP enter-ready command for DIO app IDs. Only beginUpdateDSP(1) starts it,
        /// and the first DSP ready or data reply stops it.
        /// </summary>
        DispatcherTimer DSPReadyLoopTimer = new DispatcherTimer();

        /// <summary>
        /// Watches the cut parts of the current MCU segment. When its event fires while isError is
        /// set, the handler resends part 0 of that segment.
        /// </summary>
        CUDPWatcher m_dranovexZoneLoaderWather = new CUDPWatcher(3, 4);

        /// <summary>
        /// DSP counterpart of the MCU watcher; its handler resends part 0 of segindex_1024Dsp on
        /// error.
        /// </summary>
        CUDPWatcher d_dranovexZoneLoaderWather = new CUDPWatcher(3, 4);
        /// <summary>
        /// Watcher for the cut parts of the current picture segment in RPM700 picture mode.
        /// </summary>
        CUDPWatcher m_rpm700PICUpdateWatcher = new CUDPWatcher(3, 4);
        /// <summary>
        /// Elapsed ticks since Start_Reconnect_Timer. Ticks 1 to 3 each reconnect, and the fourth
        /// tick stops the timer.
        /// </summary>
        int Reconnect_Count = 0;
        /// <summary>
        /// Fires every 5 s on a thread-pool thread, not the UI thread, and keeps repeating until it
        /// is stopped.
        /// </summary>
        public System.Timers.Timer Reconnect_Timer = new System.Timers.Timer(5000);
        /// <summary>
        /// Builds the UI, allocates one firmware slot entry per LConst.MaxFileWareNo, sets both
        /// ready loops to 6 s in a stopped state, and hooks up the watcher and reconnect handlers.
        /// Nothing is sent until a button or the loaded event acts.
        /// </summary>
        public UpdateProgress()
        {
            InitializeComponent();
            // Each slot entry stays null until initFirmwareData allocates it while a file is read;
            // getArayData and allbyte expect the slot to be loaded.
            m_fileWare = new byte[LConst.MaxFileWareNo][];

            mcuReadyLoopTimer.Interval = new TimeSpan(0, 0, 6);
            mcuReadyLoopTimer.Tick += mcuReadyLoopTimerTick;
            mcuReadyLoopTimer.Stop();


            DSPReadyLoopTimer.Interval = new TimeSpan(0, 0, 6);
            DSPReadyLoopTimer.Tick += DSPReadyLoopTimerTick;
            DSPReadyLoopTimer.Stop();

            if (m_dranovexZoneLoaderWather == null)
                m_dranovexZoneLoaderWather = new CUDPWatcher(3, 6);

            // This handler resends part 0 of the current MCU segment when this watcher reports an
            // error.
            m_dranovexZoneLoaderWather.onUDPWahterEventChange += m_dranovexZoneLoaderWatherChange;


            if (d_dranovexZoneLoaderWather == null)
                m_dranovexZoneLoaderWather = new CUDPWatcher(3, 6);

            d_dranovexZoneLoaderWather.onUDPWahterEventChange += d_dranovexZoneLoaderWatherChange;


            if (m_rpm700PICUpdateWatcher == null)
                m_rpm700PICUpdateWatcher = new CUDPWatcher(3, 6);

            m_rpm700PICUpdateWatcher.onUDPWahterEventChange += M_rpm700PICUpdateWatcher_onUDPWahterEventChange;
            // The reconnect timer runs only after Start_Reconnect_Timer; receiveData stops it and
            // restarts it around TCP DSP data requests.
            Reconnect_Timer.Elapsed += Reconnect_Timer_Elapsed;

        }
        /// <summary>
        /// With the 5 s interval, reconnects happen at about 5, 10 and 15 s, and the tick at 20 s
        /// stops the timer without reconnecting. The handler runs on a pool thread, so RE_Connect
        /// is called off the UI thread.
        /// </summary>
        private void Reconnect_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Reconnect_Count++;
            if (Reconnect_Count > 3)
            {
                Reconnect_Timer.Stop();
            }
            else
            {
                TCP_Comm_Client.TCPCC.RE_Connect();
            }

        }
        /// <summary>
        /// Resets the attempt count and starts the timer, so that a link that stays silent for
        /// 5 s is reconnected.
        /// </summary>
        public void Start_Reconnect_Timer()
        {
            Reconnect_Count = 0;
            Reconnect_Timer.Start();
        }
        /// <summary>
        /// On a watcher error, small index 0 of the picture segment picSeg_1024Pkindex is resent.
        /// </summary>
        private void M_rpm700PICUpdateWatcher_onUDPWahterEventChange(int appid, int devid)
        {
            if (m_rpm700PICUpdateWatcher.isError)
            {
                sendCMD_RPM700PIC_Update(new DeviceInfo(appid, devid), XData.gi.picSeg_1024Pkindex, 0);
            }
            else
            {

            }
        }

        private void UpdateFirmwareTimer_Tick(object sender, EventArgs e)
        {
        }

        private CMDSender sender = new CMDSender();

        #region RPM 900 Picture progress

        /// <summary>
        /// Looks up rbPic_{index} in the window's XAML namescope; returns null when no such name
        /// exists or the element isn't a RadioButton.
        /// </summary>
        public RadioButton gPictureBtn(int index)
        {
            string btnName = string.Format("rbPic_{0}", index);
            return base.FindName(btnName) as RadioButton;
        }
        /// <summary>
        /// 0 = normal
        /// 1 = success
        /// 2 = failer;
        /// </summary>
        /// <param name="index"></param>
        /// <param name="updateFlag"></param>
        public void updatePicStatus(int index, UpdateStatus updateFlag)
        {
            // Out-of-range indexes are ignored, so callers may pass an unchecked picture index.
            // Any other UpdateStatus value leaves the background unchanged.
            if (index < 0 || index >= MaxPic)
                return;
            RadioButton rbt = gPictureBtn(index);
            if (rbt != null)
            {
                if (updateFlag == UpdateStatus.UP_Normal)
                {
                    rbt.Background = System.Windows.Media.Brushes.Transparent;
                }
                else if (updateFlag == UpdateStatus.UP_Sucess)
                {
                    rbt.Background = System.Windows.Media.Brushes.Green;
                }
                else if (updateFlag == UpdateStatus.UP_Failer)
                {
                    rbt.Background = System.Windows.Media.Brushes.Red;
                }
            }
        }

        /// <summary>
        /// Resets every picture button to a transparent background, so that a new picture update
        /// marks only its own button.
        /// </summary>
        public void clearAllPicStatus()
        {
            for (int i = 0; i < MaxPic; i++)
            {
                updatePicStatus(i, UpdateStatus.UP_Normal);
            }
        }

        /// <summary>
        /// Shows or collapses all picture buttons. It uses each looked-up button directly, so every
        /// name from rbPic_0 to rbPic_{MaxPic-1} must exist in the XAML.
        /// </summary>
        public void setAllPicBtnStatus(bool mstatus)
        {
            Visibility mvisp = mstatus ? Visibility.Visible : Visibility.Collapsed;
            for (int i = 0; i < MaxPic; i++)
            {
                RadioButton rbt = gPictureBtn(i);
                rbt.Visibility = mvisp;
            }
        }
        /// <summary>
        /// On a flagged error, resends part 0 of segment segindex_1024Mcu, which restarts that
        /// segment's cut parts from the beginning.
        /// </summary>
        private void m_dranovexZoneLoaderWatherChange(int appid, int devid)
        {
            if (m_dranovexZoneLoaderWather.isError)
            {
                sendCMD_MCU_FirmwareUpdate(new DeviceInfo(appid, devid), segindex_1024Mcu, 0);
            }
            else
            {

            }
        }

        /// <summary>
        /// On a flagged error, resends part 0 of DSP segment segindex_1024Dsp.
        /// </summary>
        private void d_dranovexZoneLoaderWatherChange(int appid, int devid)
        {
            if (d_dranovexZoneLoaderWather.isError)
            {
                sendCMD_DSP_FirmwareUpdate(new DeviceInfo(appid, devid), segindex_1024Dsp, 0);
            }
            else
            {

            }
        }
        #endregion RPM 900 Picture progress

        /// <summary>
        /// Queues the append on the log box's dispatcher, so it can be called from any thread. Each
        /// entry starts on a new line, and the box scrolls to it.
        /// </summary>
        public void addLog(string str)
        {
            logbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
             {
                 logbox.AppendText(Environment.NewLine);
                 logbox.AppendText(str);
                 logbox.ScrollToEnd();
             });
        }


        /// <summary>
        /// Enables or disables the picture grid as a whole. It is disabled while an update starts
        /// and enabled again on load and when a picture update finishes.
        /// </summary>
        public void setRPM700UpdateStatus(bool sts)
        {
            rpm700Grid.IsEnabled = sts;
        }
        /// <summary>
        /// Starts a full update after confirmation: the MCU image first and, for app IDs that have
        /// one, the DSP image after the device restarts. The resets and sleeps below run on the UI
        /// thread, so the window stops responding for about 2.5 s for DIO app IDs and 0.5 s for the
        /// others.
        /// </summary>
        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure to start updating firmware ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // 1 tells the ERROR_FLAG_BLOCK handler in receiveData that an MCU or picture image
                // is being sent; DSP updates set 2.
                CMDSender.Current_Update_Type = 1;
                reset_forUpdateBegin();
                setRPM700UpdateStatus(false);
                logbox.Clear();
                // Restarting the tick count makes the RPM700 branch of mcuReadyLoopTimerTick send
                // on the very first tick.
                mCounter = 0;
                if (mcuReadyLoopTimer.IsEnabled)
                {
                    mcuReadyLoopTimer.Stop();
                }
                if (DSPReadyLoopTimer.IsEnabled)
                {
                    DSPReadyLoopTimer.Stop();
                }
                this.stopLoopSend();

                #region dio16 针对升级给dio 发特定命令  给dio进入workmode 
                // DIO app IDs get this reset command three times, 1 s apart; every other app ID
                // gets it once.
                CMDSender.sendCMD_MCU_GotoReset(NetUdpClient.netUdpClient, Info);
                if (Info.AppID == CommConst.AVS_DIO24_APPID || Info.AppID == CommConst.DIO16_APPID)
                {
                    Thread.Sleep(1000);
                    CMDSender.sendCMD_MCU_GotoReset(NetUdpClient.netUdpClient, Info);
                    Thread.Sleep(1000);
                    CMDSender.sendCMD_MCU_GotoReset(NetUdpClient.netUdpClient, Info);
                }
                #endregion dio16 针对升级给dio 发特定命令
                string logmsg = "";
                // The cases only choose the log text and light the first indicator. App IDs with
                // an empty case, or with no case at all, still start the ready loop, just without
                // a log line.
                switch (Info.AppID)
                {
                    case CommConst.AVS_906_APPID:
                        logmsg = "Begin to update AVS-906";
                        UpdateIndexLed();
                        break;
                    case CommConst.AVS_906EX_APPID:
                        logmsg = "Begin to update AVS-906 EX";
                        UpdateIndexLed();
                        break;
                    case CommConst.AVS_64RPM_APPID:
                        logmsg = "Begin to update AVS-64RPM";
                        UpdateIndexLed();
                        break;
                    case CommConst.AVS_64RFM_APPID:
                        logmsg = "Begin to update AVS-64RFM";
                        UpdateIndexLed();
                        break;
                    case CommConst.AVS_DIO24_APPID:
                    case CommConst.DIO16_APPID:
                        logmsg = "Begin to update";
                        UpdateIndexLed();
                        break;
                    case CommConst.ULTIMO_CODEC_APPID:
                        logmsg = "Begin to update UltimoCodec";
                        UpdateIndexLed();
                        break;
                    case CommConst.DSS_808_APPID:
                        logmsg = "Begin to update DSS 808";
                        UpdateIndexLed();
                        break;
                    case CommConst.AVS_100RVC_APPID:
                        logmsg = "Begin to update RVC";
                        UpdateIndexLed();
                        break;

                    case CommConst.ULTIMO_CODEC_T_APPID:
                        logmsg = "Begin to update UltimoCodec";
                        UpdateIndexLed();
                        break;
                    case CommConst.AVS_40B_APPID:
                        logmsg = "Begin to update AVS 40D";
                        UpdateIndexLed();
                        break;

                    case CommConst.PX60_APPID:
                        logmsg = "Begin to update PX-60";
                        UpdateIndexLed();
                        break;
                    case CommConst.RPM700_APPID:
                        logmsg = "Begin to update RPM900";
                        // In picture mode only the selected picture button turns green, and the
                        // bar spans that picture's segment count, pk1024TotalNum.
                        if (RPM700UpdateTypeindex == 1)
                        {
                            this.clearAllPicStatus();
                            this.updatePicStatus(XData.gi.PicSelindex, UpdateStatus.UP_Sucess);
                            progressBar.Maximum = XData.gi.pk1024TotalNum;
                        }
                        else
                        {
                            UpdateIndexLed();
                        }
                        break;

                    case CommConst.AVS_40D_APPID:
                        break;
                    case CommConst.AVS_100BGM_APPID:
                        break;
                    case CommConst.CUT_MIXER_APPID:
                        break;
                    case CommConst.LRMixer_APPID:
                        break;
                    case CommConst.E_MIXER_APPID:
                        break;
                    case CommConst.LCDMixer_APPID:
                        break;
                    case CommConst.UV22_APPID:
                        break;
                    case CommConst.VRMixer_APPID:
                        break;
                }

                if (!string.IsNullOrEmpty(logmsg)) addLog(logmsg);
                // The first ready command goes out at the timer's first tick, 6 s after Start, not
                // immediately.
                Thread.Sleep(500);
                mcuReadyLoopTimer.Start();
                // updateBtn stays disabled until countDownTime enables it again at the end of a
                // final countdown.
                updateBtn.IsEnabled = false;
                updateDSPBtn.IsEnabled = false;
            }
        }
        /// <summary>
        /// Retries DSP EnterReady with the slot 14 segment count while DCounter is 0 to 3; the
        /// fifth tick stops the timer. beginUpdateDSP resets DCounter when it starts the timer.
        /// </summary>
        void DSPReadyLoopTimerTick(object sender, EventArgs e)
        {
            if (DCounter > 3)
            {
                DSPReadyLoopTimer.Stop();
            }
            else
            {
                CMDSender.sendCMD_DSP_EnterReady(NetUdpClient.netUdpClient, Info, totalSegNum_1024[LConst.DIO_DSP]);
                DCounter++;
            }
        }
        /// <summary>
        /// Retry count for DSPReadyLoopTimerTick; beginUpdateDSP resets it.
        /// </summary>
        int DCounter = 0;
        /// <summary>
        /// Tick count for mcuReadyLoopTimerTick; both start buttons reset it.
        /// </summary>
        int mCounter = 0;
        /// <summary>
        /// For RPM700_APPID it sends only on ticks 1, 5, 9 and so on, which is once every 24 s at
        /// the 6 s interval, and it also sets the bar maximum. For any other app ID it sends on
        /// every tick. It keeps running until the FW_oldframes case of receiveData stops it.
        /// </summary>
        void mcuReadyLoopTimerTick(object sender, EventArgs e)
        {
            mCounter++;

            if (Info.AppID == CommConst.RPM700_APPID)
            {
                if (mCounter == 1 || (mCounter - 1) % 4 == 0)
                {
                    if (RPM700UpdateTypeindex == 1)
                    {
                        int totalpks = XData.gi.pk1024TotalNum;
                        setProgressBar(totalpks);
                        CMDSender.sendCMD_RPM700_PIC_EnterReady(NetUdpClient.netUdpClient, Info, totalpks);
                    }
                    else
                    {
                        // The ready command carries the segment count of the MCU slot that
                        // LConst.getEX_MCU_FlagByAppID maps this app ID to, as computed by
                        // readFileFromLocal.
                        int totalpks = totalSegNum_1024[LConst.getEX_MCU_FlagByAppID(Info.AppID)];
                        setProgressBar(totalpks);
                        CMDSender.sendCMD_MCU_EnterReady(NetUdpClient.netUdpClient, Info, totalpks);
                    }
                }
            }
            else
            {
                CMDSender.sendCMD_MCU_EnterReady(NetUdpClient.netUdpClient, Info, totalSegNum_1024[LConst.getEX_MCU_FlagByAppID(Info.AppID)]);
            }
        }
        /// <summary>
        /// Sets the bar maximum through the dispatcher, so it can be called from any thread.
        /// </summary>
        public void setProgressBar(int mMax)
        {
            progressBar.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
             {
                 progressBar.Maximum = mMax;
             });
        }
        private void logbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Sets up the window for Info's device: the picture grid for RPM700_APPID, otherwise the
        /// DSP panel and the DIO file names, and then loads the images. The file names must be set
        /// before loadFirmwares runs, because it builds its paths from LConst.FIRMWARE_Files.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Info.AppID == CommConst.RPM700_APPID)
            {
                rpm700Grid.Visibility = Visibility.Visible;
                this.clearAllPicStatus();
                this.logbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    // Picture loading is queued on the dispatcher, so it runs after this handler
                    // returns and then writes its report into the log.
                    StringBuilder sb = XData.gi.loadAllPictures();
                    logbox.AppendText("-------------loading picture below------------\n");
                    logbox.AppendText(sb.ToString());
                });
            }
            else
            {
                if (Info.AppID == CommConst.AVS_DIO24_APPID)
                {
                    // These writes change the file table held on LConst, so the DIO names also
                    // stay in place for any later reader of that table.
                    LConst.FIRMWARE_Files[LConst.DS] = LConst.DIO24_MCU_Fimware_Name;
                    LConst.FIRMWARE_Files[LConst.DIO_DSP] = LConst.AVS_DIO24_DSP_Name;
                }
                if (Info.AppID == CommConst.DIO16_APPID)
                {
                    LConst.FIRMWARE_Files[LConst.DS] = LConst.DIO16_MCU_Fimware_Name;
                    LConst.FIRMWARE_Files[LConst.DIO_DSP] = LConst.AVS_DIO16_DSP_Name;
                }
                dspPanel.Visibility = Visibility.Visible;
                // DIO app IDs with Update_Ver 1 and both codec app IDs hide the DSP button panel;
                // all other app IDs show it.
                if ((Info.AppID == CommConst.AVS_DIO24_APPID || Info.AppID == CommConst.DIO16_APPID) && MW.Update_Ver == 1)
                {
                    dspPanel.Visibility = Visibility.Collapsed;
                }
                else if (Info.AppID == CommConst.ULTIMO_CODEC_APPID || Info.AppID == CommConst.ULTIMO_CODEC_T_APPID)
                {
                    dspPanel.Visibility = Visibility.Collapsed;
                }
                rpm700Grid.Visibility = Visibility.Hidden;
            }
            // IDs are shown as lowercase hex with at least two digits: 10 becomes 0a and 300
            // becomes 12c.
            this.devinfoLb.Content = "  Device Name : " + Info.DeviceName +
                "  App ID : " + Info.AppID.ToString("x2") +
                "  Device ID : " + Info.DeviceID.ToString("x2");
            loadFirmwares();
            // The picture buttons start hidden even for RPM700_APPID; choosing picture mode
            // through RadioButton_Click_1 shows them.
            this.setAllPicBtnStatus(false);
            this.setRPM700UpdateStatus(true);

        }

        public void stopLoopSend()
        {
        }

        /// <summary>
        /// Segment index most recently requested by the device for the MCU and DSP images.
        /// ERROR_FLAG_BLOCK and MUTIPACKAGE_COPY resend relative to these values.
        /// </summary>
        int segindex_1024Mcu = 0;
        int segindex_1024Dsp = 0;
        bool isLoadNow = false;
        /// <summary>
        /// Cut parts of the most recent segment, keyed by command word (FW_oldframes or
        /// FW_DSP_BIN_DATA), so an MCU transfer and a DSP transfer keep separate lists. A list is
        /// replaced whenever part 0 of a new segment is cut.
        /// </summary>
        Dictionary<int, List<List<byte>>> CutDataPairs = new Dictionary<int, List<List<byte>>>();
        /// <summary>
        /// count is static, so it is still 0 when this instance initializer runs, and the Command
        /// is built with (0, 0).
        /// </summary>
        private Command Command = new Command(count, count);
        static int count = 0;
        /// <summary>
        /// True means the countdown after an MCU image ends the update. FW_end_MCU sets it to false
        /// for app IDs that have a DSP image, unless only the MCU update was requested.
        /// </summary>
        public bool IsOnlyMCU = true;
        /// <summary>
        /// A call for part 0 with data cuts a whole segment package into parts of at most
        /// LConst.Max_UDPData bytes, wraps each part with GetCutData and stores it; every call then
        /// sends stored part number index. A call for part n &gt; 0 passes null and sends from the
        /// stored list, so it works only after part 0 of the same segment has been cut. An index
        /// past the end of the list sends nothing.
        /// </summary>
        public void SendCutData(byte[] data, int index, CMDSender.CutInfo cutInfo)
        {
            if (!CutDataPairs.TryGetValue(cutInfo.CMD, out _))
            {
                CutDataPairs.Add(cutInfo.CMD, new List<List<byte>>());
            }
            List<List<byte>> dataList = CutDataPairs[cutInfo.CMD];
            // Calls for later parts pause 80 ms on the calling thread before they send.
            if (index != 0)
            {
                //等待缓冲池里的数据生成完成
                isLoadNow = true;
                Thread.Sleep(80);
            }
            //将正在生成缓冲池置为false
            isLoadNow = false;
            List<byte> lstData = new List<byte>();

            if (data != null)
            {
                int dataIndex = 0;
                int cutDataIndex = 0;
                int currentValidPackageDataLength = 0;
                // Ceiling division: with 1100 bytes and a chunk size of 512, (1099 / 512) + 1 = 3
                // parts of 512, 512 and 76 bytes. An empty array gives 1, but the loop adds no
                // part.
                int PackageCount = (data.Length - 1) / LConst.Max_UDPData + 1;
                if (index == 0)
                {
                    // Clearing the list drops the previous segment's parts, so they can no longer
                    // be resent once this runs.
                    dataList.Clear();
                    while (dataIndex < data.Length)
                    {

                        lstData.Add(data[dataIndex++]);
                        currentValidPackageDataLength++;
            
                    // A part closes when it is full or the input runs out. curValidPackageLength
                    // holds its byte count, which is smaller only for the last part.
                    if (lstData.Count == LConst.Max_UDPData || dataIndex == data.Length)
                        {
                            cutInfo.curValidPackageLength = currentValidPackageDataLength;
                            cutInfo.PackageCount = PackageCount;
                            cutInfo.PartIndex = cutDataIndex++;
                            cutInfo.Data = lstData.ToArray();
                            // Each part is stored as its own byte list, numbered by PartIndex from
                            // 0 in cutting order.
                            dataList.Add(new List<byte>(CMDSender.GetCutData(cutInfo)));

                            currentValidPackageDataLength = 0;
                            lstData.Clear();
                        }
                    }
                }
            }

            if (index >= dataList.Count) return;
            // The send and the Delay_Time pause run on a pool task, so the caller returns without
            // waiting. With no client set in cutInfo, nothing is sent.
            Task.Factory.StartNew(() =>
            {
                System.Diagnostics.Debug.WriteLine(BitConverter.ToString(dataList[index].ToArray()));
                cutInfo._Cilent?.sendByte(dataList[index].ToArray());
                //用延时更平衡
                Thread.Sleep(UpdateProgress.Delay_Time);
            });
        }
        /// <summary>
        /// Sends one cut part (smallindex) of MCU segment pk1024_Segindex. The app ID chooses the
        /// firmware slot, and IDs without a slot return without sending. Over UDP (Connect_Model
        /// 0), part 0 reads the segment, wraps it in a header, cuts it and sends it, while parts 1
        /// up to PackageCount-1 are sent from the stored cut. Over TCP only part 0 does anything,
        /// and the whole package goes out in one send.
        /// </summary>
        public void sendCMD_MCU_FirmwareUpdate(DeviceInfo devinfo, int pk1024_Segindex, int smallindex)
        {
            // The shared UDP client is pointed at this device before anything is sent.
            NetUdpClient.netUdpClient.mDevinfo = devinfo;
            byte[] arrayData;
            int FlagIndex = -1;
            switch (devinfo.AppID)
            {
                case CommConst.AVS_906_APPID:
                    FlagIndex = LConst.DRANOVEX_MCU;
                    break;
                case CommConst.AVS_64RPM_APPID:
                    FlagIndex = LConst.RPM_MCU;
                    break;
                case CommConst.AVS_64RFM_APPID:
                    FlagIndex = LConst.RFM_MCU;
                    break;
                case CommConst.AVS_906EX_APPID:
                    FlagIndex = LConst.DRANOVEX3606EX_MCU;
                    break;
                case CommConst.AVS_DIO24_APPID:
                case CommConst.DIO16_APPID:
                    FlagIndex = LConst.DS;
                    break;
                case CommConst.ULTIMO_CODEC_APPID:
                    FlagIndex = LConst.AH;
                    break;
                case CommConst.DSS_808_APPID:
                    FlagIndex = LConst.DS08;
                    break;
                case CommConst.AVS_100RVC_APPID:
                    FlagIndex = LConst.RVC;
                    break;
                case CommConst.ULTIMO_CODEC_T_APPID:
                    FlagIndex = LConst.DS02;
                    break;
                case CommConst.AVS_100BGM_APPID:
                    FlagIndex = LConst.BGM;
                    break;
                case CommConst.AVS_40B_APPID:
                    FlagIndex = LConst.AD40;
                    break;
                case CommConst.PX60_APPID:
                    FlagIndex = LConst.PXE;
                    break;
                case CommConst.RPM700_APPID:
                    FlagIndex = LConst.RPM700;
                    break;


                case CommConst.AVS_40D_APPID:
                    break;
                case CommConst.CUT_MIXER_APPID:
                    break;
                case CommConst.LRMixer_APPID:
                    break;
                case CommConst.E_MIXER_APPID:
                    break;
                case CommConst.LCDMixer_APPID:
                    break;
                case CommConst.UV22_APPID:
                    break;
                case CommConst.VRMixer_APPID:
                    break;
                default:
                    break;
            }

            if (FlagIndex == -1) return;
           
            // RPM700 segments use their own transfer length and their own header, which also
            // carries the segment index.
            int PackageLen = LConst.Firmware_TransLen;
            if(FlagIndex == LConst.RPM700)
            {
                PackageLen = LConst.Firmware_TransLenRPM700;
            }
            CMDSender.CutInfo cutInfo = new CMDSender.CutInfo
            {
                _Cilent = NetUdpClient.netUdpClient,
                _DeviceProvision = devinfo,
                TotalLength = PackageLen,
                PackageCount = LConst.gPKCount(PackageLen),
                CMD = CommConst.FW_oldframes,
                pk1024_index = pk1024_Segindex
            };

            if (MainWindow.Current_Dev.Connect_Model == 0)
            {
                if (smallindex == 0)
                {
                    arrayData = getArayData(FlagIndex, pk1024_Segindex);
                    byte[] sendallbyte;
                    Command command = new Command(PackageLen, CommConst.FW_oldframes);
                    command.APP_ID = cutInfo._DeviceProvision.AppID;
                    command.Device_ID = cutInfo._DeviceProvision.DeviceID;
                    if (FlagIndex == LConst.RPM700)
                        sendallbyte = command.getPackage_withDataArrayRPM700_HeaderMCU(arrayData, pk1024_Segindex);
                    else
                        sendallbyte = command.getPackage_withDataArray_HeaderMCU(arrayData);

                    SendCutData(sendallbyte, smallindex, cutInfo);
                }
                else
                {
                    // Part numbers at or past the count derived from PackageLen are dropped
                    // without sending.
                    if(smallindex > 0 && smallindex < cutInfo.PackageCount)
                    SendCutData(null, smallindex, cutInfo);
                }
            }
            else
            {
                if (smallindex == 0)
                {
                    arrayData = getArayData(FlagIndex,pk1024_Segindex);
                    byte[] sendallbyte;
                    Command command = new Command(PackageLen, CommConst.FW_oldframes);
                    command.APP_ID = cutInfo._DeviceProvision.AppID;
                    command.Device_ID = cutInfo._DeviceProvision.DeviceID;
                    if (FlagIndex == LConst.RPM700)
                        sendallbyte = command.getPackage_withDataArrayRPM700_HeaderMCU(arrayData, pk1024_Segindex);
                    else
                        sendallbyte = command.getPackage_withDataArray_HeaderMCU_WithIndex(arrayData, pk1024_Segindex);

                    TCP_Comm_Client.TCPCC.Send(sendallbyte);
                }
            }

        }

        /// <summary>
        /// Picture counterpart of the MCU send. Only RPM700_APPID is served, the segment comes from
        /// the selected picture (XData.gi.PicSelindex), and it always goes through UDP cutting,
        /// whatever the connection model.
        /// </summary>
        public void sendCMD_RPM700PIC_Update(DeviceInfo devinfo, int pk1024_Segindex, int smallindex)
        {
            if (devinfo.AppID != CommConst.RPM700_APPID) return;


            NetUdpClient.netUdpClient.mDevinfo = devinfo;
            byte[] arrayData;

            int PackageLen = LConst.Firmware_TransLenRPM700;

            CMDSender.CutInfo cutInfo = new CMDSender.CutInfo
            {
                _Cilent = NetUdpClient.netUdpClient,
                _DeviceProvision = devinfo,
                TotalLength = PackageLen,
                PackageCount = LConst.gPKCount(PackageLen),
                CMD = CommConst.FW_oldframes,
                pk1024_index = pk1024_Segindex
            };

            if (smallindex == 0)
            {

                arrayData = XData.gi.getArayDataOfR700RPM_Pic(XData.gi.PicSelindex, pk1024_Segindex);
                byte[] sendallbyte;
                Command command = new Command(PackageLen, CommConst.FW_oldframes);
                command.APP_ID = cutInfo._DeviceProvision.AppID;
                command.Device_ID = cutInfo._DeviceProvision.DeviceID;
                sendallbyte = command.getPackage_withDataArrayRPM700_HeaderMCU(arrayData, pk1024_Segindex);
                SendCutData(sendallbyte, smallindex, cutInfo);
            }
            else
            {
                if (smallindex > 0 && smallindex < cutInfo.PackageCount)
                    SendCutData(null, smallindex, cutInfo);
            }

        }

        /// <summary>
        /// Same pattern as the MCU send, for DSP images under the command word FW_DSP_BIN_DATA. App
        /// IDs without a DSP slot return, and over TCP only part 0 sends the whole package. The DSP
        /// header builder also receives cutInfo.
        /// </summary>
        public void sendCMD_DSP_FirmwareUpdate(DeviceInfo devinfo, int pk1024_Segindex, int smallindex)
        {
            NetUdpClient.netUdpClient.mDevinfo = devinfo;
            byte[] arrayData;
            int FlagIndex = -1;
            switch (devinfo.AppID)
            {
                case CommConst.AVS_906_APPID:
                    // Both 906 app IDs share the DRANOVEX_DSP image.
                    FlagIndex = LConst.DRANOVEX_DSP;
                    break;
                case CommConst.AVS_906EX_APPID:
                    FlagIndex = LConst.DRANOVEX_DSP;
                    break;
                case CommConst.AVS_DIO24_APPID:
                case CommConst.DIO16_APPID:
                    FlagIndex = LConst.DIO_DSP;
                    break;
                default:
                    break;
            }
            if (FlagIndex == -1) return;
            int PackageLen = LConst.Firmware_TransLen;
            CMDSender.CutInfo cutInfo = new CMDSender.CutInfo
            {
                _Cilent = NetUdpClient.netUdpClient,
                _DeviceProvision = devinfo,
                TotalLength = PackageLen,
                PackageCount = LConst.gPKCount(PackageLen),
                CMD = CommConst.FW_DSP_BIN_DATA,
                pk1024_index = pk1024_Segindex
            };

            if (MainWindow.Current_Dev.Connect_Model == 0)
            {
                if (smallindex == 0)
                {

                    arrayData = getArayData(FlagIndex, pk1024_Segindex);
                    byte[] sendallbyte;
                    Command command = new Command(PackageLen, CommConst.FW_DSP_BIN_DATA);
                    command.APP_ID = cutInfo._DeviceProvision.AppID;
                    command.Device_ID = cutInfo._DeviceProvision.DeviceID;
                    sendallbyte = command.getPackage_withDataArray_Header_DSP(cutInfo, arrayData);
                    SendCutData(sendallbyte, smallindex, cutInfo);
                }
                else
                {
                    if (smallindex > 0 && smallindex < cutInfo.PackageCount)
                        SendCutData(null, smallindex, cutInfo);
                }
            }
            else
            {
                if (smallindex == 0)
                {

                    arrayData = getArayData(FlagIndex, pk1024_Segindex);
                    byte[] sendallbyte;
                    Command command = new Command(PackageLen, CommConst.FW_DSP_BIN_DATA);
                    command.APP_ID = cutInfo._DeviceProvision.AppID;
                    command.Device_ID = cutInfo._DeviceProvision.DeviceID;
                    sendallbyte = command.getPackage_withDataArray_Header_DSP(cutInfo, arrayData);
                    IPProces.printAryByte("Send DSP Data byte:-- ", sendallbyte);
                    TCP_Comm_Client.TCPCC.Send(sendallbyte);
                }
            }
        }

        #region fireware and local handle For Update

        /// <summary>
        /// Read from Setting.ini in load_firmwareFile. When it is set, a checksum that differs from
        /// the saved one closes the window.
        /// </summary>
        public bool IsChecked_Fileware = false;
        /// <summary>
        /// Result of the most recent checksum comparison only, overwritten by each file load.
        /// </summary>
        public bool IsFilewareTrue = true;
        /// <summary>
        /// XOR checksum per firmware slot: New comes from the file just read, Old from Setting.ini.
        /// </summary>
        public byte[] m_checkSumNew = new byte[LConst.MaxFileWareNo];
        public byte[] m_checkSumOld = new byte[LConst.MaxFileWareNo];
        /// <summary>
        /// Length and bytes of the last file read. readFileFromLocal writes them and the checksum
        /// in load_firmwareFile reads them, so two loads must not run at the same time.
        /// </summary>
        int fileLen = 0;
        byte[] fileData = new byte[15];
        /// <summary>
        /// Segment count per slot, computed from the file length when the file is loaded. It is
        /// sent in ready commands and also sets bar maxima and the TCP reconnect bound.
        /// </summary>
        int[] totalSegNum_1024 = new int[LConst.MaxFileWareNum];
        /// <summary>
        /// Set by updateMCUBtn_Click so that the next FW_end_MCU ends the update after the MCU
        /// image; that handler clears it again.
        /// </summary>
        bool IS_ONLY_UPDATA_MCU = false;

        /// <summary>
        /// Loads every image the app ID needs into its slot and logs the outcome of each. App IDs
        /// with empty cases load nothing and log nothing.
        /// </summary>
        public void loadFirmwares()
        {
            switch (Info.AppID)
            {
                case CommConst.AVS_906_APPID:
                    if (load_firmwareFile(LConst.DRANOVEX_MCU)) addLog("Load AVS 900 MCU lib file successfully."); else addLog("Load AVS 900 MCU lib file failed.");
                    if (load_firmwareFile(LConst.DRANOVEX_DSP)) addLog("Load AVS 900 DSP lib file successfully."); else addLog("Load AVS 900 DSP lib file failed.");
                    break;
                case CommConst.AVS_64RPM_APPID:
                    if (load_firmwareFile(LConst.RPM_MCU)) addLog("Load AVS 64 RPM MCU lib file successfully."); else addLog("Load AVS 64 RPM MCU lib file failed.");
                    break;
                case CommConst.AVS_64RFM_APPID:
                    if (load_firmwareFile(LConst.RFM_MCU)) addLog("Load AVS 64 RFM MCU lib file successfully."); else addLog("Load AVS 64 RFM MCU lib file failed.");
                    break;
                case CommConst.AVS_906EX_APPID:
                    {
                        // Two files are read here. First the DRANOVEX3606EX_MCU slot is loaded
                        // through load_firmwareFile with its checksum check. Only if that works is
                        // the file named by LConst.getEX_MCU_NameByID read directly into slot 4,
                        // with no checksum. The success line is logged before that second read.
                        string mfile = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\" + LConst.getEX_MCU_NameByID();
                        bool isok = false;
                        if (load_firmwareFile(LConst.DRANOVEX3606EX_MCU))
                        {
                            if (File.Exists(mfile))
                            {
                                System.Diagnostics.Debug.WriteLine("file " + mfile + " is exist ");
                                addLog("Load AVS 900EX" + Info.DeviceID.ToString("X2") + " MCU lib file successfully.");

                                try
                                {
                                    isok = readFileFromLocal(4, mfile);
                                }
                                catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.ToString()); }
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine("file " + mfile + " is not exist ");
                            }
                        }
                        if (load_firmwareFile(LConst.DRANOVEX_DSP)) addLog("Load AVS 900 EX DSP lib file successfully."); else addLog("Load AVS 900 EX DSP lib file failed.");

                    }
                    break;
                case CommConst.AVS_DIO24_APPID:
                case CommConst.DIO16_APPID:
                    {
                        if (load_firmwareFile(LConst.DS)) addLog("Load MCU lib file successfully."); else addLog("Load MCU lib file failed.");
                        // The DSP image is skipped when the owner's Update_Ver equals
                        // Only_Mcu_Ver.
                        if (MW.Update_Ver != MW.Only_Mcu_Ver)
                        {
                            if (load_firmwareFile(LConst.DIO_DSP)) addLog("Load DSP lib file successfully."); else addLog("Load DSP lib file failed.");
                        }
                    }
                    break;
                case CommConst.ULTIMO_CODEC_APPID:
                    {
                        if (load_firmwareFile(LConst.AH)) addLog("Load UltimoCodec lib file successfully."); else addLog("Load UltimoCodec lib file failed.");
                    }
                    break;
                case CommConst.DSS_808_APPID:
                    {
                        if (load_firmwareFile(LConst.DS08)) addLog("Load DSS 808 MCU lib file successfully."); else addLog("Load DSS 808 MCU lib file failed.");
                    }
                    break;
                case CommConst.AVS_100RVC_APPID:
                    {
                        if (load_firmwareFile(LConst.RVC)) addLog("Load AVS 100 RVC MCU lib file successfully."); else addLog("Load AVS 100 RVC lib file failed.");
                    }
                    break;
                case CommConst.ULTIMO_CODEC_T_APPID:
                    {
                        if (load_firmwareFile(LConst.DS02)) addLog("Load UltimoCodec MCU lib file successfully."); else addLog("Load UltimoCodec MCU lib file failed.");
                    }
                    break;
                case CommConst.AVS_100BGM_APPID:
                    {
                        if (load_firmwareFile(LConst.BGM)) addLog("Load BGM MCU lib file successfully."); else addLog("Load BGM MCU lib file failed.");
                    }
                    break;
                case CommConst.AVS_40B_APPID:
                    {
                        if (load_firmwareFile(LConst.AD40)) addLog("Load AVS 40D MCU lib file successfully."); else addLog("Load AVS 40D MCU lib file failed.");
                    }
                    break;
                case CommConst.RPM700_APPID:
                    {
                        load_firmwareFile(LConst.RPM700);

                        if (load_firmwareFile(LConst.RPM700)) addLog("Load RPM900 MCU lib file successfully."); else addLog("Load RPM900 MCU lib file failed.");
                    }
                    break;
                case CommConst.AVS_40D_APPID:
                    break;
                case CommConst.CUT_MIXER_APPID:
                    break;
                case CommConst.LRMixer_APPID:
                    break;
                case CommConst.E_MIXER_APPID:
                    break;
                case CommConst.LCDMixer_APPID:
                    break;
                case CommConst.UV22_APPID:
                    break;
                case CommConst.VRMixer_APPID:
                    break;
                case CommConst.PX60_APPID:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the path for slot flag, reads it with readFileFromLocal, and returns whether that
        /// read succeeded; a missing file returns false. It also compares the file's XOR checksum
        /// with the one saved in Setting.ini and saves the new value. When checking is switched on,
        /// a mismatch shows a message and closes the window.
        /// </summary>
        public bool load_firmwareFile(int flag)
        {
            string filepath = "";
            // For the DS slot the subfolder follows the owner's Update_Ver, V1 or V2. Any other
            // value leaves the path empty, File.Exists fails, and false is returned.
            if (flag == LConst.DS)//different firmware MCU is diffrent
            {
                if (MW.Update_Ver == 1)
                {
                    filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\V1\" + LConst.FIRMWARE_Files[flag];
                }
                else if (MW.Update_Ver == 2)
                {
                    filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\V2\" + LConst.FIRMWARE_Files[flag];
                }
            }
            else if (flag == LConst.DIO_DSP)
            {
                // The DIO DSP image always comes from the V2 subfolder.
                filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\V2\" + LConst.FIRMWARE_Files[flag];
            }
            else if (flag == LConst.DS02 || flag == LConst.AH)  //UC-12、UC-24s-t
            {
                if (MW.Update_Ver == 1)
                {
                    filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\V1\" + LConst.FIRMWARE_Files[flag];
                }
                else if (MW.Update_Ver == 2)
                {
                    filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\V2\" + LConst.FIRMWARE_Files[flag];
                }
            }

            else
            {
                // All other slots read directly from the lib folder next to the executable.
                filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"lib\" + LConst.FIRMWARE_Files[flag];
            }


            bool isok = false;
            if (File.Exists(filepath))
            {
                System.Diagnostics.Debug.WriteLine("file " + filepath + " is exist ");
                try
                {
                    isok = readFileFromLocal(flag, filepath);
                }
                catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.ToString()); }
                // The INI sits in the application folder. It is read only if it exists, but the
                // writes below go ahead either way.
                string ini = AppDomain.CurrentDomain.BaseDirectory + "\\Setting.ini";
                IOOperationINI iniop = new IOOperationINI(ini);
                if (iniop.ExistINIFile())
                {
                    for (int i = 0; i < LConst.MaxFileWareNo; i++)
                    {
                        // Saved checksums are hex bytes under section Codis, one per slot. A
                        // missing key reads as 0; a non-hex value throws here, outside the try
                        // above.
                        string Saved_Checksum = iniop.IniReadValue(LConst.INI_CHECKED_Section, LConst.KEY_CODISM[i]);
                        if (Saved_Checksum != "")
                            m_checkSumOld[i] = Convert.ToByte(Saved_Checksum, 16);
                      
                    }

                    // The flag is stored as an integer: 0 reads as false and any other integer as
                    // true.
                    IsChecked_Fileware = Convert.ToBoolean(Convert.ToInt32(iniop.IniReadValue(LConst.INI_CHECKED_Section, LConst.INI_KEY_ISCHECKED)));
                }
                byte checksum = 0;

                // XOR checksum over the fileLen bytes just read into fileData: 0x12 ^ 0x34 = 0x26. It
                // relies on readFileFromLocal having set fileLen and fileData for this file. For the
                // DIO16 DSP image it covers the bit-reversed bytes.
                for (int i = 0; i < fileLen; i++)
                {
                    checksum ^= fileData[i];
                }

                m_checkSumNew[flag] = checksum;
                System.Diagnostics.Debug.WriteLine(checksum);
                IsFilewareTrue = m_checkSumOld[flag] == m_checkSumNew[flag];
                // The new checksum is saved when it matches, and also when it differs while
                // checking is off, so with checking off the last file loaded becomes the saved
                // reference. Values are written as lowercase hex without padding: 0x0A is written
                // as a, and Convert.ToByte reads it back as 10.
                if (IsFilewareTrue)
                    WritePrivateProfileString(LConst.INI_CHECKED_Section, LConst.KEY_CODISM[flag], Convert.ToString(m_checkSumNew[flag], 16), ini);
                else
                {
                    if (!IsChecked_Fileware)
                        WritePrivateProfileString(LConst.INI_CHECKED_Section, LConst.KEY_CODISM[flag], Convert.ToString(m_checkSumNew[flag], 16), ini);
                }
                if (IsChecked_Fileware)
                {
                    if (IsFilewareTrue)
                    {
                        System.Diagnostics.Debug.WriteLine("truly file");
                    }
                    else
                    {
                        // The close is queued on the dispatcher, so loading carries on and the
                        // method returns isok before the message appears.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                        {
                            MessageBox.Show("The Firmware file is invalid!");
                            Close();
                        });
                    }
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("file " + filepath + " is not exist ");
            }
            return isok;
        }

        /// <summary>
        /// Allocates slot flag as whole segments of Firmware_Max_len bytes, using the segment count
        /// from calcDataSegments_fromFileLen, and fills it with 0xFF. Any part of the last segment
        /// past the end of the file therefore stays 0xFF after the file bytes are copied in.
        /// </summary>
        public void initFirmwareData(int flag, int len)
        {
            byte imod = 0xFF;
            int alllen = IOBinaryOperation.calcDataSegments_fromFileLen(len) * LConst.Firmware_Max_len;
            m_fileWare[flag] = new byte[alllen];
            ArrayList.Repeat(imod, alllen).CopyTo(m_fileWare[flag], 0);
        }
        /// <summary>
        /// not thread
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool readFileFromLocal(int flag, string filepath)
        {
            bool ret = false;
        
            // fileLen and fileData are fields, and load_firmwareFile reads them afterwards for the
            // checksum. A zero-length file leaves them, and totalSegNum_1024, as the previous load
            // set them.
            fileLen = (int)IOBinaryOperation.fileLength(filepath);

            if (fileLen > 0)
            {
                System.Diagnostics.Debug.WriteLine("readFile from local flag {0}  file length {1}  pack count : {2}", flag, fileLen, LConst.gPKCount(fileLen));
                totalSegNum_1024[flag] = IOBinaryOperation.calcDataSegments_fromFileLen(fileLen);



                initFirmwareData(flag, fileLen);
                fileData = new byte[fileLen];
                Array.Clear(fileData, 0, fileLen);
                if (File.Exists(filepath))
                {
                    // The array from readBinaryFile replaces the zeroed one, and fileLen bytes of
                    // it are later copied into the slot.
                    fileData = IOBinaryOperation.readBinaryFile(filepath, fileLen);


                    // For the DIO16 DSP image each byte is bit-reversed before it is stored, so
                    // the slot holds the reversed bytes.
                    if (flag == LConst.DIO_DSP && Info.AppID == CommConst.DIO16_APPID)
                    {
                       List<byte> l = new List<byte>();
                        for (int i = 0; i < fileData.Length; i++)
                        {
                            l.Add(Change_B(fileData[i]));
                        }

                            fileData = l.ToArray(); 
                    }

                    Array.Copy(fileData, m_fileWare[flag], fileLen);
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Reverses the bit order of one byte: bit i moves to bit 7-i, so 0x01 becomes 0x80 and
        /// 0xC0 becomes 0x03.
        /// </summary>
        public byte Change_B(byte value)
        {
            byte reversed = 0;
            for (int i = 0; i < 8; i++)
            {
                byte bit;
                //就是把各个位移动到对应位置
                bit = (byte)((value & (1 << i)) >> i);
                //上面的&作用是取数据对应位上的数值很简单，就是把数据和对应的数值相&
                //数值在目标数据上方就可以取到，>>是转换成0/1数值即可
                reversed |= (byte)(bit << (7 - i));
                //<<是把取到的数值赋值到对应的目标数值上
                //简单的理解就是前面用两步把需要的数值转换成0/1，后一步是转换到目标位置
            }
            return reversed;

        }
        /// <summary>
        /// Firmware images by slot, padded to whole segments; getArayData reads one segment at a
        /// time from here.
        /// </summary>
        public byte[][] m_fileWare;

        /// <summary>
        /// Stops both ready loops so they don't keep sending after the window is closed.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            mcuReadyLoopTimer.Stop();
            DSPReadyLoopTimer.Stop();
        }

        #endregion fireware and local handle For Update

        #region update control

        /// <summary>
        /// Returns every transfer to its first segment before a start: both segment indexes, the
        /// picture segment index, the bar and the three watchers. Both start buttons and
        /// beginUpdateDSP call it first.
        /// </summary>
        public void reset_forUpdateBegin()
        {
            //dio16 两次升级之间 lbprecent有时候不会变化 强制赋值
            this.lbprecent.Text = string.Empty;
            segindex_1024Dsp = segindex_1024Mcu = 0;
            progressBar.Value = 0;
            this.m_dranovexZoneLoaderWather.resetUDPWatcher();
            this.d_dranovexZoneLoaderWather.resetUDPWatcher();
            this.m_rpm700PICUpdateWatcher.resetUDPWatcher();
            XData.gi.picSeg_1024Pkindex = 0;
        }

        /// <summary>
        /// fun:updata dsp  by user 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateDSPBtn_Click(object sender, RoutedEventArgs e)
        {
            // AppID 37 or 38 takes the slot 1 image, as after an MCU update; the others slot 14.
            CMDSender.Current_Update_Type = 2;
            beginUpdateDSP(Info.AppID == CommConst.AVS_906_APPID || Info.AppID == CommConst.AVS_906EX_APPID ? 0 : 1);
        }

        /// <summary>
        /// Each click flips isDebug and shows the new value on isDebugBtn.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            isDebug = !isDebug;
            isDebugBtn.IsChecked = isDebug;
        }

        /// <summary>
        /// Lights conLed0 lime. The DSP ready reply later turns it gray again and lights conLed1
        /// instead.
        /// </summary>
        private void UpdateIndexLed()
        {
            var indexLed = base.FindName("conLed" + 0) as Border;
            indexLed.Background = Brushes.Lime;
        }

        /// <summary>
        /// The clicked button's TabIndex becomes the RPM700 mode: 1 sends the selected picture and
        /// 0 sends the firmware. Mode 1 shows the picture buttons and hides the firmware bottom
        /// grid.
        /// </summary>
        private void RadioButton_Click_1(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = sender as RadioButton;
            RPM700UpdateTypeindex = rbtn.TabIndex;
            this.setAllPicBtnStatus(rbtn.TabIndex == 1);
            this.firmBottomGrid.Visibility = rbtn.TabIndex == 1 ? Visibility.Hidden : Visibility.Visible;
        }

        public int RPM700UpdateTypeindex = 0;

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A picture button's TabIndex becomes the picture index that sendCMD_RPM700PIC_Update
        /// reads its segments from.
        /// </summary>
        private void rbPic_0_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = sender as RadioButton;
            XData.gi.PicSelindex = rbtn.TabIndex;
        }

        /// <summary>
        /// Same start sequence as updateBtn_Click, but with no confirmation and with
        /// IS_ONLY_UPDATA_MCU set, so FW_end_MCU finishes after the MCU image instead of going on
        /// to the DSP image. Unlike updateBtn_Click, it leaves DSPReadyLoopTimer running if it was
        /// already running.
        /// </summary>
        private void updateMCUBtn_Click(object sender, RoutedEventArgs e)
        {
            CMDSender.Current_Update_Type = 1;
            IS_ONLY_UPDATA_MCU = true;
            reset_forUpdateBegin();
            setRPM700UpdateStatus(false);
            logbox.Clear();
            mCounter = 0;
            if (mcuReadyLoopTimer.IsEnabled)
            {
                mcuReadyLoopTimer.Stop();
            }
            this.stopLoopSend();

            #region dio16 针对升级给dio 发特定命令  给dio进入workmode 
            CMDSender.sendCMD_MCU_GotoReset(NetUdpClient.netUdpClient, Info);
            if (Info.AppID == CommConst.AVS_DIO24_APPID || Info.AppID == CommConst.DIO16_APPID)
            {
                Thread.Sleep(1000);
                CMDSender.sendCMD_MCU_GotoReset(NetUdpClient.netUdpClient, Info);
                Thread.Sleep(1000);
                CMDSender.sendCMD_MCU_GotoReset(NetUdpClient.netUdpClient, Info);
            }
            #endregion dio16 针对升级给dio 发特定命令
            string logmsg = "";
            switch (Info.AppID)
            {
                case CommConst.AVS_906_APPID:
                    logmsg = "Begin to update AVS-906";
                    UpdateIndexLed();
                    break;
                case CommConst.AVS_906EX_APPID:
                    logmsg = "Begin to update AVS-906 EX";
                    UpdateIndexLed();
                    break;
                case CommConst.AVS_64RPM_APPID:
                    logmsg = "Begin to update AVS-64RPM";
                    UpdateIndexLed();
                    break;
                case CommConst.AVS_64RFM_APPID:
                    logmsg = "Begin to update AVS-64RFM";
                    UpdateIndexLed();
                    break;
                case CommConst.AVS_DIO24_APPID:
                case CommConst.DIO16_APPID:
                    logmsg = "Begin to update";
                    UpdateIndexLed();
                    break;
                case CommConst.ULTIMO_CODEC_APPID:
                    logmsg = "Begin to update UltimoCodec";
                    UpdateIndexLed();
                    break;
                case CommConst.DSS_808_APPID:
                    logmsg = "Begin to update DSS 808";
                    UpdateIndexLed();
                    break;
                case CommConst.AVS_100RVC_APPID:
                    logmsg = "Begin to update RVC";
                    UpdateIndexLed();
                    break;

                case CommConst.ULTIMO_CODEC_T_APPID:
                    logmsg = "Begin to update UltimoCodec";
                    UpdateIndexLed();
                    break;
                case CommConst.AVS_40B_APPID:
                    logmsg = "Begin to update AVS 40D";
                    UpdateIndexLed();
                    break;

                case CommConst.PX60_APPID:
                    logmsg = "Begin to update PX-60";
                    UpdateIndexLed();
                    break;
                case CommConst.RPM700_APPID:
                    logmsg = "Begin to update RPM900";
                    if (RPM700UpdateTypeindex == 1)
                    {
                        this.clearAllPicStatus();
                        this.updatePicStatus(XData.gi.PicSelindex, UpdateStatus.UP_Sucess);
                        progressBar.Maximum = XData.gi.pk1024TotalNum;
                    }
                    else
                    {
                        UpdateIndexLed();
                    }
                    break;

                case CommConst.AVS_40D_APPID:
                    break;
                case CommConst.AVS_100BGM_APPID:
                    break;
                case CommConst.CUT_MIXER_APPID:
                    break;
                case CommConst.LRMixer_APPID:
                    break;
                case CommConst.E_MIXER_APPID:
                    break;
                case CommConst.LCDMixer_APPID:
                    break;
                case CommConst.UV22_APPID:
                    break;
                case CommConst.VRMixer_APPID:
                    break;
            }

            if (!string.IsNullOrEmpty(logmsg)) addLog(logmsg);
            Thread.Sleep(500);
            mcuReadyLoopTimer.Start();
            updateBtn.IsEnabled = false;
            updateDSPBtn.IsEnabled = false;
        }
        #endregion update control

        #region  update Firware Call Back

        /// <summary>
        /// The device has accepted the ready command. The bar restarts at 0, with the segment count
        /// as its maximum (pk1024TotalNum in picture mode), and the segment index returns to 0.
        /// Bytes 5 and 6 are the app ID's high and low byte: 0x01 and 0x02 give 258.
        /// </summary>
        private void iread_Device_MCUReadyProgram(byte[] data)
        {
            int appID = data[5] * 256 + data[6];

            progressBar.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
             {
                 progressBar.Maximum = totalSegNum_1024[LConst.getEX_MCU_FlagByAppID(appID)];
                 progressBar.Value = 0;
                 if (appID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 1)
                 {
                     progressBar.Maximum = XData.gi.pk1024TotalNum;
                 }
             });

            segindex_1024Mcu = 0;
            if (appID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 1)
            {
                XData.gi.picSeg_1024Pkindex = 0;
            }
        }
        /// <summary>
        /// The maximum is the last DSP segment index of the app in bytes 5–6; any other app leaves
        /// it at 0.
        /// </summary>
        private void iread_Device_DSPReadyProgram(byte[] data)
        {
            int curAppID = data[5] * 256 + data[6];
            int indexMax = 0;
            if (curAppID == CommConst.AVS_906_APPID || curAppID == CommConst.AVS_906EX_APPID) indexMax = totalSegNum_1024[LConst.DRANOVEX_DSP] - 1;
            if (curAppID == CommConst.AVS_DIO24_APPID|| curAppID == CommConst.DIO16_APPID) indexMax = totalSegNum_1024[LConst.DIO_DSP] - 1;
            progressBar.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                conLed0.Background = Brushes.Gray;
                conLed1.Background = Brushes.Lime;
                progressBar.Maximum = indexMax;
                progressBar.Value = 0;
            });
            segindex_1024Dsp = 0;

        }
        /// <summary>
        /// Handles a segment request. Bytes 11 and 12 give the index as data[11]*100 + data[12], so
        /// 1 and 5 mean segment 105, and bytes 7 and 8 give the device ID. It updates the bar, logs
        /// once at segment 0, stores the index and sends part 0 of that segment, as a picture or
        /// MCU segment depending on the mode.
        /// </summary>
        private void iread_Device_DoMCU_Program(byte[] data)
        {
            int curAppID = data[5] * 256 + data[6];
            int devID = data[7] * 256 + data[8];
            int PackageIndex = data[11] * 100 + data[12];
            // RPM700 firmware mode shows index - 1 against the maximum the ready loop set. Every
            // other case goes through setUpdateProcess_MCU, which also resets the maximum.
            if (curAppID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 0)
                this.setUpdateProcess(PackageIndex - 1);
            else
                this.setUpdateProcess_MCU(PackageIndex, curAppID);
            switch (curAppID)
            {
                case CommConst.AVS_906_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 900 MCU firmware,wait...");
                        }
                    }
                    break;
                case CommConst.AVS_906EX_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 900 EX MCU firmware,wait...");
                        }
                    }
                    break;
                case CommConst.AVS_64RFM_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 64RFM firmware,wait...");
                        }
                    }
                    break;
                case CommConst.AVS_64RPM_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 64RPM firmware,wait...");
                        }
                    }
                    break;

                case CommConst.AVS_DIO24_APPID:
                case CommConst.DIO16_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating device firmware,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.ULTIMO_CODEC_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating UltimoCodec,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.DSS_808_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating DSS 808 firmware,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.ULTIMO_CODEC_T_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating UltimoCodec,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.AVS_100RVC_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 100 RVC firmware,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.AVS_100BGM_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 100 BGM firmware,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.AVS_40B_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 40D firmware,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.PX60_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating PX-60 firmware,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.RPM700_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            if (RPM700UpdateTypeindex == 0)
                                addLog("Now updating RPM900 firmware,wait...");
                            else
                                addLog("Now updating RPM900 picture,wait...");
                            addLog("");
                        }
                    }
                    break;
                case CommConst.AVS_40D_APPID:
                    break;
                case CommConst.CUT_MIXER_APPID:
                    break;
                case CommConst.LRMixer_APPID:
                    break;
                case CommConst.E_MIXER_APPID:
                    break;
                case CommConst.LCDMixer_APPID:
                    break;
                case CommConst.UV22_APPID:
                    break;
                case CommConst.VRMixer_APPID:
                    break;
            }
            if (curAppID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 1)
            {
                XData.gi.picSeg_1024Pkindex = PackageIndex;
                System.Diagnostics.Debug.WriteLine("i read rpm900 picture  firmwareupdate .....segindex1024  {0}   index {1}", XData.gi.picSeg_1024Pkindex, 0);
                sendCMD_RPM700PIC_Update(new DeviceInfo(curAppID, devID), XData.gi.picSeg_1024Pkindex, 0);
            }
            else
            {
                segindex_1024Mcu = PackageIndex;
                System.Diagnostics.Debug.WriteLine("i read mcu  firmwareupdate .....segindex1024  {0}   index {1}", segindex_1024Mcu, 0);
                sendCMD_MCU_FirmwareUpdate(new DeviceInfo(curAppID, devID), segindex_1024Mcu, 0);
            }


        }
        /// <summary>
        /// Same request handling for the DSP image: it stores the index, updates the bar, logs at
        /// segment 0 and then sends part 0.
        /// </summary>
        private void iread_Device_DodDSP_Program(byte[] data)
        {
            int curAppID = data[5] * 256 + data[6];
            int devID = data[7] * 256 + data[8];
            int PackageIndex = data[11] * 100 + data[12];
            segindex_1024Dsp = PackageIndex;
            setUpdateProcess_DSP(PackageIndex, curAppID);
            switch (curAppID)
            {
                case CommConst.AVS_906_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 900 DSP firmware,wait...");
                        }
                    }
                    break;
                case CommConst.AVS_906EX_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating AVS 900 EX DSP firmware,wait...");
                        }
                    }
                    break;
                case CommConst.AVS_DIO24_APPID:
                case CommConst.DIO16_APPID:
                    {
                        if (PackageIndex == 0)
                        {
                            addLog("Now updating DSP firmware,wait...");
                        }
                    }
                    break;
            }
            System.Diagnostics.Debug.WriteLine("i read dsp  firmwareupdate .....segindex1024  {0}   index {1}", PackageIndex, 0);
            sendCMD_DSP_FirmwareUpdate(new DeviceInfo(curAppID, devID), segindex_1024Dsp, 0);
        }
        /// <summary>
        /// The UI updates are queued on the dispatcher, while the countdown starts immediately.
        /// isContinue is true when IsOnlyMCU is false, in which case a DSP update follows.
        /// </summary>
        private void updateMCUFinished()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                this.lbprecent.Text = "MCU firmware updated successfully....";
                addLog("MCU firmware updated successfully....");
                this.progressBar.Value = progressBar.Maximum;
                NetUdpClient.netUdpClient.resendMCUTimer.Stop();
                conLed0.Background = Brushes.Gray;
                conLed1.Background = Brushes.Gray;
            });
            DeviceRestartFinished(!IsOnlyMCU);
        }
        /// <summary>
        /// fun:show countdown on the screen
        /// </summary>
        public void countDownTime(bool isContinue = true)
        {
            // This 500 ms pause runs on the caller's thread before the countdown task starts.
            Thread.Sleep(500);
            // The countdown task posts its UI work through Extensions.Invoke. With isContinue
            // false it shows the success message first and enables updateBtn at the end. With
            // isContinue true it starts the DSP image for the 906 and DIO app IDs.
            Task.Factory.StartNew(() =>
             {

                 Extensions.Invoke(this, () =>
                  {
                      updateBtn.IsEnabled = false;
                      updateDSPBtn.IsEnabled = false;
                      addLog("Now,you should wait for the remote device to reboot,about 35 seconds");
                      if (!isContinue)
                      {
                          MessageBox.Show("Device firmware updated successfully.Please wait untill device restart.");
                      }
                  });
                 // counter is decremented inside the posted delegate, so the loop ends only as
                 // those delegates run. The 36 lines from 35 down to 0, at 1.6 s spacing, take
                 // about 58 s.
                 int counter = 35;

                 while (counter >= 0)
                 {
                     Extensions.Invoke(this, () =>
                     {
                         addLog(string.Format("Remaning second time ... {0} ", counter--));
                     });
                     Thread.Sleep(1600);
                 }
                 Extensions.Invoke(this, () =>
                 {
                     if (isContinue)
                     {
                         if (Info.AppID == CommConst.AVS_906_APPID || Info.AppID == CommConst.AVS_906EX_APPID)
                         {
                             beginUpdateDSP(0);
                             // Current_Update_Type switches to 2 only after the DSP ready command
                             // has been sent.
                             CMDSender.Current_Update_Type = 2;
                         }
                         if (Info.AppID == CommConst.AVS_DIO24_APPID || Info.AppID == CommConst.DIO16_APPID)
                         {
                             beginUpdateDSP(1);
                             CMDSender.Current_Update_Type = 2;
                         }

                     }
                     if (!isContinue) updateBtn.IsEnabled = true;
                 });


             });


        }
        /// <summary>
        /// Ends the update after the DSP image. The countdown runs with isContinue false, showing
        /// the success message and enabling updateBtn again at the end.
        /// </summary>
        private void updateDSPFinished()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                this.stopLoopSend();
                NetUdpClient.netUdpClient.resendMCUTimer.Stop();
                this.lbprecent.Text = "DSP firmware updated successfully....";
                addLog("DSP firmware updated successfully....");
                this.progressBar.Value = progressBar.Maximum;
                conLed0.Background = Brushes.Gray;
                conLed1.Background = Brushes.Gray;
            });
            DeviceRestartFinished(false);

        }
        /// <summary>
        /// Enables the picture grid again and marks the sent picture green, then ends with the
        /// final countdown in the same way as the DSP finish.
        /// </summary>
        private void updateRPM700_PictureFinished()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                this.stopLoopSend();
                NetUdpClient.netUdpClient.resendMCUTimer.Stop();
                this.lbprecent.Text = "RPM900 Picture firmware updated successfully....";
                addLog("RPM900 Picture firmware updated successfully....");
                this.setRPM700UpdateStatus(true);
                updatePicStatus(XData.gi.PicSelindex, UpdateStatus.UP_Sucess);
            });
            DeviceRestartFinished(false);

        }
        private void DeviceRestartFinished(bool isContinue = true)
        {

            countDownTime(isContinue);
        }

        #endregion update Firware Call Back

        #region update control

        /// <summary>
        /// Starts the DSP image. Dsp_Num 0 sends one ready command with the DRANOVEX_DSP segment
        /// count. Dsp_Num 1 sends it with the DIO_DSP count and keeps retrying through
        /// DSPReadyLoopTimer. Any other value sends nothing. The callers set Current_Update_Type to
        /// 2.
        /// </summary>
        private void beginUpdateDSP(int Dsp_Num = 0)
        {
            logbox.Clear();
            addLog("Begin to update DSP firmware now...");
            this.reset_forUpdateBegin();
            updateBtn.IsEnabled = false;
            updateDSPBtn.IsEnabled = false;

            if (Dsp_Num == 0)
            {
                CMDSender.sendCMD_DSP_EnterReady(NetUdpClient.netUdpClient, Info, totalSegNum_1024[LConst.DRANOVEX_DSP]);
            }
            else if (Dsp_Num == 1)
            {

                CMDSender.sendCMD_DSP_EnterReady(NetUdpClient.netUdpClient, Info, totalSegNum_1024[LConst.DIO_DSP]);
                DCounter = 0;
                DSPReadyLoopTimer.Start();
            }
            UpdateIndexLed();
        }

        #region   protetor
        /// <summary>
        /// action when progress notify recive data bytes
        /// </summary>
        /// <param name="data"></param>
        public void receiveData(byte[] data)
        {
            // Frames carry the app ID in bytes 5-6 and the command word in bytes 9-10, both high
            // byte first, so 0x12 then 0x34 gives 0x1234. The frame must be long enough for the
            // bytes each case reads, up to byte 19.
            int cmd = data[9] * 256 + data[10];
            int curAppID = data[5] * 256 + data[6];

            switch (cmd)
            {
                // Both the MCU and the DSP ready-level replies reset the MCU side of the bar and
                // the segment index.
                case CommConst.FW_readylevel:
                case CommConst.FW_DSP_readylevel:
                    {
                        iread_Device_MCUReadyProgram(data);
                    }
                    break;
                // The first segment request ends the MCU ready loop. Every request also stops the
                // client's MCU resend timer before the segment is sent.
                case CommConst.FW_oldframes:
                    {
                        if (mcuReadyLoopTimer.IsEnabled)
                            mcuReadyLoopTimer.Stop();
                        NetUdpClient.netUdpClient.resendMCUTimer.Stop();
                        iread_Device_DoMCU_Program(data);

                    }
                    break;
                case CommConst.FW_end_MCU:
                    {
                        // 两次升级 完毕 要改变 IsOnlyMCU 的值
                        switch (curAppID)
                        {
                            case CommConst.AVS_906_APPID:
                            case CommConst.AVS_906EX_APPID:
                            case CommConst.AVS_DIO24_APPID:
                            case CommConst.DIO16_APPID:
                                IsOnlyMCU = false;
                                break;
                        }
                        // The only-MCU setting overrides the app ID: it forces the final countdown
                        // and clears the one-time flag.
                        if (IS_ONLY_UPDATA_MCU || MW.Update_Ver == MW.Only_Mcu_Ver)
                        {
                            IS_ONLY_UPDATA_MCU = false;
                            IsOnlyMCU = true;
                        }

                        if (curAppID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 1)
                        {
                            this.updateRPM700_PictureFinished();
                        }
                        else
                        {
                            this.updateMCUFinished();
                        }

                    }
                    break;
                // The DSP ready reply ends the DSP retry loop and resets the bar for the DSP
                // image.
                case CommConst.FW_DSP_BIN_READERY:
                    {
                        if (DSPReadyLoopTimer.IsEnabled)
                            DSPReadyLoopTimer.Stop();
                        iread_Device_DSPReadyProgram(data);
                    }
                    break;
                case CommConst.FW_DSP_BIN_DATA:
                    {
                        if (DSPReadyLoopTimer.IsEnabled)
                            DSPReadyLoopTimer.Stop();
                        int PackageIndex = data[11] * 100 + data[12];

                        // Over TCP (Connect_Model 1) the reconnect cycle is paused while a data
                        // request is handled. Its attempt count is reset below unless this was the
                        // last segment, index totalSegNum_1024[LConst.DIO_DSP] - 1.
                        if (Info.Connect_Model == 1)
                        {
                            this.Reconnect_Timer.Stop();
                        }
                        NetUdpClient.netUdpClient.resendMCUTimer.Stop();
                        iread_Device_DodDSP_Program(data);

                        //升级DIO16时 中途TCP断开问题修改
                        if (Info.Connect_Model == 1 && PackageIndex < totalSegNum_1024[LConst.DIO_DSP] - 1)
                        {
                            this.Start_Reconnect_Timer();
                        }
                    }
                    break;
                case CommConst.FW_end_DSP:
                    {
                        updateDSPFinished();
                    }
                    break;
                case CommConst.PC_ANWSER_NOTE:
                    {
                    }
                    break;
                // The device reports a failed segment. The segment index in bytes 18-19 is adopted
                // within DetalDifValue, part 0 of that segment is cut and sent again, and the
                // matching watcher is flagged in error and run. Current_Update_Type and the RPM700
                // mode decide which image the segment belongs to; the IDs come from Info, not from
                // the frame.
                case CommConst.ERROR_FLAG_BLOCK:
                    {
                        IPProces.printAryByte("receive mutipackage fault ---- ", data);
                        int index = 12;
                        int PackageIndex = data[index++] * 256 + data[index++];
                        int appID = Info.AppID;
                        int devID = Info.DeviceID;
                        int wPck1024Sindex = data[18] * 256 + data[19];
                        m_dranovexZoneLoaderWather.appID = appID;
                        m_dranovexZoneLoaderWather.devID = devID;
                        d_dranovexZoneLoaderWather.appID = appID;
                        d_dranovexZoneLoaderWather.devID = devID;
                        if (CMDSender.Current_Update_Type == 1 && appID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 1)//picture
                        {
                            if ((wPck1024Sindex - XData.gi.picSeg_1024Pkindex) <= DetalDifValue) // 错误code返回时 位置错乱 不同步 强容错
                            {
                                XData.gi.picSeg_1024Pkindex = wPck1024Sindex;
                            }
                            m_rpm700PICUpdateWatcher.appID = appID;
                            m_rpm700PICUpdateWatcher.devID = devID;
                            sendCMD_RPM700PIC_Update(new DeviceInfo(appID, devID), XData.gi.picSeg_1024Pkindex, 0);
                            this.m_rpm700PICUpdateWatcher.isError = true;
                            this.m_rpm700PICUpdateWatcher.runWahter();
                        }
                        else if (CMDSender.Current_Update_Type == 1)//mcu
                        {
                            if ((wPck1024Sindex - segindex_1024Mcu) <= DetalDifValue) // 错误code返回时 位置错乱 不同步 强容错
                            {
                                segindex_1024Mcu = wPck1024Sindex;
                            }

                            sendCMD_MCU_FirmwareUpdate(new DeviceInfo(appID, devID), segindex_1024Mcu, 0);
                            this.m_dranovexZoneLoaderWather.isError = true;
                            this.m_dranovexZoneLoaderWather.runWahter();
                        }
                        else if (CMDSender.Current_Update_Type == 2)//dsp
                        {
                            if ((wPck1024Sindex - segindex_1024Dsp) <= DetalDifValue) // 错误code返回时 位置错乱 不同步 强容错
                            {
                                segindex_1024Dsp = wPck1024Sindex;
                            }
                            sendCMD_DSP_FirmwareUpdate(new DeviceInfo(appID, devID), segindex_1024Dsp, 0);
                            this.d_dranovexZoneLoaderWather.isError = true;
                            this.d_dranovexZoneLoaderWather.runWahter();
                        }

                    }
                    break;
                // The device acknowledges one cut part. Bytes 11-12 name the frame type, byte 13
                // the part just received, and bytes 18-19 the segment. Parts count from 0, so with
                // miniFrameMax 3 an acknowledgement of part 0 or 1 sends part 1 or 2, and an
                // acknowledgement of part 2 completes the segment and stops the watcher.
                case CommConst.MUTIPACKAGE_COPY:
                    {
                        IPProces.printAryByte("receive mutipackage successfully ---- ", data);
                        int appID = Info.AppID;
                        int devID = Info.DeviceID;
                        int uFrameType = data[11] * 256 + data[12];
                        int smallIndex = data[13];
                        int miniFrameMax = 3;
                        int wPck1024Sindex = data[18] * 256 + data[19];

                        m_dranovexZoneLoaderWather.appID = appID;
                        m_dranovexZoneLoaderWather.devID = devID;

                        d_dranovexZoneLoaderWather.appID = appID;
                        d_dranovexZoneLoaderWather.devID = devID;

                        m_rpm700PICUpdateWatcher.appID = appID;
                        m_rpm700PICUpdateWatcher.devID = devID;

                        switch (uFrameType)
                        {
                            case CommConst.FW_oldframes:
                                {
                                    // A 100 ms pause on the receiving thread before the next MCU
                                    // or picture part goes out.
                                    System.Threading.Thread.Sleep(100);


                                    if (appID == CommConst.RPM700_APPID && RPM700UpdateTypeindex == 1)
                                    {
                                        if ((wPck1024Sindex - XData.gi.picSeg_1024Pkindex) <= DetalDifValue) // 错误code返回时 位置错乱 不同步 强容错
                                        {
                                            XData.gi.picSeg_1024Pkindex = wPck1024Sindex;
                                        }
                                        if (smallIndex < miniFrameMax - 1)
                                        {
                                            this.m_rpm700PICUpdateWatcher.setProgress(smallIndex);
                                            sendCMD_RPM700PIC_Update(new DeviceInfo(appID, devID), XData.gi.picSeg_1024Pkindex, smallIndex + 1);
                                            this.m_rpm700PICUpdateWatcher.runWahter();
                                        }

                                        if (smallIndex == (miniFrameMax - 1))
                                        {
                                            this.m_rpm700PICUpdateWatcher.stopWatcher();
                                            System.Diagnostics.Debug.WriteLine("mutit package sucdess segindex_1024  {0}--- index {1}", XData.gi.picSeg_1024Pkindex, 0);
                                        }
                                    }
                                    else
                                    {
                                        if ((wPck1024Sindex - segindex_1024Mcu) <= DetalDifValue) // 错误code返回时 位置错乱 不同步 强容错
                                        {
                                            segindex_1024Mcu = wPck1024Sindex;
                                        }
                                        if (smallIndex < miniFrameMax - 1)
                                        {
                                            this.m_dranovexZoneLoaderWather.setProgress(smallIndex);
                                            sendCMD_MCU_FirmwareUpdate(new DeviceInfo(appID, devID), segindex_1024Mcu, smallIndex + 1);
                                            this.m_dranovexZoneLoaderWather.runWahter();
                                        }

                                        if (smallIndex == (miniFrameMax - 1))
                                        {
                                            this.m_dranovexZoneLoaderWather.stopWatcher();
                                            System.Diagnostics.Debug.WriteLine("mutit package sucdess segindex_1024  {0}--- index {1}", segindex_1024Mcu, 0);
                                        }
                                    }


                                }
                                break;
                            case CommConst.FW_DSP_BIN_DATA:
                                {
                                    if ((wPck1024Sindex - segindex_1024Dsp) <= DetalDifValue) // 错误code返回时 位置错乱 不同步 强容错
                                    {
                                        segindex_1024Dsp = wPck1024Sindex;
                                    }
                                    // For DSP the bound is miniFrameMax itself, so an acknowledged
                                    // part 2 also asks for part 3. That part is sent only if it is
                                    // below cutInfo.PackageCount and within the stored list, and
                                    // the watcher is then stopped below.
                                    if (smallIndex < miniFrameMax)
                                    {
                                        this.d_dranovexZoneLoaderWather.setProgress(smallIndex);
                                        sendCMD_DSP_FirmwareUpdate(new DeviceInfo(appID, devID), segindex_1024Dsp, smallIndex + 1);
                                        this.d_dranovexZoneLoaderWather.runWahter();
                                    }

                                    if (smallIndex == (miniFrameMax - 1))
                                    {
                                        this.d_dranovexZoneLoaderWather.stopWatcher();
                                        System.Diagnostics.Debug.WriteLine("mutit package sucdess segindex_1024  {0}--- index {1}", segindex_1024Dsp, 0);
                                    }
                                }
                                break;
                        }

                    }
                    break;
            }
        }
        /// <summary>
        /// Shows index against the current maximum, with a truncated percentage of (index + 1) /
        /// maximum capped at 100: index 49 with maximum 100 shows 50%.
        /// </summary>
        private void setUpdateProcess(int index)
        {
            this.progressBar.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
             {
                 this.progressBar.Value = index;
                 int imax = (int)this.progressBar.Maximum;
                 double av = (double)(index + 1) / (double)imax;
                 int result = (int)(av * 100);
                 System.Diagnostics.Debug.WriteLine("max is " + imax + ", index is " + index);
                 this.lbprecent.Text = string.Format("{0}% ", result > 100 ? 100 : result);
             });

        }
        /// <summary>
        /// Like setUpdateProcess, but it first sets the maximum to the segment count of the app
        /// ID's MCU slot.
        /// </summary>
        private void setUpdateProcess_MCU(int index, int APPID)
        {
            this.progressBar.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                this.progressBar.Maximum = totalSegNum_1024[LConst.getEX_MCU_FlagByAppID(APPID)];
                this.progressBar.Value = index;
                int imax = (int)this.progressBar.Maximum;
                double av = (double)(index + 1) / (double)imax;
                int result = (int)(av * 100);
                System.Diagnostics.Debug.WriteLine("max is " + imax + ", index is " + index);
                this.lbprecent.Text = string.Format("{0}% ", result>100?100: result);
            });
        }
        /// <summary>
        /// The DSP maximum is the last segment index, count - 1. With 20 segments the maximum is
        /// 19, and index 19 gives 20/19, about 105%, shown as 100%. App IDs without a DSP slot keep
        /// a maximum of 100.
        /// </summary>
        private void setUpdateProcess_DSP(int index, int APPID)
        {
            this.progressBar.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                int max = 100;
                if (APPID == CommConst.AVS_906_APPID || APPID == CommConst.AVS_906EX_APPID) max = totalSegNum_1024[LConst.DRANOVEX_DSP] - 1;
                if (APPID == CommConst.AVS_DIO24_APPID || APPID == CommConst.DIO16_APPID) max = totalSegNum_1024[LConst.DIO_DSP] - 1;
                this.progressBar.Maximum = max;
                this.progressBar.Value = index;
                

                int imax = (int)this.progressBar.Maximum;
                double av = (double)(index+1) / (double)imax;
                int result = (int)(av * 100);
                System.Diagnostics.Debug.WriteLine("max is " + imax + ", index is " + index);
               
                this.lbprecent.Text = string.Format("{0}% ",result>100?100: result);
            });
        }
        #endregion protetor


        #endregion update control

        bool isDebug = false;

        /// <summary>
        /// Returns a new Firmware_Max_len-byte copy of segment index from slot flag. A negative
        /// index reads segment 0, and a segment that starts at or past the end of the slot comes
        /// back as all 0xFF. The slot must already be loaded.
        /// </summary>
        public byte[] getArayData(int flag, int index)
        {
            int off = index;
            if (index < 0)
                off = 0;
            byte[] segment = new byte[LConst.Firmware_Max_len];
            if (off * LConst.Firmware_Max_len >= m_fileWare[flag].Length)
            {
                for (int i = 0; i < segment.Length; i++)
                {
                    segment[i] = 0xff;
                }
            }
            else
            {
                Array.Copy(m_fileWare[flag], off * LConst.Firmware_Max_len, segment, 0, LConst.Firmware_Max_len);
            }

            return segment;
        }

        /// <summary>
        /// copy of the whole firmware data
        /// </summary>
        /// <param name="flag"></param>
        public byte[] allbyte(int flag)
        {
            // Returns a copy, so changes made by the caller don't reach the loaded image.
            byte[] copy = new byte[m_fileWare[flag].Length];
            Array.Copy(m_fileWare[flag], 0, copy, 0, m_fileWare[flag].Length);
            return copy;
        }
    }
}
