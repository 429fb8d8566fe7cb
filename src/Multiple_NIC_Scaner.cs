/*
 * Rebuilds a shared static list with one entry for each IPv4 unicast address of every network
 * interface, holding the interface name, address and mask.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Multiple_NIC_Lib
{
    /// <summary>
    /// The machine's network cards with an IPv4 address, one entry for each address.
    /// </summary>
    public class Multiple_NIC_Scaner
    {
        public static List<Multiple_NIC_Scaner> NIC_List = new List<Multiple_NIC_Scaner>();

        public string Name;
        public IPAddress IP;
        public IPAddress Mask;

        public override string ToString()
        {
            return IP + "  " + Name;
        }

        public static void Share_Multiple_NIC_Scaner()
        {
            // Cleared first, so a second call replaces the entries instead of duplicating them.
            NIC_List.Clear();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    // Other address families are skipped; a card with two IPv4 addresses gives two
                    // entries.
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        NIC_List.Add(new Multiple_NIC_Scaner { Name = nic.Name, IP = address.Address, Mask = address.IPv4Mask });
                }
            }
        }
    }
}
