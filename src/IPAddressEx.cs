/*
 * Extends IPAddress with IPv4 range tests, ordering operators and conversion between an address
 * and a 32-bit number. Addresses become numbers by reversing the network-order bytes and reading
 * them with BitConverter, so comparisons follow numeric order with the first octet most
 * significant. The static boundary addresses are parsed once. The classification properties
 * compare the current address against them with Equals and the ordering operators.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;

namespace IonConfigTool
{
    /*
    
    http://en.wikipedia.org/wiki/Reserved_IP_addresses
    http://www.iana.org/assignments/special-ipv6-addresses/special-ipv6-addresses.xhtml
    http://www.iana.org/assignments/ipv6-address-space/ipv6-address-space.xhtml
    http://www.iana.org/assignments/ipv6-unicast-address-assignments/ipv6-unicast-address-assignments.xhtml
    http://www.iana.org/assignments/ipv4-address-space/ipv4-address-space.xhtml
    http://www.iana.org/assignments/iana-ipv4-special-registry/iana-ipv4-special-registry.xhtml
    http://www.rfc-editor.org/rfc/rfc1918.txt
    http://www.rfc-editor.org/rfc/rfc5737.txt
    http://www.rfc-editor.org/rfc/rfc5771.txt
    http://www.rfc-editor.org/rfc/rfc3765.txt
    http://www.rfc-editor.org/rfc/rfc3927.txt
    http://www.rfc-editor.org/rfc/rfc4291.txt
    http://www.rfc-editor.org/rfc/rfc5156.txt
    http://www.rfc-editor.org/rfc/rfc5735.txt
    http://www.rfc-editor.org/rfc/rfc6598.txt
    http://www.rfc-editor.org/rfc/rfc6890.txt
    http://www.rfc-editor.org/rfc/rfc6890.txt
    http://www.rfc-editor.org/rfc/rfc6991.txt

    */

    public class IPAddressEx : IPAddress
    {
        public IPAddressEx(byte[] address)
            : base(address)
        {
        }

        /// <summary>
        /// Static fields initialize in textual order, each through Parse, and are ready before any
        /// property first reads them.
        /// </summary>
        static private IPAddressEx s_MulticastStart = IPAddressEx.Parse("224.0.0.0");
        static private IPAddressEx s_MulticastEnd = IPAddressEx.Parse("239.255.255.255");
        static private IPAddressEx s_LinkLocalStart = IPAddressEx.Parse("169.254.0.0");
        static private IPAddressEx s_LinkLocalEnd = IPAddressEx.Parse("169.254.255.255");
        static private IPAddressEx s_Loopback = IPAddressEx.Parse("127.0.0.1");
        static private IPAddressEx s_Wildcard = IPAddressEx.Parse("0.0.0.0");
        static private IPAddressEx s_Broadcast = IPAddressEx.Parse("255.255.255.255");

        public bool IsIPv4Wildcard
        {
            get
            {
                if (this.Equals(s_Wildcard))
                    return true;
                else
                    return false;
            }
        }

        public bool IsIPv4Loopback // also known as "this computer" or "localhost"
        {
            get
            {
                if (this.Equals(s_Loopback))
                    return true;
                else
                    return false;
            }
        }

        public bool IsIPv4GlobalBroadcast // not a LAN broadcast, this will not be routed
        {
            get
            {
                if (this.Equals(s_Broadcast))
                    return true;
                else
                    return false;
            }
        }

        public bool IsIPv4LocalBroadcast // also known as "limited" broadcast, this will be routed, and router could block limited broadcast
        {
            get
            {
                byte[] bAddress = GetAddressBytes();
                bAddress = SwapBytes(bAddress);

                if (bAddress[0] == 255)
                    return true;
                else
                    return false;
            }
        }

        public bool IsIPv4Multicast
        {
            get
            {
                if (this>= s_MulticastStart && this <= s_MulticastEnd)
                    return true;
                else
                    return false;
            }
        }

        public bool IsIPv4Linklocal // IP adress acquired without helps of DHCP server
        {
            get
            {
                if (this >= s_LinkLocalStart && this <= s_LinkLocalEnd)
                    return true;
                else
                    return false;
            }
        }

       public override bool Equals(object comparand)
        {
            IPAddress address = (IPAddress)comparand;

            if (comparand == null)
                return false;

            // The reversal only prepares the bytes for BitConverter; for two IPv4 addresses, equal
            // numbers mean all four octets match.
            byte[] bAddress1Swapped = this.SwapBytes(this.GetAddressBytes());
            byte[] bAddress2Swapped = this.SwapBytes(address.GetAddressBytes());

            // Two IPv4 addresses are compared as numbers; any other pair by family and all bytes.
            if (bAddress1Swapped.Length != 4 || bAddress2Swapped.Length != 4)
                return base.Equals(comparand);
            uint uAddress1 = BitConverter.ToUInt32(bAddress1Swapped, 0);
            uint uAddress2 = BitConverter.ToUInt32(bAddress2Swapped, 0);

            return (uAddress1 == uAddress2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static IPAddressEx Parse(string sAddr)
        {
            // Accepts any text IPAddress.Parse accepts, IPv6 included, and throws FormatException
            // on bad input; only the bytes are kept, so an IPv6 scope id is dropped.
            return new IPAddressEx(IPAddress.Parse(sAddr).GetAddressBytes());
        }

        /// <summary>
        /// Unlike IPAddress.TryParse, this signals failure by returning null instead of a bool.
        /// </summary>
        public static IPAddressEx TryParse(string addr)
        {
            IPAddress address;
            if (!IPAddress.TryParse(addr, out address))
                return null;
            else
                return new IPAddressEx(address.GetAddressBytes());
        }

        public static IPAddressEx operator ++(IPAddressEx ipAddr)
        {
            return new IPAddressEx(ConvertToBytes(ConvertToUInt(ipAddr.GetAddressBytes()) + 1));
        }

        public static bool operator >(IPAddressEx ipAddr1, IPAddressEx ipAddr2)
        {
            byte[] bAddress1Swapped = ipAddr1.SwapBytes(ipAddr1.GetAddressBytes());
            byte[] bAddress2Swapped = ipAddr2.SwapBytes(ipAddr2.GetAddressBytes());

            uint uAddress1 = BitConverter.ToUInt32(bAddress1Swapped, 0);
            uint uAddress2 = BitConverter.ToUInt32(bAddress2Swapped, 0);

            return (uAddress1 > uAddress2);
        }

        public static bool operator >=(IPAddressEx ipAddr1, IPAddressEx ipAddr2)
        {
            byte[] bAddress1Swapped = ipAddr1.SwapBytes(ipAddr1.GetAddressBytes());
            byte[] bAddress2Swapped = ipAddr2.SwapBytes(ipAddr2.GetAddressBytes());

            uint uAddress1 = BitConverter.ToUInt32(bAddress1Swapped, 0);
            uint uAddress2 = BitConverter.ToUInt32(bAddress2Swapped, 0);

            return (uAddress1 >= uAddress2);
        }

        public static bool operator <(IPAddressEx ipAddr1, IPAddressEx ipAddr2)
        {
            byte[] bAddress1Swapped = ipAddr1.SwapBytes(ipAddr1.GetAddressBytes());
            byte[] bAddress2Swapped = ipAddr2.SwapBytes(ipAddr2.GetAddressBytes());

            uint uAddress1 = BitConverter.ToUInt32(bAddress1Swapped, 0);
            uint uAddress2 = BitConverter.ToUInt32(bAddress2Swapped, 0);

            return (uAddress1 < uAddress2);
        }

        public static bool operator <=(IPAddressEx ipAddr1, IPAddressEx ipAddr2)
        {
            byte[] bAddress1Swapped = ipAddr1.SwapBytes(ipAddr1.GetAddressBytes());
            byte[] bAddress2Swapped = ipAddr2.SwapBytes(ipAddr2.GetAddressBytes());

            uint uAddress1 = BitConverter.ToUInt32(bAddress1Swapped, 0);
            uint uAddress2 = BitConverter.ToUInt32(bAddress2Swapped, 0);

            return (uAddress1 <= uAddress2);
        }

        public static uint ConvertToUInt(byte[] bAddr)
        {
            return (UInt32)(bAddr[0] << 24 | bAddr[1] << 16 | bAddr[2] << 8 | bAddr[3]);           
        }

        public static byte[] ConvertToBytes(uint uAddr)
        {
            // Inverse of ConvertToUInt; each byte cast keeps only the low eight bits of the
            // shifted value.
            return new byte[]
            {(byte)(uAddr >> 24),
             (byte)(uAddr >> 16),
             (byte)(uAddr >>  8),
             (byte)(uAddr)  
            };
        }

        private byte[] SwapBytes(byte[] b)
        {
            // Works for 4- or 16-byte arrays and returns a new array, leaving the input unchanged.
            byte[] bAddressSwapped = new byte[b.Length]; // IPv6 and IPv4 compatible
            for (int i = 0; i < bAddressSwapped.Length; i++)
                bAddressSwapped[i] = b[bAddressSwapped.Length - 1 - i];
            return bAddressSwapped;
        }
    }
}
