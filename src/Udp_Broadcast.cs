/*
 * Wraps one UdpClient bound to a local address and port. It sends to the broadcast address on a
 * fixed port and hands each received datagram, except those from its own address, to
 * Rec_D_Handler. Begin_Receive starts a receive loop that re-arms itself after each datagram until
 * Close disposes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TorteDex
{
    public class Udp_Broadcast
    {
        public UdpClient Udp_Client;                //25535
        public int Broadcast_Port;
        public IPAddress Local_IP;
        public static Udp_Broadcast Udp_broadcast = null;
        public delegate void Handler(string IP_Adr, byte[] Rec_D);
        public Handler Rec_D_Handler;
        public Udp_Broadcast(string Address, int Bind_Port, int Send_Port)
        {
            Broadcast_Port = Send_Port;
            Local_IP = IPAddress.Parse(Address);
            Udp_Client = new UdpClient(new IPEndPoint(IPAddress.Parse(Address), Bind_Port));

        }

        public void Close()
        {
            try
            {
                Udp_Client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (System.Exception) { }
            // Shutdown throws on an unconnected UDP socket, so the close does not depend on it.
            Udp_Client.Client.Close();
        }

        public void Send_Data_To_All(byte[] SD)
        {
            Task.Factory.StartNew(() =>
            {
                Udp_Client.Send(SD, SD.Length, new IPEndPoint(IPAddress.Broadcast, Broadcast_Port));
            });
        }
        /// <summary>
        /// 異步接收
        /// </summary>
        public void Begin_Receive()
        {
            Udp_Client.BeginReceive(new AsyncCallback(ReceiveCallback), Udp_Client);//開始接收
        }

        private void ReceiveCallback(IAsyncResult async)
        {
            UdpClient _udpClient = (UdpClient)async.AsyncState;
            try
            {
                // The local endpoint only seeds the variable; EndReceive replaces it with the
                // sender's address and port.
                var tempEndAdr = (IPEndPoint)_udpClient.Client.LocalEndPoint;

                byte[] ReceiveBytes = _udpClient.EndReceive(async, ref tempEndAdr);
                // Drops datagrams whose sender address equals Local_IP, such as this host's own
                // broadcast coming back.
                if (Local_IP.ToString() != tempEndAdr.Address.ToString() && Rec_D_Handler != null)
                    Rec_D_Handler(tempEndAdr.Address.ToString(), ReceiveBytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // Re-arms the receive for the next datagram, also after a failed receive or handler.
            // Only a closed socket ends receiving.
            try
            {
                _udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), _udpClient);
            }
            catch (ObjectDisposedException) { }
        }


    }
}
