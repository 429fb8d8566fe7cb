using Multiple_NIC_Lib;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace TorteDex
{
    /// <summary>
    /// The UDP link to the devices. It binds a free port on the chosen card, since Udp_Broadcast
    /// binds port 8000 there, and broadcasts to the devices' port 8000 in that card's subnet.
    /// </summary>
    public class NetUdpClient
    {
        public const int Device_Port = 8000;

        public static NetUdpClient netUdpClient;

        public delegate void OnDataReceive(string ip, byte[] data, IAsyncResult async, int Connect_Model);
        public event OnDataReceive DataReceiveEvent;

        public DeviceInfo mDevinfo;
        public System.Timers.Timer resendMCUTimer = new System.Timers.Timer();

        private UdpClient udpClient;
        private IPEndPoint broadcastPoint;

        public static void shareClient()
        {
            netUdpClient = new NetUdpClient();
        }

        public void ReceiveMulticast(string nicIp)
        {
            IPAddress ip = IPAddress.Parse(nicIp);
            IPAddress mask = Multiple_NIC_Scaner.NIC_List.First(nic => nic.IP.Equals(ip)).Mask;
            broadcastPoint = new IPEndPoint(ip.GetBroadcastAddress(mask), Device_Port);
            udpClient = new UdpClient(new IPEndPoint(ip, 0));
            udpClient.EnableBroadcast = true;
            udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient);
        }

        public void sendByte(byte[] bytes)
        {
            udpClient.Send(bytes, bytes.Length, broadcastPoint);
        }

        private void ReceiveCallback(IAsyncResult async)
        {
            try
            {
                IPEndPoint from = null;
                byte[] data = udpClient.EndReceive(async, ref from);
                DataReceiveEvent?.Invoke(from.Address.ToString(), data, async, 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // As in Udp_Broadcast, only a closed socket ends receiving.
            try
            {
                udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient);
            }
            catch (ObjectDisposedException) { }
        }
    }
}
