/*
 * Finds devices on the local network in two stages. First a UDP broadcast collects the addresses
 * that answer. Then a short TCP link to each address asks for its base information. The address
 * list fills from UDP replies and is read four seconds after Start_Search begins, and a device is
 * marked named when its TCP reply frame carries the scan command. A one-second timer ends the
 * search once no link is connected, hands the named devices to Over_Search_Event and clears the
 * shared lists. Get_Base_Info_BS must be set before Start_Search, because each link sends it as
 * soon as it connects.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Timers;

namespace TorteDex
{
    public class Device_Search_Udp_Broadcast_TCP           //針對於PM2.5裝置的搜索方式
    {
        public delegate void Handler(List<Device_Base_Class> Device_List);
        public delegate void Data_Handler(byte[] Data, string IP);
        public delegate void Over_Handler();

        public Udp_Broadcast UDP_Broadcast;  //只使用此種方式搜索回復資料 14 20 03 00 45 ...ID  FF

        List<TCP_Comm_Client> TCP_Get_Name_Links = new List<TCP_Comm_Client>();
        Timer TCP_Fast_Connect_Over_Timer;   //用於固定時長後判斷是否搜索完成
        public List<Device_Base_Class> Device_Base_List = new List<Device_Base_Class>();    //Add IP into List , "Appid,Encrypt_Level, " <== BASIC ": LAN_MAC "==> "All Client Mac,ID HARD ,ID_Code"   
        public int TCP_Port = 5000;  //TCP端口號
        public byte[] Get_Base_Info_BS; //Get 基本信息(含MAC) =》 電腦

        public Handler Over_Search_Event;
        public Data_Handler Datas_Handler;
        public Over_Handler Over_Search_Without_P_Event;

        /// <summary>
        /// Binds the UDP socket to Net_IP and Local_Port, with Target_Port as the broadcast
        /// destination, and starts receiving at once so replies to the first broadcast are caught.
        /// The timer is only created here; TCP_Over_Get_IP starts it later.
        /// </summary>
        public Device_Search_Udp_Broadcast_TCP(string Net_IP, int Local_Port, int Target_Port)
        {
            try
            {
                UDP_Broadcast.Close();
            }
            catch (System.Exception) { }

            UDP_Broadcast = new Udp_Broadcast(Net_IP, Local_Port, Target_Port);

            UDP_Broadcast.Rec_D_Handler += Udp_broadcast_Data_Handler;
            TCP_Fast_Connect_Over_Timer = new Timer(1000);
            TCP_Fast_Connect_Over_Timer.Elapsed += TCP_Get_Name_Over;
            UDP_Broadcast.Begin_Receive();
        }

        private void Udp_broadcast_Data_Handler(string IP_Adr, byte[] Rec_D)//收 搜索IP
        {
            // Runs on the UI dispatcher, so additions to Device_Base_List happen on one thread. An
            // IP already in the list is ignored, so a device that answers all three broadcasts is
            // stored once.
            Dispatcher_BeginInvoke.Make_Action(() =>
            {
                string LAN_MAC = "";
                int Appid = 00;
                for (int i = 0; i < Device_Base_List.Count; i++)
                {
                    if (Device_Base_List[i].IP == IP_Adr)
                        return;
                }
                Device_Base_List.Add(new Device_Base_Class { IP = IP_Adr, LAN_MAC = LAN_MAC, Appid = Appid });

            });
        }

        /// <summary>
        /// The three broadcasts go out 500 ms apart on a background task while TCP_Over_Get_IP
        /// starts its own wait, so both run side by side and this method returns at once.
        /// </summary>
        public void Start_Search(byte[] BS)                             //搜索舊版 
        {
            Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    UDP_Broadcast.Send_Data_To_All(BS);                 //直接發16進制搜索包,同時獲取連接狀態
                    System.Threading.Thread.Sleep(500);
                }
            });
            TCP_Over_Get_IP();
        }

        void TCP_Over_Get_IP()
        {
            Task.Factory.StartNew(() =>
            {
                // The 4000 ms wait outlasts the three broadcasts (about 1500 ms) and gives late
                // replies time to reach the list. An IP added after the wait gets no TCP link.
                System.Threading.Thread.Sleep(4000);
                for (int j = 0; j < Device_Base_List.Count; j++)
                {
                    // Opens one link per listed IP on TCP_Port. Connect_TCP points back to the
                    // link itself because the connect event passes that field as its argument.
                    TCP_Comm_Client TCPC_Fast_Connect = new TCP_Comm_Client(IPAddress.Parse(Device_Base_List[j].IP), TCP_Port);
                    TCPC_Fast_Connect.Connect_TCP = TCPC_Fast_Connect;
                    TCPC_Fast_Connect.Connect_Handle_Event += TCPCC_Fast_Connect_Handle_Event;
                    TCPC_Fast_Connect.Rec_Data_Handle += TCP_Fast_Handler;
                    TCP_Get_Name_Links.Add(TCPC_Fast_Connect);
                    TCPC_Fast_Connect.TCP_BeginConnect();
                }
                // The timer starts right after the connects begin, so its first check comes one
                // second later.
                TCP_Fast_Connect_Over_Timer.Start();
            });
        }
        //=============Connect_Over_Event ====Send Get_ID_Get_Name_BS======
        private void TCPCC_Fast_Connect_Handle_Event(TCP_Comm_Client TCPC)//TCP Connect Over => Send_Get Name BS( DC 02 61 33 34 33 32 37 63 61 34 4D 46 73 FF)
        {
            Task.Factory.StartNew(() =>
            {
                // Finds the device by the link's IP. A link with no listed device returns here,
                // sends nothing and is not closed by this method.
                Device_Base_Class DC = null;
                for (int j = 0; j < Device_Base_List.Count; j++)
                {
                    if (TCPC.IP == Device_Base_List[j].IP)
                    {
                        DC = Device_Base_List[j];
                    }
                }
                if (DC == null)
                    return;
                // Sends up to three times, 100 ms apart, and stops early once TCP_Fast_Handler has
                // set IS_Get_Name for this device. The link is closed 300 ms after the last send,
                // which lets the timer see it as no longer connected.
                for (int i = 0; i < 3; i++)
                {
                    TCPC.Send(Get_Base_Info_BS);
                    System.Threading.Thread.Sleep(100);
                    bool Get_Name = false;
                    if (DC.IP == TCPC.IP)
                        Get_Name = DC.IS_Get_Name;
                    if (Get_Name)
                    {
                        break;
                    }
                }
                System.Threading.Thread.Sleep(300);
                TCPC.TCP_Close();
            });
        }

        /// <summary>
        /// One buffer per device IP, since the links' replies arrive on their own threads.
        /// </summary>
        Dictionary<string, List<byte>> Rec_Sort_Ds = new Dictionary<string, List<byte>>();
        /// <summary>
        /// Rebuilds frames from one IP's byte stream. The first three bytes must be UTRAL_H0,
        /// UTRAL_H1 and UTRAL_H2; otherwise the buffer is dropped and the header search starts over
        /// with the next byte. Bytes 3 and 4 give the whole frame length, high byte first. For
        /// example, 0x00 0x14 means 20 bytes, so the frame is handled when the twentieth byte
        /// arrives.
        /// </summary>
        private void TCP_Fast_Handler(string IP, byte[] Rec_Data, System.IAsyncResult RES = null, int Connect_Model = 1)
        {
            List<byte> Rec_Sort_D;
            lock (Rec_Sort_Ds)
            {
                if (!Rec_Sort_Ds.TryGetValue(IP, out Rec_Sort_D))
                    Rec_Sort_Ds[IP] = Rec_Sort_D = new List<byte>();
            }
            foreach (var D in Rec_Data)
            {
                Rec_Sort_D.Add(D);
                if (Rec_Sort_D.Count == 1 && Rec_Sort_D[0] != LConst.UTRAL_H0)
                    Rec_Sort_D.Clear();
                if (Rec_Sort_D.Count == 2 && Rec_Sort_D[1] != LConst.UTRAL_H1)
                    Rec_Sort_D.Clear();
                if (Rec_Sort_D.Count == 3 && Rec_Sort_D[2] != LConst.UTRAL_H2)
                    Rec_Sort_D.Clear();
                if (Rec_Sort_D.Count > 5)
                {
                    // The length is read only after more than five bytes, so a stated length below
                    // six clears the buffer when the sixth byte arrives.
                    int Len = (Rec_Sort_D[3] * 256) + Rec_Sort_D[4];
                    if (Rec_Sort_D.Count == Len)
                    {
                        int Cmd = -1;
                        // Bytes 9 and 10 hold the command, high byte first. A frame of eleven
                        // bytes or fewer keeps -1 and is only cleared.
                        if (Rec_Sort_D.Count > 10)
                            Cmd = (Rec_Sort_D[9] * 256) + Rec_Sort_D[10];
                        if (Cmd == LConst.F_ScanDeviceID)
                        {
                            Device_Base_Class DC = null;
                            for (int j = 0; j < Device_Base_List.Count; j++)
                            {
                                if (Device_Base_List[j].IP == IP)
                                {
                                    DC = Device_Base_List[j];
                                }
                            }
                            if (DC == null)
                                return;
                            DC.IP = IP;
                            DC.IS_Get_Name = true;
                            Datas_Handler(Rec_Sort_D.ToArray(), IP);
                        }
                        Rec_Sort_D.Clear();
                    }
                    else if (Rec_Sort_D.Count >= Len)//清零
                    {
                        Rec_Sort_D.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// A link counts as done when its socket is not connected, whether it closed after its
        /// reply or never connected. The result is built on the UI dispatcher, and the lists are
        /// cleared afterward so each device is handed over only once.
        /// </summary>
        private void TCP_Get_Name_Over(object sender, ElapsedEventArgs e)          //搜索完成
        {
            bool Done = true;
            for (int i = 0; i < TCP_Get_Name_Links.Count; i++)
            {
                if (TCP_Get_Name_Links[i].Connect_State())
                {
                    Done = false;
                }
            }
            if (Done)
            {
                TCP_Fast_Connect_Over_Timer.Stop();
                Dispatcher_BeginInvoke.Make_Action(() =>
                {
                    List<Device_Base_Class> Dbc_List = new List<Device_Base_Class>();
                    for (int j = 0; j < Device_Base_List.Count; j++)
                    {
                        if (Device_Base_List[j].IS_Get_Name)
                        {
                            Dbc_List.Add(Device_Base_List[j]);
                        }
                    }
                    Device_Base_List.Clear();
                    TCP_Get_Name_Links.Clear();
                    UDP_Broadcast.Close();
                    UDP_Broadcast = null;
                    if (Over_Search_Event != null) Over_Search_Event(Dbc_List);
                    Over_Search_Without_P_Event();
                });
            }
        }
    }
}
