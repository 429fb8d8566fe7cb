using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace TorteDex
{
    /// <summary>
    /// One TCP link to a fixed IP and port. It retries failed connects, reconnects before a send
    /// when down, and starts receiving once connected.
    /// </summary>
    public class TCP_Comm_Client
    {
        public static TCP_Comm_Client TCPCC;
        public delegate void Handle(string IP, byte[] Rec_Data, IAsyncResult RES, int Connect_Model);
        public delegate void Connect_Handle(TCP_Comm_Client TCP_C);
        private Socket TcpClient;
        private IPAddress TcpClient_IPAddress;
        public int Port;
        public string IP
        {
            get { return TcpClient_IPAddress.ToString(); }
        }

        /// <summary>
        /// 是否連接
        /// </summary>
        /// <returns></returns>
        public bool Connect_State()
        {
            // Reports the state as of the last socket operation, not a live check of the peer.
            return TcpClient.Connected;
        }

        private byte[] Rec_Buffer = new byte[1024];
        private EndPoint End_Point = null;
        private int Re_Connect_Count = 0;
        public int Re_Connect_Times = 2;
        public int Get_Empty_Pack_Max = 2;    //若空包 大於此次數 => 重連
        private int Get_Empty_Pack_Count = 0;
        public event System.Action DisConnect_Event;
        public event Handle Rec_Data_Handle;
        public event Connect_Handle Connect_Handle_Event;
        public TCP_Comm_Client Connect_TCP;
        Task Reconnect_Task = null;
        bool Is_Do_Event = true;
        public TCP_Comm_Client(IPAddress TcpClient_IP_Address, int PORT)
        {
            if (TcpClient != null)
                TcpClient.Close();
            TcpClient_IPAddress = TcpClient_IP_Address;
            Port = PORT;
            TcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Re_Connect_Count = 0;
        }

        public void TCP_BeginConnect()
        {
            End_Point = new IPEndPoint(TcpClient_IPAddress, Port);
            TcpClient.BeginConnect(End_Point, new AsyncCallback(Get_ServerSocket), TcpClient);
        }

        /// <summary>
        /// 重連
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RE_Connect()
        {
            // A closed socket cannot connect again, so a new one is created. The callbacks work
            // on the socket passed as state and leave one that a reconnect has replaced alone, so
            // the field holds the new socket before the old one is closed.
            Socket Old_Socket = TcpClient;
            TcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (Old_Socket != null)
                Old_Socket.Close();
            // A close without event holds for the socket it closed; the new one raises it again.
            Is_Do_Event = true;
            End_Point = new IPEndPoint(TcpClient_IPAddress, Port);
            TcpClient.BeginConnect(End_Point, new AsyncCallback(Get_ServerSocket), TcpClient);
            Console.WriteLine("Reconnect_Over");
        }

        /// <summary>
        /// 可抗網絡波動的發送
        /// </summary>
        /// <param name="Send_Data">要發送的資料</param>
        public void Send(byte[] Send_Data)
        {
            // When not connected, the send moves to a task that tries up to three reconnects, one
            // second apart, then sends. While such a task is running, further sends are dropped.
            if (TcpClient != null && !TcpClient.Connected)//如果TCP斷开
            {
                if (Reconnect_Task == null || Reconnect_Task.IsCompleted)
                {
                    Reconnect_Task = Task.Factory.StartNew(() =>
                    {
                        for (int i = 0; i < 3; i++)//重連幾次
                        {
                            Thread.Sleep(1000);
                            if (!TcpClient.Connected)
                                RE_Connect();//重連
                            else
                                break;
                        }
                        // The last reconnect gets its second too. The data is then sent whether or
                        // not the reconnect succeeded.
                        if (!TcpClient.Connected)
                            Thread.Sleep(1000);
                        TcpClient.SendTo(Send_Data, End_Point);//發送数据
                    });
                }
            }
            else
            {
                if (TcpClient != null && TcpClient.Connected)
                {
                    try
                    {
                        TcpClient.SendTo(Send_Data, End_Point);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("發送失敗");
                    }

                }
            }
        }

        /// <summary>
        /// ==不推荐==用於長連接處理接收
        /// </summary>
        public void Begin_Receive()
        {
            if (TcpClient != null)
            {
                TcpClient.BeginReceive(Rec_Buffer, 0, Rec_Buffer.Length, SocketFlags.None, new AsyncCallback(Rec_Data_Callback), TcpClient);//開始接收
            }
        }
        private void Rec_Data_Callback(IAsyncResult Result)
        {
            Socket State_Socket = (Socket)Result.AsyncState;
            try
            {
                int Len = State_Socket.EndReceive(Result);
                byte[] Rec_Data = new byte[Len];
                Array.Copy(Rec_Buffer, 0, Rec_Data, 0, Len);
                // The handler also receives zero-length reads.
                if (Rec_Data_Handle != null)
                    Rec_Data_Handle(((IPEndPoint)State_Socket.RemoteEndPoint).Address.ToString(), Rec_Data, null, 1);
                // A zero-length read means the peer closed. After more than Get_Empty_Pack_Max of
                // them (3 with the default 2), the link reconnects instead of reading again.
                if (Len == 0) Get_Empty_Pack_Count++;
                if (Get_Empty_Pack_Count > Get_Empty_Pack_Max)//空包 大於上限 重連
                {
                    RE_Connect();
                    Get_Empty_Pack_Count = 0;
                }
                else
                    State_Socket.BeginReceive(Rec_Buffer, 0, Rec_Buffer.Length, SocketFlags.None, new AsyncCallback(Rec_Data_Callback), State_Socket);
            }
            catch (System.Exception)
            {
                // The read of a socket that a reconnect has replaced ends without the event.
                if (DisConnect_Event != null && Is_Do_Event && State_Socket == TcpClient)
                {
                    DisConnect_Event();
                }
                System.Console.WriteLine("Server Disconnected");//DisConnect Event => 觸發斷開
            }
        }

        /// <summary>
        /// 重連
        /// </summary>
        private void Get_ServerSocket(IAsyncResult Result)
        {
            // Runs for every connect attempt. EndConnect is called only on success. An attempt
            // on a socket that a reconnect has since replaced is left alone.
            Socket State_Socket = (Socket)Result.AsyncState;
            if (State_Socket != TcpClient)
                return;
            if (!State_Socket.Connected)
            {
                // With the default of 2, a device gets three attempts in all before
                // DisConnect_Event is raised. A connect starts the count again.
                if (Re_Connect_Times > Re_Connect_Count)
                {
                    Console.WriteLine("Connect Unsuccess , Reconnect");
                    RE_Connect();
                    Re_Connect_Count++;
                }
                else
                {
                    if (DisConnect_Event != null)
                        DisConnect_Event();
                    Console.WriteLine("Can't Connnect");
                }
            }
            else
            {
                State_Socket.EndConnect(Result);
                Re_Connect_Count = 0;
                 System.Console.WriteLine("Connected Serve");
                // Receiving starts before the connected event, so a reply to the first send is not
                // missed.
                Begin_Receive();            //就绪接收
                if (Connect_Handle_Event != null)
                    Connect_Handle_Event(Connect_TCP);
            }
        }

        public void TCP_Close()
        {
            TcpClient.Close();
        }

        public void TCP_Close_Without_Event()
        {
            // Clears the flag the receive callback checks, so closing a link with a pending read
            // does not raise DisConnect_Event.
            Is_Do_Event = false;
            TcpClient.Close();
        }
    }
}
