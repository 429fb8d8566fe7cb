/*
 * Computes subnet addresses from an IP address and a mask using byte-wise bit operations, and
 * compares two addresses by their network part. IsInSameSubnet builds on GetNetworkAddress, so
 * both require the address and mask to have the same byte length, meaning both IPv4 or both IPv6.
 */
using System.Net;

namespace TorteDex
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// Returns the broadcast address for this IP address with the specified subnet mask.
        /// </summary>
        /// <param name="address">IP address.</param>
        /// <param name="subnetMask">The subnet mask for the specified IP address.</param>
        /// <returns>An System.Net.IPAddress instance that is the broadcast address.</returns>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new System.ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Returns the network address for this IP address with the specified subnet mask.
        /// </summary>
        /// <param name="address">IP address.</param>
        /// <param name="subnetMask">The subnet mask for the specified IP address.</param>
        /// <returns>An System.Net.IPAddress instance that is the network address.</returns>
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new System.ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] networkAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(networkAddress);
        }

        /// <summary>
        /// Determine the "same subnet" status between two addresses and their subnet mask.
        /// </summary>
        /// <param name="address2">This IP address.</param>
        /// <param name="address">The other IP address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns></returns>
        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = address.GetNetworkAddress(subnetMask);
            IPAddress network2 = address2.GetNetworkAddress(subnetMask);

            // IPAddress.Equals compares the address family and bytes, not object identity.
            return network1.Equals(network2);
        }
    }
}
